USE [M1FleetV3]
GO
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
IF NOT EXISTS (SELECT * FROM sys.columns WHERE object_id = OBJECT_ID(N'[dbo].[DeviceOdometer]') AND name = N'FixOdometerValue')
	ALTER TABLE [dbo].[DeviceOdometer] ADD [FixOdometerValue] float NULL
GO
