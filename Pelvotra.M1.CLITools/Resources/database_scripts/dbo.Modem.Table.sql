USE [M1FleetV3]
GO
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[Modem]') AND type in (N'U'))
BEGIN
CREATE TABLE [dbo].[Modem](
	[IMEI] nvarchar(50) NOT NULL,
	[Port] nvarchar(50) NULL,
	[BaudRate] int NULL,
	[Databits] int NULL,
	[StopBits] int NULL,
	[Parity] int NULL,
	[FlowControl] int NULL,
	[MessageMemory] int NULL,
	[Manufacturer] nvarchar(100) NULL,
	[Model] nvarchar(100) NULL,
	[IMSI] nvarchar(50) NULL,
	[CurrentMobileNo] nvarchar(50) NULL,
	[CurrentNetwork] nvarchar(100) NULL,
	[Active] bit NULL,
 CONSTRAINT [PK_Modem] PRIMARY KEY CLUSTERED ([IMEI] ASC)
)
END
GO
