USE [M1FleetV3_Archive]
GO
DELETE FROM [M1FleetV3_Archive].[dbo].[Device_Group]
GO
SET IDENTITY_INSERT [M1FleetV3_Archive].[dbo].[Device_Group] ON
GO
INSERT INTO [M1FleetV3_Archive].[dbo].[Device_Group] ([ID], [Name], [Description], [IconFile], [Account_ID], [DateTimeCreated], [DateTimeLastModified])
	SELECT [ID], [Name], [Description], [IconFile], [Account_ID], [DateTimeCreated], [DateTimeLastModified] FROM [M1FleetV3].[dbo].[Device_Group]
GO
SET IDENTITY_INSERT [M1FleetV3_Archive].[dbo].[Device_Group] OFF
GO
