USE [M1FleetV3]
GO
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[ZonePoints]') AND type in (N'U'))
BEGIN
CREATE TABLE [dbo].[ZonePoints](
	[ID] int IDENTITY(1,1) NOT NULL,
	[ZoneID] int NULL,
	[Latitude] float NULL,
	[Longitude] float NULL,
	[ZIndex] int NULL,
	[DateTimeLastModified] datetime NULL,
	[DateTimeCreated] datetime NULL,
 CONSTRAINT [PK_ZonePoints] PRIMARY KEY CLUSTERED ([ID] ASC)
)
END
GO
