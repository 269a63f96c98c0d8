USE [M1FleetV3]
GO
-- Removes the reports whose actual date lies in the future, with their child report rows.
DELETE FROM [dbo].[InfoReport] WHERE [Report_ID] IN (SELECT [ID] FROM [dbo].[LocationReport] WHERE [DateTime_Actual] > GETDATE())
GO
DELETE FROM [dbo].[MainReport] WHERE [Report_ID] IN (SELECT [ID] FROM [dbo].[LocationReport] WHERE [DateTime_Actual] > GETDATE())
GO
DELETE FROM [dbo].[TripReport] WHERE [Report_ID] IN (SELECT [ID] FROM [dbo].[LocationReport] WHERE [DateTime_Actual] > GETDATE())
GO
DELETE FROM [dbo].[M2M_ReportCompact] WHERE [Report_ID] IN (SELECT [ID] FROM [dbo].[LocationReport] WHERE [DateTime_Actual] > GETDATE())
GO
DELETE FROM [dbo].[RL_LocationReport_TempSensor] WHERE [ReportID] IN (SELECT [ID] FROM [dbo].[LocationReport] WHERE [DateTime_Actual] > GETDATE())
GO
DELETE FROM [dbo].[RL_Zone_LocationReport_Transaction] WHERE [ReportID] IN (SELECT [ID] FROM [dbo].[LocationReport] WHERE [DateTime_Actual] > GETDATE())
GO
DELETE FROM [dbo].[LocationReport] WHERE [DateTime_Actual] > GETDATE()
GO
