USE [M1FleetV3]
GO
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[OtherAsset]') AND type in (N'U'))
BEGIN
CREATE TABLE [dbo].[OtherAsset](
	[ID] int IDENTITY(1,1) NOT NULL,
	[Asset_ID] int NULL,
	[UID] nvarchar(50) NULL,
	[Name] nvarchar(100) NULL,
	[OtherInfo] nvarchar(500) NULL,
	[Flag] bit NULL,
 CONSTRAINT [PK_OtherAsset] PRIMARY KEY CLUSTERED ([ID] ASC)
)
END
GO
