USE [M1FleetV3]
GO
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[RL_UserGroup_Permission]') AND type in (N'U'))
BEGIN
CREATE TABLE [dbo].[RL_UserGroup_Permission](
	[ID] int IDENTITY(1,1) NOT NULL,
	[UserGroup_ID] int NULL,
	[Access_ID] int NULL,
	[Enabled] bit NULL,
 CONSTRAINT [PK_RL_UserGroup_Permission] PRIMARY KEY CLUSTERED ([ID] ASC)
)
END
GO
