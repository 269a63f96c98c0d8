USE [M1FleetV3]
GO
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[RL_User_Permissions]') AND type in (N'U'))
BEGIN
CREATE TABLE [dbo].[RL_User_Permissions](
	[ID] int IDENTITY(1,1) NOT NULL,
	[User_ID] int NULL,
	[Access_ID] int NULL,
 CONSTRAINT [PK_RL_User_Permissions] PRIMARY KEY CLUSTERED ([ID] ASC)
)
END
GO
