USE [M1FleetV3]
GO
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[MainReport]') AND type in (N'U'))
BEGIN
CREATE TABLE [dbo].[MainReport](
	[ID] int IDENTITY(1,1) NOT NULL,
	[Report_ID] int NOT NULL,
	[Distance] float NULL,
	[Bearing] nvarchar(10) NULL,
	[Landmark] nvarchar(500) NULL,
	[Latitude] nvarchar(50) NULL,
	[Longitude] nvarchar(50) NULL,
	[Speed] float NULL,
	[Direction] nvarchar(10) NULL,
	[Force] nvarchar(50) NULL,
	[Info_Details] nvarchar(2000) NULL,
 CONSTRAINT [PK_MainReport] PRIMARY KEY CLUSTERED ([ID] ASC)
)
END
GO
