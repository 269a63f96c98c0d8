USE [M1FleetV3]
GO
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[RL_Zone_LocationReport_Transaction]') AND type in (N'U'))
BEGIN
CREATE TABLE [dbo].[RL_Zone_LocationReport_Transaction](
	[ID] int IDENTITY(1,1) NOT NULL,
	[ZoneID] int NULL,
	[DevID] int NULL,
	[ZoneType] int NULL,
	[TransactionDateTime] datetime NULL,
	[ReportID] int NULL,
 CONSTRAINT [PK_RL_Zone_LocationReport_Transaction] PRIMARY KEY CLUSTERED ([ID] ASC)
)
END
GO
