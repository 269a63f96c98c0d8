USE [M1FleetV3]
GO
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[Vehicle]') AND type in (N'U'))
BEGIN
CREATE TABLE [dbo].[Vehicle](
	[ID] int IDENTITY(1,1) NOT NULL,
	[Asset_ID] int NULL,
	[PlateNo] nvarchar(50) NULL,
	[Model] nvarchar(50) NULL,
	[Make] nvarchar(50) NULL,
	[YearModel] int NULL,
	[Type] int NULL,
	[ChasisSerial] nvarchar(50) NULL,
	[EngineSerial] nvarchar(50) NULL,
	[FuelRate] float NULL,
	[MaxFuelCapacity] float NULL,
	[Flag] bit NULL,
 CONSTRAINT [PK_Vehicle] PRIMARY KEY CLUSTERED ([ID] ASC)
)
END
GO
