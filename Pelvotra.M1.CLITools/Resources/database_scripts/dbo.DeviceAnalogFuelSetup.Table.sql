USE [M1FleetV3]
GO
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[DeviceAnalogFuelSetup]') AND type in (N'U'))
BEGIN
CREATE TABLE [dbo].[DeviceAnalogFuelSetup](
	[ID] int IDENTITY(1,1) NOT NULL,
	[Device_ID] int NOT NULL,
	[DateTimeCreated] datetime NOT NULL,
	[DateTimeModified] datetime NOT NULL,
	[AnalogRange] nvarchar(max) NULL,
	[MinVoltage] nvarchar(50) NULL,
	[MaxVoltage] nvarchar(50) NULL,
	[MaxFuelRange] nvarchar(50) NULL,
	[MinFuelRange] nvarchar(50) NULL,
	[FuelUnit] nvarchar(50) NULL,
 CONSTRAINT [PK_DeviceAnalogFuelSetup] PRIMARY KEY CLUSTERED ([ID] ASC)
)
END
GO
