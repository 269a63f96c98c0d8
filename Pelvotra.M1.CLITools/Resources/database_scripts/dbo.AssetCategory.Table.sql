USE [M1FleetV3]
GO
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[AssetCategory]') AND type in (N'U'))
BEGIN
CREATE TABLE [dbo].[AssetCategory](
	[ID] int IDENTITY(1,1) NOT NULL,
	[Name] nvarchar(100) NULL,
	[Type] int NULL,
	[Flag] bit NULL,
 CONSTRAINT [PK_AssetCategory] PRIMARY KEY CLUSTERED ([ID] ASC)
)
END
GO
