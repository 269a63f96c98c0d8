USE [M1FleetV3_Archive]
GO
DELETE FROM [M1FleetV3_Archive].[dbo].[Zone]
GO
SET IDENTITY_INSERT [M1FleetV3_Archive].[dbo].[Zone] ON
GO
INSERT INTO [M1FleetV3_Archive].[dbo].[Zone] ([ID], [ZoneName], [ZoneDescription], [ZoneColor], [ZoneRadius], [Account_ID], [DateTimeLastModified], [DateTimeCreated], [Deleted])
	SELECT [ID], [ZoneName], [ZoneDescription], [ZoneColor], [ZoneRadius], [Account_ID], [DateTimeLastModified], [DateTimeCreated], [Deleted] FROM [M1FleetV3].[dbo].[Zone]
GO
SET IDENTITY_INSERT [M1FleetV3_Archive].[dbo].[Zone] OFF
GO
