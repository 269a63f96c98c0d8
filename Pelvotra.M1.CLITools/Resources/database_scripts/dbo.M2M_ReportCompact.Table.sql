USE [M1FleetV3]
GO
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[M2M_ReportCompact]') AND type in (N'U'))
BEGIN
CREATE TABLE [dbo].[M2M_ReportCompact](
	[ID] int IDENTITY(1,1) NOT NULL,
	[Report_ID] int NULL,
	[Report_Trigger] int NULL,
	[State_Flag] int NULL,
	[Latitude] float NULL,
	[Longitude] float NULL,
	[Altitude] int NULL,
	[Satellite_Fix] int NULL,
	[Satellite_Track] int NULL,
	[GPS_Antenna_State] int NULL,
	[Speed] int NULL,
	[Direction] int NULL,
	[Distance] int NULL,
	[Battery_Voltage] int NULL,
	[Battery_ChargerStatus] int NULL,
	[Fix_TimeStamp] int NULL,
	[Status_Flag] int NULL,
	[GSM_MCC] int NULL,
	[GSM_MNC] int NULL,
	[GSM_LAC] int NULL,
	[GSM_CID] int NULL,
	[GSM_NetworkStat] int NULL,
	[GSM_ModuleTemp] int NULL,
	[Max_Speed] int NULL,
	[Min_Speed] int NULL,
	[Reserved] int NULL,
	[TLD_RefID] int NULL,
	[Bearing] int NULL,
	[Distance_Ref] int NULL,
	[Country_Code] nchar(4) NULL,
	[Name1] nvarchar(80) NULL,
	[Name2] nvarchar(60) NULL,
	[Name3] nvarchar(40) NULL,
	[AnalogData] int NULL,
	[OdometerData] int NULL,
	[Info_Details] varchar(1000) NULL,
 CONSTRAINT [PK_M2M_ReportCompact] PRIMARY KEY CLUSTERED ([ID] ASC)
)
END
GO
