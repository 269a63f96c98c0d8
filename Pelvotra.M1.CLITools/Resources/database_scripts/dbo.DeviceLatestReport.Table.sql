USE [M1FleetV3]
GO
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[DeviceLatestReport]') AND type in (N'U'))
BEGIN
CREATE TABLE [dbo].[DeviceLatestReport](
	[Device_ID] int NOT NULL,
	[LastLocationReportID] int NULL,
	[LastReportReceivedID] int NULL,
	[LastStatusReportID] int NULL,
 CONSTRAINT [PK_DeviceLatestReport] PRIMARY KEY CLUSTERED ([Device_ID] ASC)
)
END
GO
