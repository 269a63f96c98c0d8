USE [M1FleetV3]
GO
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[TempSensor]') AND type in (N'U'))
BEGIN
CREATE TABLE [dbo].[TempSensor](
	[ID] int IDENTITY(1,1) NOT NULL,
	[SensorName] varchar(50) NULL,
	[SensorID] varchar(50) NULL,
 CONSTRAINT [PK_TempSensor] PRIMARY KEY CLUSTERED ([ID] ASC)
)
END
GO
