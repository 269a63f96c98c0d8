USE [M1FleetV3]
GO
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[RL_CustomLandmark_Device]') AND type in (N'U'))
BEGIN
CREATE TABLE [dbo].[RL_CustomLandmark_Device](
	[ID] int IDENTITY(1,1) NOT NULL,
	[LD_ID] int NOT NULL,
	[Device_ID] int NOT NULL,
 CONSTRAINT [PK_RL_CustomLandmark_Device] PRIMARY KEY CLUSTERED ([ID] ASC)
)
END
GO
