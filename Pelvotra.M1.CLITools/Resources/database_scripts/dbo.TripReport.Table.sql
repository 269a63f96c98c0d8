USE [M1FleetV3]
GO
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[TripReport]') AND type in (N'U'))
BEGIN
CREATE TABLE [dbo].[TripReport](
	[ID] int IDENTITY(1,1) NOT NULL,
	[Report_ID] int NULL,
	[Start_Time] nvarchar(50) NULL,
	[Start_Distance] float NULL,
	[Start_Bearing] nvarchar(50) NULL,
	[Start_Landmark] nvarchar(100) NULL,
	[Start_Latitude] nvarchar(50) NULL,
	[Start_Longitude] nvarchar(50) NULL,
	[End_Time] nvarchar(50) NULL,
	[End_Distance] float NULL,
	[End_Bearing] nvarchar(50) NULL,
	[End_Landmark] nvarchar(100) NULL,
	[End_Latitude] nvarchar(50) NULL,
	[End_Longitude] nvarchar(50) NULL,
	[Avg_Speed] float NULL,
	[Max_Speed] float NULL,
	[Trip_Time] nvarchar(50) NULL,
	[Idle_Time] nvarchar(50) NULL,
	[Trip_Distance] float NULL,
 CONSTRAINT [PK_TripReport] PRIMARY KEY CLUSTERED ([ID] ASC)
)
END
GO
