USE [M1FleetV3]
GO
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[Permission]') AND type in (N'U'))
BEGIN
CREATE TABLE [dbo].[Permission](
	[Access_ID] int IDENTITY(1,1) NOT NULL,
	[Access_Type] int NULL,
	[Access_Value] nvarchar(100) NULL,
	[Access_Notes] nvarchar(1000) NULL,
 CONSTRAINT [PK_Permission] PRIMARY KEY CLUSTERED ([Access_ID] ASC)
)
END
GO
