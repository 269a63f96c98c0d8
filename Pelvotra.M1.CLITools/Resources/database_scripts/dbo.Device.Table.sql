USE [M1FleetV3]
GO
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[Device]') AND type in (N'U'))
BEGIN
CREATE TABLE [dbo].[Device](
	[ID] int IDENTITY(1,1) NOT NULL,
	[IMEI] nvarchar(50) NULL,
	[Group_ID] int NULL,
	[Name] nvarchar(100) NULL,
	[Password] nvarchar(50) NULL,
	[Mobile_No] nvarchar(50) NULL,
	[Firmware] nvarchar(100) NULL,
	[LD_Name] nvarchar(100) NULL,
	[LD_Version] nvarchar(50) NULL,
	[LF_Name] nvarchar(100) NULL,
	[LF_Version] nvarchar(50) NULL,
	[IsTripReport] bit NULL,
	[IsTripStart] bit NULL,
	[IsPeriodicFind] bit NULL,
	[PF_Distance] float NULL,
	[PF_TimeValue] int NULL,
	[IsZone] bit NULL,
	[Zone_DistanceValue] int NULL,
	[Zone_Name] nvarchar(100) NULL,
	[IsIgnition] bit NULL,
	[IsSpeed] bit NULL,
	[IsPower] bit NULL,
	[Speed_MaxValue] int NULL,
	[IsMotionAlarm] bit NULL,
	[IsSensorOn] bit NULL,
	[IsSensorOff] bit NULL,
	[IsAcceleration] bit NULL,
	[IsDeceleration] bit NULL,
	[Accel_Force] int NULL,
	[Decel_Force] int NULL,
	[DateTimeCreated] datetime NOT NULL,
	[DateTimeLastModified] datetime NOT NULL,
	[Enabled] bit NULL,
	[Flag] bit NULL,
	[Alerts] nvarchar(1000) NULL,
	[CustomInfo] nvarchar(1000) NULL,
	[DeviceType] int NULL,
	[APN] int NULL,
	[CommMedium] int NULL,
	[Account_ID] int NULL,
	[IsIdleStart] bit NULL,
	[IsIdleEnd] bit NULL,
	[Idle_TimeValue] int NULL,
	[IsSpeedEnd] bit NULL,
	[Speed_TimeValue] int NULL,
	[IsPeriodicM2M] bit NULL,
	[M2M_Distance] float NULL,
	[M2M_TimeValue] int NULL,
	[OtherSettings] nvarchar(max) NULL,
	[Language] nvarchar(100) NULL,
	[TimeZone] nvarchar(100) NULL,
	[LTFRB_ID] nvarchar(100) NULL,
 CONSTRAINT [PK_Device] PRIMARY KEY CLUSTERED ([ID] ASC)
)
END
GO
