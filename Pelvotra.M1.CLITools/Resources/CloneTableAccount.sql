USE [M1FleetV3_Archive]
GO
DELETE FROM [M1FleetV3_Archive].[dbo].[Account]
GO
SET IDENTITY_INSERT [M1FleetV3_Archive].[dbo].[Account] ON
GO
INSERT INTO [M1FleetV3_Archive].[dbo].[Account] ([ID], [AccountName], [Description], [DateTimeCreated], [IsEnabled], [Flag])
	SELECT [ID], [AccountName], [Description], [DateTimeCreated], [IsEnabled], [Flag] FROM [M1FleetV3].[dbo].[Account]
GO
SET IDENTITY_INSERT [M1FleetV3_Archive].[dbo].[Account] OFF
GO
