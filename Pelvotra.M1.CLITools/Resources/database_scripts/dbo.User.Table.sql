USE [M1FleetV3]
GO
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[User]') AND type in (N'U'))
BEGIN
CREATE TABLE [dbo].[User](
	[User_ID] int IDENTITY(1,1) NOT NULL,
	[Username] nvarchar(100) NULL,
	[Password] nvarchar(200) NULL,
	[First_Name] nvarchar(100) NULL,
	[Middle_Name] nvarchar(100) NULL,
	[Last_Name] nvarchar(100) NULL,
	[Email] nvarchar(200) NULL,
	[Mobile_No] nvarchar(50) NULL,
	[Enabled] bit NOT NULL,
	[Flag] bit NULL,
	[IsMainAccountAdmin] bit NULL,
	[Account_ID] int NULL,
	[NoAccess_Flag] int NULL,
	[Params] nvarchar(1000) NULL,
	[User_Group_ID] int NULL,
	[Locked] datetime NULL,
	[LoginAttempts] int NULL,
	[PasswordModified] datetime NULL,
	[ForcePasswordReset] bit NULL,
 CONSTRAINT [PK_User] PRIMARY KEY CLUSTERED ([User_ID] ASC)
)
END
GO
