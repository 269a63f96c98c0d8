USE [M1FleetV3]
GO
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
-- Deletes old location reports from M1FleetV3 without archiving them.
-- Handles at most 10000 location reports older than @LastDateToSave (and their child report rows) per call
-- and returns how many it found; with @CommitDelete = 0 nothing is changed.
CREATE PROCEDURE [dbo].[RemoveOldData]
	@LastDateToSave datetime,
	@CommitDelete bit = 0
AS
BEGIN
	SET NOCOUNT ON

	DECLARE @BatchCount int

	IF OBJECT_ID('tempdb..#RemoveOldDataIDs') IS NOT NULL
		DROP TABLE #RemoveOldDataIDs

	SELECT TOP 10000 [ID] INTO #RemoveOldDataIDs
		FROM [M1FleetV3].[dbo].[LocationReport]
		WHERE [DateTime_Actual] < @LastDateToSave
		ORDER BY [ID]

	SELECT @BatchCount = COUNT(*) FROM #RemoveOldDataIDs

	IF @CommitDelete = 1 AND @BatchCount > 0
	BEGIN
		DELETE FROM [M1FleetV3].[dbo].[InfoReport] WHERE [Report_ID] IN (SELECT [ID] FROM #RemoveOldDataIDs)
		DELETE FROM [M1FleetV3].[dbo].[MainReport] WHERE [Report_ID] IN (SELECT [ID] FROM #RemoveOldDataIDs)
		DELETE FROM [M1FleetV3].[dbo].[TripReport] WHERE [Report_ID] IN (SELECT [ID] FROM #RemoveOldDataIDs)
		DELETE FROM [M1FleetV3].[dbo].[M2M_ReportCompact] WHERE [Report_ID] IN (SELECT [ID] FROM #RemoveOldDataIDs)
		DELETE FROM [M1FleetV3].[dbo].[RL_LocationReport_TempSensor] WHERE [ReportID] IN (SELECT [ID] FROM #RemoveOldDataIDs)
		DELETE FROM [M1FleetV3].[dbo].[RL_Zone_LocationReport_Transaction] WHERE [ReportID] IN (SELECT [ID] FROM #RemoveOldDataIDs)
		DELETE FROM [M1FleetV3].[dbo].[LocationReport] WHERE [ID] IN (SELECT [ID] FROM #RemoveOldDataIDs)
	END

	DROP TABLE #RemoveOldDataIDs

	RETURN @BatchCount
END
GO
