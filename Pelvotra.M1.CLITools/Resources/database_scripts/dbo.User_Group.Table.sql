USE [M1FleetV3]
GO
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[User_Group]') AND type in (N'U'))
BEGIN
CREATE TABLE [dbo].[User_Group](
	[User_Group_ID] int IDENTITY(1,1) NOT NULL,
	[User_Group_Desc] nvarchar(200) NULL,
	[User_Group_Notes] nvarchar(1000) NULL,
	[Account_ID] int NULL,
	[Enabled] bit NULL,
	[IsAccountAdminGroup] bit NULL,
	[Flag] bit NULL,
 CONSTRAINT [PK_User_Group] PRIMARY KEY CLUSTERED ([User_Group_ID] ASC)
)
END
GO
