USE [M1FleetV3]
GO
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[RL_Device_GlobalSettings]') AND type in (N'U'))
BEGIN
CREATE TABLE [dbo].[RL_Device_GlobalSettings](
	[ID] int IDENTITY(1,1) NOT NULL,
	[DevID] int NULL,
	[SettingsID] int NULL,
	[State] varchar(50) NULL,
 CONSTRAINT [PK_RL_Device_GlobalSettings] PRIMARY KEY CLUSTERED ([ID] ASC)
)
END
GO
