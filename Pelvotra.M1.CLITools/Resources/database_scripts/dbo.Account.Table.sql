USE [M1FleetV3]
GO
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[Account]') AND type in (N'U'))
BEGIN
CREATE TABLE [dbo].[Account](
	[ID] int IDENTITY(1,1) NOT NULL,
	[AccountName] nvarchar(200) NULL,
	[Description] nvarchar(1000) NULL,
	[DateTimeCreated] datetime NULL,
	[IsEnabled] bit NULL,
	[Flag] bit NULL,
 CONSTRAINT [PK_Account] PRIMARY KEY CLUSTERED ([ID] ASC)
)
END
GO
