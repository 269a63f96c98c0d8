USE [M1FleetV3]
GO
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
IF NOT EXISTS (SELECT * FROM sys.columns WHERE object_id = OBJECT_ID(N'[dbo].[DeviceOdometer]') AND name = N'InitialOdoReference')
	ALTER TABLE [dbo].[DeviceOdometer] ADD [InitialOdoReference] int NULL
GO
UPDATE [dbo].[DeviceOdometer]
	SET [InitialOdoReference] = (SELECT MAX(i.[InitialOdoID]) FROM [dbo].[DeviceInitialOdometer] i
		WHERE i.[Device_ID] = [DeviceOdometer].[Device_ID] AND i.[DateTime_Effective] <= [DeviceOdometer].[DateTime])
	WHERE [InitialOdoReference] IS NULL
GO
