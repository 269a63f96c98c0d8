USE [M1FleetV3_Archive]
GO
DELETE FROM [M1FleetV3_Archive].[dbo].[Device]
GO
SET IDENTITY_INSERT [M1FleetV3_Archive].[dbo].[Device] ON
GO
INSERT INTO [M1FleetV3_Archive].[dbo].[Device] ([ID], [IMEI], [Group_ID], [Name], [Password], [Mobile_No], [Firmware], [LD_Name], [LD_Version], [LF_Name], [LF_Version], [IsTripReport], [IsTripStart], [IsPeriodicFind], [PF_Distance], [PF_TimeValue], [IsZone], [Zone_DistanceValue], [Zone_Name], [IsIgnition], [IsSpeed], [IsPower], [Speed_MaxValue], [IsMotionAlarm], [IsSensorOn], [IsSensorOff], [IsAcceleration], [IsDeceleration], [Accel_Force], [Decel_Force], [DateTimeCreated], [DateTimeLastModified], [Enabled], [Flag], [Alerts], [CustomInfo], [DeviceType], [APN], [CommMedium], [Account_ID], [IsIdleStart], [IsIdleEnd], [Idle_TimeValue], [IsSpeedEnd], [Speed_TimeValue], [IsPeriodicM2M], [M2M_Distance], [M2M_TimeValue], [OtherSettings], [Language], [TimeZone], [LTFRB_ID])
	SELECT [ID], [IMEI], [Group_ID], [Name], [Password], [Mobile_No], [Firmware], [LD_Name], [LD_Version], [LF_Name], [LF_Version], [IsTripReport], [IsTripStart], [IsPeriodicFind], [PF_Distance], [PF_TimeValue], [IsZone], [Zone_DistanceValue], [Zone_Name], [IsIgnition], [IsSpeed], [IsPower], [Speed_MaxValue], [IsMotionAlarm], [IsSensorOn], [IsSensorOff], [IsAcceleration], [IsDeceleration], [Accel_Force], [Decel_Force], [DateTimeCreated], [DateTimeLastModified], [Enabled], [Flag], [Alerts], [CustomInfo], [DeviceType], [APN], [CommMedium], [Account_ID], [IsIdleStart], [IsIdleEnd], [Idle_TimeValue], [IsSpeedEnd], [Speed_TimeValue], [IsPeriodicM2M], [M2M_Distance], [M2M_TimeValue], [OtherSettings], [Language], [TimeZone], [LTFRB_ID] FROM [M1FleetV3].[dbo].[Device]
GO
SET IDENTITY_INSERT [M1FleetV3_Archive].[dbo].[Device] OFF
GO
