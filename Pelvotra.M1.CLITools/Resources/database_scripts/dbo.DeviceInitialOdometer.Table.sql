USE [M1FleetV3]
GO
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[DeviceInitialOdometer]') AND type in (N'U'))
BEGIN
CREATE TABLE [dbo].[DeviceInitialOdometer](
	[InitialOdoID] int IDENTITY(1,1) NOT NULL,
	[Device_ID] int NOT NULL,
	[OdoValue] float NULL,
	[DateTime_Effective] datetime NULL,
 CONSTRAINT [PK_DeviceInitialOdometer] PRIMARY KEY CLUSTERED ([InitialOdoID] ASC)
)
END
GO
