USE [M1FleetV3]
GO
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[RL_User_UserGroup]') AND type in (N'U'))
BEGIN
CREATE TABLE [dbo].[RL_User_UserGroup](
	[ID] int IDENTITY(1,1) NOT NULL,
	[UserID] int NULL,
	[UserGroup_ID] int NULL,
	[IsCurrent] bit NULL,
 CONSTRAINT [PK_RL_User_UserGroup] PRIMARY KEY CLUSTERED ([ID] ASC)
)
END
GO
