USE [M1FleetV3]
GO
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
IF NOT EXISTS (SELECT * FROM sys.columns WHERE object_id = OBJECT_ID(N'[dbo].[Device]') AND name = N'IsIdleStart')
	ALTER TABLE [dbo].[Device] ADD [IsIdleStart] bit NULL
GO
IF NOT EXISTS (SELECT * FROM sys.columns WHERE object_id = OBJECT_ID(N'[dbo].[Device]') AND name = N'IsIdleEnd')
	ALTER TABLE [dbo].[Device] ADD [IsIdleEnd] bit NULL
GO
IF NOT EXISTS (SELECT * FROM sys.columns WHERE object_id = OBJECT_ID(N'[dbo].[Device]') AND name = N'Idle_TimeValue')
	ALTER TABLE [dbo].[Device] ADD [Idle_TimeValue] int NULL
GO
IF NOT EXISTS (SELECT * FROM sys.columns WHERE object_id = OBJECT_ID(N'[dbo].[Device]') AND name = N'IsSpeedEnd')
	ALTER TABLE [dbo].[Device] ADD [IsSpeedEnd] bit NULL
GO
IF NOT EXISTS (SELECT * FROM sys.columns WHERE object_id = OBJECT_ID(N'[dbo].[Device]') AND name = N'Speed_TimeValue')
	ALTER TABLE [dbo].[Device] ADD [Speed_TimeValue] int NULL
GO
IF NOT EXISTS (SELECT * FROM sys.columns WHERE object_id = OBJECT_ID(N'[dbo].[Device]') AND name = N'IsPeriodicM2M')
	ALTER TABLE [dbo].[Device] ADD [IsPeriodicM2M] bit NULL
GO
IF NOT EXISTS (SELECT * FROM sys.columns WHERE object_id = OBJECT_ID(N'[dbo].[Device]') AND name = N'M2M_Distance')
	ALTER TABLE [dbo].[Device] ADD [M2M_Distance] float NULL
GO
IF NOT EXISTS (SELECT * FROM sys.columns WHERE object_id = OBJECT_ID(N'[dbo].[Device]') AND name = N'M2M_TimeValue')
	ALTER TABLE [dbo].[Device] ADD [M2M_TimeValue] int NULL
GO
IF NOT EXISTS (SELECT * FROM sys.columns WHERE object_id = OBJECT_ID(N'[dbo].[Device]') AND name = N'OtherSettings')
	ALTER TABLE [dbo].[Device] ADD [OtherSettings] nvarchar(max) NULL
GO
IF NOT EXISTS (SELECT * FROM sys.columns WHERE object_id = OBJECT_ID(N'[dbo].[Device]') AND name = N'Language')
	ALTER TABLE [dbo].[Device] ADD [Language] nvarchar(100) NULL
GO
IF NOT EXISTS (SELECT * FROM sys.columns WHERE object_id = OBJECT_ID(N'[dbo].[Device]') AND name = N'TimeZone')
	ALTER TABLE [dbo].[Device] ADD [TimeZone] nvarchar(100) NULL
GO
IF NOT EXISTS (SELECT * FROM sys.columns WHERE object_id = OBJECT_ID(N'[dbo].[Device]') AND name = N'LTFRB_ID')
	ALTER TABLE [dbo].[Device] ADD [LTFRB_ID] nvarchar(100) NULL
GO
