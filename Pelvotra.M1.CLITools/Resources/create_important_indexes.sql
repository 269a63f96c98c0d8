USE [M1FleetV3]
GO
IF NOT EXISTS (SELECT * FROM sys.indexes WHERE object_id = OBJECT_ID(N'[dbo].[LocationReport]') AND name = N'IX_LocationReport_DateTime_Actual')
	CREATE NONCLUSTERED INDEX [IX_LocationReport_DateTime_Actual] ON [dbo].[LocationReport] ([DateTime_Actual] ASC)
GO
IF NOT EXISTS (SELECT * FROM sys.indexes WHERE object_id = OBJECT_ID(N'[dbo].[LocationReport]') AND name = N'IX_LocationReport_Device_ID_DateTime_Actual')
	CREATE NONCLUSTERED INDEX [IX_LocationReport_Device_ID_DateTime_Actual] ON [dbo].[LocationReport] ([Device_ID] ASC, [DateTime_Actual] ASC)
GO
IF NOT EXISTS (SELECT * FROM sys.indexes WHERE object_id = OBJECT_ID(N'[dbo].[LocationReport]') AND name = N'IX_LocationReport_AssetId_DateTime_Actual')
	CREATE NONCLUSTERED INDEX [IX_LocationReport_AssetId_DateTime_Actual] ON [dbo].[LocationReport] ([AssetId] ASC, [DateTime_Actual] ASC)
GO
IF NOT EXISTS (SELECT * FROM sys.indexes WHERE object_id = OBJECT_ID(N'[dbo].[InfoReport]') AND name = N'IX_InfoReport_Report_ID')
	CREATE NONCLUSTERED INDEX [IX_InfoReport_Report_ID] ON [dbo].[InfoReport] ([Report_ID] ASC)
GO
IF NOT EXISTS (SELECT * FROM sys.indexes WHERE object_id = OBJECT_ID(N'[dbo].[MainReport]') AND name = N'IX_MainReport_Report_ID')
	CREATE NONCLUSTERED INDEX [IX_MainReport_Report_ID] ON [dbo].[MainReport] ([Report_ID] ASC)
GO
IF NOT EXISTS (SELECT * FROM sys.indexes WHERE object_id = OBJECT_ID(N'[dbo].[TripReport]') AND name = N'IX_TripReport_Report_ID')
	CREATE NONCLUSTERED INDEX [IX_TripReport_Report_ID] ON [dbo].[TripReport] ([Report_ID] ASC)
GO
IF NOT EXISTS (SELECT * FROM sys.indexes WHERE object_id = OBJECT_ID(N'[dbo].[M2M_ReportCompact]') AND name = N'IX_M2M_ReportCompact_Report_ID')
	CREATE NONCLUSTERED INDEX [IX_M2M_ReportCompact_Report_ID] ON [dbo].[M2M_ReportCompact] ([Report_ID] ASC)
GO
IF NOT EXISTS (SELECT * FROM sys.indexes WHERE object_id = OBJECT_ID(N'[dbo].[RL_LocationReport_TempSensor]') AND name = N'IX_RL_LocationReport_TempSensor_ReportID')
	CREATE NONCLUSTERED INDEX [IX_RL_LocationReport_TempSensor_ReportID] ON [dbo].[RL_LocationReport_TempSensor] ([ReportID] ASC)
GO
IF NOT EXISTS (SELECT * FROM sys.indexes WHERE object_id = OBJECT_ID(N'[dbo].[RL_Zone_LocationReport_Transaction]') AND name = N'IX_RL_Zone_LocationReport_Transaction_ReportID')
	CREATE NONCLUSTERED INDEX [IX_RL_Zone_LocationReport_Transaction_ReportID] ON [dbo].[RL_Zone_LocationReport_Transaction] ([ReportID] ASC)
GO
