USE [M1FleetV3]
GO
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[DeviceOdometer]') AND type in (N'U'))
BEGIN
CREATE TABLE [dbo].[DeviceOdometer](
	[ID] int IDENTITY(1,1) NOT NULL,
	[Device_ID] int NOT NULL,
	[DateTime] datetime NULL,
	[OdometerValue] float NULL,
	[FixOdometerValue] float NULL,
	[InitialOdoReference] int NULL,
 CONSTRAINT [PK_DeviceOdometer] PRIMARY KEY CLUSTERED ([ID] ASC)
)
END
GO
