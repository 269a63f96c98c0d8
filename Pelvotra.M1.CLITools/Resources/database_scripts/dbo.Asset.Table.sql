USE [M1FleetV3]
GO
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[Asset]') AND type in (N'U'))
BEGIN
CREATE TABLE [dbo].[Asset](
	[ID] int IDENTITY(1,1) NOT NULL,
	[Type] int NULL,
	[Category] int NULL,
	[Group] int NULL,
	[Flag] bit NULL,
	[IconFile] nvarchar(50) NULL,
	[Account_ID] int NULL,
	[DateTimeLastModified] datetime NULL,
 CONSTRAINT [PK_Asset] PRIMARY KEY CLUSTERED ([ID] ASC)
)
END
GO
