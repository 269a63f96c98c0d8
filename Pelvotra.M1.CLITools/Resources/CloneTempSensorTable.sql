USE [M1FleetV3_Archive]
GO
DELETE FROM [M1FleetV3_Archive].[dbo].[TempSensor]
GO
SET IDENTITY_INSERT [M1FleetV3_Archive].[dbo].[TempSensor] ON
GO
INSERT INTO [M1FleetV3_Archive].[dbo].[TempSensor] ([ID], [SensorName], [SensorID])
	SELECT [ID], [SensorName], [SensorID] FROM [M1FleetV3].[dbo].[TempSensor]
GO
SET IDENTITY_INSERT [M1FleetV3_Archive].[dbo].[TempSensor] OFF
GO
