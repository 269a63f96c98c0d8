USE [M1FleetV3]
GO
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[CustomLandmark]') AND type in (N'U'))
BEGIN
CREATE TABLE [dbo].[CustomLandmark](
	[ID] int IDENTITY(1,1) NOT NULL,
	[PlaceName] nvarchar(200) NULL,
	[Latitude] float NULL,
	[Longitude] float NULL,
	[OtherInfo] nvarchar(1000) NULL,
	[DeviceID] int NULL,
	[IsEnabled] bit NULL,
	[Radius] float NULL,
	[DateTimeCreated] datetime NULL,
	[DateTimeLastModified] datetime NULL,
 CONSTRAINT [PK_CustomLandmark] PRIMARY KEY CLUSTERED ([ID] ASC)
)
END
GO
