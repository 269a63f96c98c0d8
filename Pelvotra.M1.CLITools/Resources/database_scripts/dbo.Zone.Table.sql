USE [M1FleetV3]
GO
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[Zone]') AND type in (N'U'))
BEGIN
CREATE TABLE [dbo].[Zone](
	[ID] int IDENTITY(1,1) NOT NULL,
	[ZoneName] nvarchar(100) NULL,
	[ZoneDescription] nvarchar(2000) NULL,
	[ZoneColor] nvarchar(100) NULL,
	[ZoneRadius] float NULL,
	[Account_ID] int NULL,
	[DateTimeLastModified] datetime NULL,
	[DateTimeCreated] datetime NULL,
	[Deleted] bit NULL,
 CONSTRAINT [PK_Zone] PRIMARY KEY CLUSTERED ([ID] ASC)
)
END
GO
