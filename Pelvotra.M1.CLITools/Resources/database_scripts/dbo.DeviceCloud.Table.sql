USE [M1FleetV3]
GO
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[DeviceCloud]') AND type in (N'U'))
BEGIN
CREATE TABLE [dbo].[DeviceCloud](
	[ID] int IDENTITY(1,1) NOT NULL,
	[Device_Id] int NULL,
	[Cloud_Id] nvarchar(200) NULL,
	[DateCreated] datetime NULL,
	[Flag] int NULL,
 CONSTRAINT [PK_DeviceCloud] PRIMARY KEY CLUSTERED ([ID] ASC)
)
END
GO
