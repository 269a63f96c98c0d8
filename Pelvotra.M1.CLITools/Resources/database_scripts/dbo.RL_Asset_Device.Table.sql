USE [M1FleetV3]
GO
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[RL_Asset_Device]') AND type in (N'U'))
BEGIN
CREATE TABLE [dbo].[RL_Asset_Device](
	[ID] int IDENTITY(1,1) NOT NULL,
	[Asset_ID] int NULL,
	[Device_ID] int NULL,
	[AssignedDateTime] datetime NULL,
	[IsCurrent] bit NULL,
 CONSTRAINT [PK_RL_Asset_Device] PRIMARY KEY CLUSTERED ([ID] ASC)
)
END
GO
