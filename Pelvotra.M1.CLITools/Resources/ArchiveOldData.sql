USE [M1FleetV3]
GO
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
-- Moves old location reports from M1FleetV3 into the archive database M1FleetV3_Archive.
-- Handles at most 10000 location reports older than @LastDateToSave (and their child report rows) per call
-- and returns how many it found; with @CommitArchive = 0 nothing is changed.
CREATE PROCEDURE [dbo].[ArchiveOldData]
	@LastDateToSave datetime,
	@CommitArchive bit = 0
AS
BEGIN
	SET NOCOUNT ON

	DECLARE @BatchCount int

	IF OBJECT_ID('tempdb..#ArchiveOldDataIDs') IS NOT NULL
		DROP TABLE #ArchiveOldDataIDs

	SELECT TOP 10000 [ID] INTO #ArchiveOldDataIDs
		FROM [M1FleetV3].[dbo].[LocationReport]
		WHERE [DateTime_Actual] < @LastDateToSave
		ORDER BY [ID]

	SELECT @BatchCount = COUNT(*) FROM #ArchiveOldDataIDs

	IF @CommitArchive = 1 AND @BatchCount > 0
	BEGIN
		SET IDENTITY_INSERT [M1FleetV3_Archive].[dbo].[LocationReport] ON
		INSERT INTO [M1FleetV3_Archive].[dbo].[LocationReport] ([ID], [Device_ID], [Type], [HeaderString], [DateTime_Received], [DateTime_Actual], [IsOldPositionFlag], [NearestLocationStrings], [SMSId], [AssetId], [DeleteFlag], [AlertFlag], [OtherInfo], [SequenceNumber], [Sequence], [DriverID], [Generated_Utc])
			SELECT [ID], [Device_ID], [Type], [HeaderString], [DateTime_Received], [DateTime_Actual], [IsOldPositionFlag], [NearestLocationStrings], [SMSId], [AssetId], [DeleteFlag], [AlertFlag], [OtherInfo], [SequenceNumber], [Sequence], [DriverID], [Generated_Utc] FROM [M1FleetV3].[dbo].[LocationReport]
			WHERE [ID] IN (SELECT [ID] FROM #ArchiveOldDataIDs)
		SET IDENTITY_INSERT [M1FleetV3_Archive].[dbo].[LocationReport] OFF

		SET IDENTITY_INSERT [M1FleetV3_Archive].[dbo].[InfoReport] ON
		INSERT INTO [M1FleetV3_Archive].[dbo].[InfoReport] ([ID], [Report_ID], [Info_Details])
			SELECT [ID], [Report_ID], [Info_Details] FROM [M1FleetV3].[dbo].[InfoReport]
			WHERE [Report_ID] IN (SELECT [ID] FROM #ArchiveOldDataIDs)
		SET IDENTITY_INSERT [M1FleetV3_Archive].[dbo].[InfoReport] OFF

		SET IDENTITY_INSERT [M1FleetV3_Archive].[dbo].[MainReport] ON
		INSERT INTO [M1FleetV3_Archive].[dbo].[MainReport] ([ID], [Report_ID], [Distance], [Bearing], [Landmark], [Latitude], [Longitude], [Speed], [Direction], [Force], [Info_Details])
			SELECT [ID], [Report_ID], [Distance], [Bearing], [Landmark], [Latitude], [Longitude], [Speed], [Direction], [Force], [Info_Details] FROM [M1FleetV3].[dbo].[MainReport]
			WHERE [Report_ID] IN (SELECT [ID] FROM #ArchiveOldDataIDs)
		SET IDENTITY_INSERT [M1FleetV3_Archive].[dbo].[MainReport] OFF

		SET IDENTITY_INSERT [M1FleetV3_Archive].[dbo].[TripReport] ON
		INSERT INTO [M1FleetV3_Archive].[dbo].[TripReport] ([ID], [Report_ID], [Start_Time], [Start_Distance], [Start_Bearing], [Start_Landmark], [Start_Latitude], [Start_Longitude], [End_Time], [End_Distance], [End_Bearing], [End_Landmark], [End_Latitude], [End_Longitude], [Avg_Speed], [Max_Speed], [Trip_Time], [Idle_Time], [Trip_Distance])
			SELECT [ID], [Report_ID], [Start_Time], [Start_Distance], [Start_Bearing], [Start_Landmark], [Start_Latitude], [Start_Longitude], [End_Time], [End_Distance], [End_Bearing], [End_Landmark], [End_Latitude], [End_Longitude], [Avg_Speed], [Max_Speed], [Trip_Time], [Idle_Time], [Trip_Distance] FROM [M1FleetV3].[dbo].[TripReport]
			WHERE [Report_ID] IN (SELECT [ID] FROM #ArchiveOldDataIDs)
		SET IDENTITY_INSERT [M1FleetV3_Archive].[dbo].[TripReport] OFF

		SET IDENTITY_INSERT [M1FleetV3_Archive].[dbo].[M2M_ReportCompact] ON
		INSERT INTO [M1FleetV3_Archive].[dbo].[M2M_ReportCompact] ([ID], [Report_ID], [Report_Trigger], [State_Flag], [Latitude], [Longitude], [Altitude], [Satellite_Fix], [Satellite_Track], [GPS_Antenna_State], [Speed], [Direction], [Distance], [Battery_Voltage], [Battery_ChargerStatus], [Fix_TimeStamp], [Status_Flag], [GSM_MCC], [GSM_MNC], [GSM_LAC], [GSM_CID], [GSM_NetworkStat], [GSM_ModuleTemp], [Max_Speed], [Min_Speed], [Reserved], [TLD_RefID], [Bearing], [Distance_Ref], [Country_Code], [Name1], [Name2], [Name3], [AnalogData], [OdometerData], [Info_Details])
			SELECT [ID], [Report_ID], [Report_Trigger], [State_Flag], [Latitude], [Longitude], [Altitude], [Satellite_Fix], [Satellite_Track], [GPS_Antenna_State], [Speed], [Direction], [Distance], [Battery_Voltage], [Battery_ChargerStatus], [Fix_TimeStamp], [Status_Flag], [GSM_MCC], [GSM_MNC], [GSM_LAC], [GSM_CID], [GSM_NetworkStat], [GSM_ModuleTemp], [Max_Speed], [Min_Speed], [Reserved], [TLD_RefID], [Bearing], [Distance_Ref], [Country_Code], [Name1], [Name2], [Name3], [AnalogData], [OdometerData], [Info_Details] FROM [M1FleetV3].[dbo].[M2M_ReportCompact]
			WHERE [Report_ID] IN (SELECT [ID] FROM #ArchiveOldDataIDs)
		SET IDENTITY_INSERT [M1FleetV3_Archive].[dbo].[M2M_ReportCompact] OFF

		SET IDENTITY_INSERT [M1FleetV3_Archive].[dbo].[RL_LocationReport_TempSensor] ON
		INSERT INTO [M1FleetV3_Archive].[dbo].[RL_LocationReport_TempSensor] ([ID], [SensorID], [SensorValue], [ReportID])
			SELECT [ID], [SensorID], [SensorValue], [ReportID] FROM [M1FleetV3].[dbo].[RL_LocationReport_TempSensor]
			WHERE [ReportID] IN (SELECT [ID] FROM #ArchiveOldDataIDs)
		SET IDENTITY_INSERT [M1FleetV3_Archive].[dbo].[RL_LocationReport_TempSensor] OFF

		SET IDENTITY_INSERT [M1FleetV3_Archive].[dbo].[RL_Zone_LocationReport_Transaction] ON
		INSERT INTO [M1FleetV3_Archive].[dbo].[RL_Zone_LocationReport_Transaction] ([ID], [ZoneID], [DevID], [ZoneType], [TransactionDateTime], [ReportID])
			SELECT [ID], [ZoneID], [DevID], [ZoneType], [TransactionDateTime], [ReportID] FROM [M1FleetV3].[dbo].[RL_Zone_LocationReport_Transaction]
			WHERE [ReportID] IN (SELECT [ID] FROM #ArchiveOldDataIDs)
		SET IDENTITY_INSERT [M1FleetV3_Archive].[dbo].[RL_Zone_LocationReport_Transaction] OFF

		DELETE FROM [M1FleetV3].[dbo].[InfoReport] WHERE [Report_ID] IN (SELECT [ID] FROM #ArchiveOldDataIDs)
		DELETE FROM [M1FleetV3].[dbo].[MainReport] WHERE [Report_ID] IN (SELECT [ID] FROM #ArchiveOldDataIDs)
		DELETE FROM [M1FleetV3].[dbo].[TripReport] WHERE [Report_ID] IN (SELECT [ID] FROM #ArchiveOldDataIDs)
		DELETE FROM [M1FleetV3].[dbo].[M2M_ReportCompact] WHERE [Report_ID] IN (SELECT [ID] FROM #ArchiveOldDataIDs)
		DELETE FROM [M1FleetV3].[dbo].[RL_LocationReport_TempSensor] WHERE [ReportID] IN (SELECT [ID] FROM #ArchiveOldDataIDs)
		DELETE FROM [M1FleetV3].[dbo].[RL_Zone_LocationReport_Transaction] WHERE [ReportID] IN (SELECT [ID] FROM #ArchiveOldDataIDs)
		DELETE FROM [M1FleetV3].[dbo].[LocationReport] WHERE [ID] IN (SELECT [ID] FROM #ArchiveOldDataIDs)
	END

	DROP TABLE #ArchiveOldDataIDs

	RETURN @BatchCount
END
GO
