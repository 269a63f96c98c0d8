USE [M1FleetV3]
GO
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[FuelRecord]') AND type in (N'U'))
BEGIN
CREATE TABLE [dbo].[FuelRecord](
	[ID] int IDENTITY(1,1) NOT NULL,
	[AssetID] int NULL,
	[FuelValue] float NULL,
	[AmountValue] float NULL,
	[DateTimePurchased] datetime NULL,
	[DateTimeCreated] datetime NULL,
 CONSTRAINT [PK_FuelRecord] PRIMARY KEY CLUSTERED ([ID] ASC)
)
END
GO
