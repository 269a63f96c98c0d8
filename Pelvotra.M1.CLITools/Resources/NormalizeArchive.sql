USE [M1FleetV3_NewArchive]
GO
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
-- Moves location reports of the newer archive that are older than the newest report of the older archive into the older archive.
-- Handles at most 10000 location reports older than @LastDateToSave (and their child report rows) per call
-- and returns how many it found; with @CommitArchive = 0 nothing is changed.
CREATE PROCEDURE [dbo].[NormalizeArchive]
	@LastDateToSave datetime,
	@CommitArchive bit = 0
AS
BEGIN
	SET NOCOUNT ON

	DECLARE @BatchCount int

	IF OBJECT_ID('tempdb..#NormalizeArchiveIDs') IS NOT NULL
		DROP TABLE #NormalizeArchiveIDs

	SELECT TOP 10000 [ID] INTO #NormalizeArchiveIDs
		FROM [M1FleetV3_NewArchive].[dbo].[LocationReport]
		WHERE [DateTime_Actual] < @LastDateToSave
		ORDER BY [ID]

	SELECT @BatchCount = COUNT(*) FROM #NormalizeArchiveIDs

	IF @CommitArchive = 1 AND @BatchCount > 0
	BEGIN
		SET IDENTITY_INSERT [M1FleetV3_OldArchive].[dbo].[LocationReport] ON
		INSERT INTO [M1FleetV3_OldArchive].[dbo].[LocationReport] ([ID], [Device_ID], [Type], [HeaderString], [DateTime_Received], [DateTime_Actual], [IsOldPositionFlag], [NearestLocationStrings], [SMSId], [AssetId], [DeleteFlag], [AlertFlag], [OtherInfo], [SequenceNumber], [Sequence], [DriverID], [Generated_Utc])
			SELECT [ID], [Device_ID], [Type], [HeaderString], [DateTime_Received], [DateTime_Actual], [IsOldPositionFlag], [NearestLocationStrings], [SMSId], [AssetId], [DeleteFlag], [AlertFlag], [OtherInfo], [SequenceNumber], [Sequence], [DriverID], [Generated_Utc] FROM [M1FleetV3_NewArchive].[dbo].[LocationReport]
			WHERE [ID] IN (SELECT [ID] FROM #NormalizeArchiveIDs)
		SET IDENTITY_INSERT [M1FleetV3_OldArchive].[dbo].[LocationReport] OFF

		SET IDENTITY_INSERT [M1FleetV3_OldArchive].[dbo].[InfoReport] ON
		INSERT INTO [M1FleetV3_OldArchive].[dbo].[InfoReport] ([ID], [Report_ID], [Info_Details])
			SELECT [ID], [Report_ID], [Info_Details] FROM [M1FleetV3_NewArchive].[dbo].[InfoReport]
			WHERE [Report_ID] IN (SELECT [ID] FROM #NormalizeArchiveIDs)
		SET IDENTITY_INSERT [M1FleetV3_OldArchive].[dbo].[InfoReport] OFF

		SET IDENTITY_INSERT [M1FleetV3_OldArchive].[dbo].[MainReport] ON
		INSERT INTO [M1FleetV3_OldArchive].[dbo].[MainReport] ([ID], [Report_ID], [Distance], [Bearing], [Landmark], [Latitude], [Longitude], [Speed], [Direction], [Force], [Info_Details])
			SELECT [ID], [Report_ID], [Distance], [Bearing], [Landmark], [Latitude], [Longitude], [Speed], [Direction], [Force], [Info_Details] FROM [M1FleetV3_NewArchive].[dbo].[MainReport]
			WHERE [Report_ID] IN (SELECT [ID] FROM #NormalizeArchiveIDs)
		SET IDENTITY_INSERT [M1FleetV3_OldArchive].[dbo].[MainReport] OFF

		SET IDENTITY_INSERT [M1FleetV3_OldArchive].[dbo].[TripReport] ON
		INSERT INTO [M1FleetV3_OldArchive].[dbo].[TripReport] ([ID], [Report_ID], [Start_Time], [Start_Distance], [Start_Bearing], [Start_Landmark], [Start_Latitude], [Start_Longitude], [End_Time], [End_Distance], [End_Bearing], [End_Landmark], [End_Latitude], [End_Longitude], [Avg_Speed], [Max_Speed], [Trip_Time], [Idle_Time], [Trip_Distance])
			SELECT [ID], [Report_ID], [Start_Time], [Start_Distance], [Start_Bearing], [Start_Landmark], [Start_Latitude], [Start_Longitude], [End_Time], [End_Distance], [End_Bearing], [End_Landmark], [End_Latitude], [End_Longitude], [Avg_Speed], [Max_Speed], [Trip_Time], [Idle_Time], [Trip_Distance] FROM [M1FleetV3_NewArchive].[dbo].[TripReport]
			WHERE [Report_ID] IN (SELECT [ID] FROM #NormalizeArchiveIDs)
		SET IDENTITY_INSERT [M1FleetV3_OldArchive].[dbo].[TripReport] OFF

		SET IDENTITY_INSERT [M1FleetV3_OldArchive].[dbo].[M2M_ReportCompact] ON
		INSERT INTO [M1FleetV3_OldArchive].[dbo].[M2M_ReportCompact] ([ID], [Report_ID], [Report_Trigger], [State_Flag], [Latitude], [Longitude], [Altitude], [Satellite_Fix], [Satellite_Track], [GPS_Antenna_State], [Speed], [Direction], [Distance], [Battery_Voltage], [Battery_ChargerStatus], [Fix_TimeStamp], [Status_Flag], [GSM_MCC], [GSM_MNC], [GSM_LAC], [GSM_CID], [GSM_NetworkStat], [GSM_ModuleTemp], [Max_Speed], [Min_Speed], [Reserved], [TLD_RefID], [Bearing], [Distance_Ref], [Country_Code], [Name1], [Name2], [Name3], [AnalogData], [OdometerData], [Info_Details])
			SELECT [ID], [Report_ID], [Report_Trigger], [State_Flag], [Latitude], [Longitude], [Altitude], [Satellite_Fix], [Satellite_Track], [GPS_Antenna_State], [Speed], [Direction], [Distance], [Battery_Voltage], [Battery_ChargerStatus], [Fix_TimeStamp], [Status_Flag], [GSM_MCC], [GSM_MNC], [GSM_LAC], [GSM_CID], [GSM_NetworkStat], [GSM_ModuleTemp], [Max_Speed], [Min_Speed], [Reserved], [TLD_RefID], [Bearing], [Distance_Ref], [Country_Code], [Name1], [Name2], [Name3], [AnalogData], [OdometerData], [Info_Details] FROM [M1FleetV3_NewArchive].[dbo].[M2M_ReportCompact]
			WHERE [Report_ID] IN (SELECT [ID] FROM #NormalizeArchiveIDs)
		SET IDENTITY_INSERT [M1FleetV3_OldArchive].[dbo].[M2M_ReportCompact] OFF

		SET IDENTITY_INSERT [M1FleetV3_OldArchive].[dbo].[RL_LocationReport_TempSensor] ON
		INSERT INTO [M1FleetV3_OldArchive].[dbo].[RL_LocationReport_TempSensor] ([ID], [SensorID], [SensorValue], [ReportID])
			SELECT [ID], [SensorID], [SensorValue], [ReportID] FROM [M1FleetV3_NewArchive].[dbo].[RL_LocationReport_TempSensor]
			WHERE [ReportID] IN (SELECT [ID] FROM #NormalizeArchiveIDs)
		SET IDENTITY_INSERT [M1FleetV3_OldArchive].[dbo].[RL_LocationReport_TempSensor] OFF

		SET IDENTITY_INSERT [M1FleetV3_OldArchive].[dbo].[RL_Zone_LocationReport_Transaction] ON
		INSERT INTO [M1FleetV3_OldArchive].[dbo].[RL_Zone_LocationReport_Transaction] ([ID], [ZoneID], [DevID], [ZoneType], [TransactionDateTime], [ReportID])
			SELECT [ID], [ZoneID], [DevID], [ZoneType], [TransactionDateTime], [ReportID] FROM [M1FleetV3_NewArchive].[dbo].[RL_Zone_LocationReport_Transaction]
			WHERE [ReportID] IN (SELECT [ID] FROM #NormalizeArchiveIDs)
		SET IDENTITY_INSERT [M1FleetV3_OldArchive].[dbo].[RL_Zone_LocationReport_Transaction] OFF

		DELETE FROM [M1FleetV3_NewArchive].[dbo].[InfoReport] WHERE [Report_ID] IN (SELECT [ID] FROM #NormalizeArchiveIDs)
		DELETE FROM [M1FleetV3_NewArchive].[dbo].[MainReport] WHERE [Report_ID] IN (SELECT [ID] FROM #NormalizeArchiveIDs)
		DELETE FROM [M1FleetV3_NewArchive].[dbo].[TripReport] WHERE [Report_ID] IN (SELECT [ID] FROM #NormalizeArchiveIDs)
		DELETE FROM [M1FleetV3_NewArchive].[dbo].[M2M_ReportCompact] WHERE [Report_ID] IN (SELECT [ID] FROM #NormalizeArchiveIDs)
		DELETE FROM [M1FleetV3_NewArchive].[dbo].[RL_LocationReport_TempSensor] WHERE [ReportID] IN (SELECT [ID] FROM #NormalizeArchiveIDs)
		DELETE FROM [M1FleetV3_NewArchive].[dbo].[RL_Zone_LocationReport_Transaction] WHERE [ReportID] IN (SELECT [ID] FROM #NormalizeArchiveIDs)
		DELETE FROM [M1FleetV3_NewArchive].[dbo].[LocationReport] WHERE [ID] IN (SELECT [ID] FROM #NormalizeArchiveIDs)
	END

	DROP TABLE #NormalizeArchiveIDs

	RETURN @BatchCount
END
GO
