USE [M1FleetV3]
GO
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[DeviceDriver]') AND type in (N'U'))
BEGIN
CREATE TABLE [dbo].[DeviceDriver](
	[ID] int IDENTITY(1,1) NOT NULL,
	[DriverID] nvarchar(100) NULL,
	[DriverName] nvarchar(200) NULL,
 CONSTRAINT [PK_DeviceDriver] PRIMARY KEY CLUSTERED ([ID] ASC)
)
END
GO
