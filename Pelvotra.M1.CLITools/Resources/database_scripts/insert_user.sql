USE [M1FleetV3]
GO
-- The Administrators group, with the permission on unassigned devices (Access_Type 5, Access_Value '0').
IF NOT EXISTS (SELECT * FROM [dbo].[Permission] WHERE [Access_Type] = 5 AND [Access_Value] = N'0')
	INSERT INTO [dbo].[Permission] ([Access_Type], [Access_Value]) VALUES (5, N'0')
GO
IF NOT EXISTS (SELECT * FROM [dbo].[User_Group] WHERE [User_Group_Desc] = N'Administrators')
	INSERT INTO [dbo].[User_Group] ([User_Group_Desc], [User_Group_Notes], [Enabled]) VALUES (N'Administrators', N'System Administrators Group', 1)
GO
INSERT INTO [dbo].[RL_UserGroup_Permission] ([UserGroup_ID], [Access_ID], [Enabled])
	SELECT g.[User_Group_ID], p.[Access_ID], 1 FROM [dbo].[User_Group] g, [dbo].[Permission] p
	WHERE g.[User_Group_Desc] = N'Administrators'
	AND NOT EXISTS (SELECT * FROM [dbo].[RL_UserGroup_Permission] r WHERE r.[UserGroup_ID] = g.[User_Group_ID] AND r.[Access_ID] = p.[Access_ID])
GO
-- The administrator: user name admin, password admin (stored as md5 of 'adminadmin', ':', user name, as the Message Server writes it).
IF NOT EXISTS (SELECT * FROM [dbo].[User] WHERE LOWER([Username]) = N'admin' OR LOWER([Username]) = N'administrator')
	INSERT INTO [dbo].[User] ([Username], [Password], [First_Name], [Middle_Name], [Last_Name], [Enabled], [Flag])
	VALUES (N'admin', N'f6fdffe48c908deb0f4c3bd36c032e72:admin', N'', N'', N'', 1, 1)
GO
INSERT INTO [dbo].[RL_User_UserGroup] ([UserID], [UserGroup_ID], [IsCurrent])
	SELECT u.[User_ID], g.[User_Group_ID], 1 FROM [dbo].[User] u, [dbo].[User_Group] g
	WHERE LOWER(u.[Username]) = N'admin' AND g.[User_Group_Desc] = N'Administrators'
	AND NOT EXISTS (SELECT * FROM [dbo].[RL_User_UserGroup] r WHERE r.[UserID] = u.[User_ID] AND r.[UserGroup_ID] = g.[User_Group_ID])
GO
