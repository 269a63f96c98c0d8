USE [M1FleetV3]
GO
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[RL_LocationReport_TempSensor]') AND type in (N'U'))
BEGIN
CREATE TABLE [dbo].[RL_LocationReport_TempSensor](
	[ID] int IDENTITY(1,1) NOT NULL,
	[SensorID] int NULL,
	[SensorValue] float NULL,
	[ReportID] int NULL,
 CONSTRAINT [PK_RL_LocationReport_TempSensor] PRIMARY KEY CLUSTERED ([ID] ASC)
)
END
GO
