USE [M1FleetV3]
GO
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[PasswordHistory]') AND type in (N'U'))
BEGIN
CREATE TABLE [dbo].[PasswordHistory](
	[ID] int IDENTITY(1,1) NOT NULL,
	[User_ID] int NOT NULL,
	[Password] nvarchar(200) NULL,
	[Created] datetime NOT NULL,
 CONSTRAINT [PK_PasswordHistory] PRIMARY KEY CLUSTERED ([ID] ASC)
)
END
GO
