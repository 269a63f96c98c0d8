USE [M1FleetV3]
GO
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[LocationReport]') AND type in (N'U'))
BEGIN
CREATE TABLE [dbo].[LocationReport](
	[ID] int IDENTITY(1,1) NOT NULL,
	[Device_ID] int NOT NULL,
	[Type] int NOT NULL,
	[HeaderString] nvarchar(1000) NULL,
	[DateTime_Received] datetime NULL,
	[DateTime_Actual] datetime NULL,
	[IsOldPositionFlag] bit NOT NULL,
	[NearestLocationStrings] nvarchar(2000) NULL,
	[SMSId] int NULL,
	[AssetId] int NULL,
	[DeleteFlag] bit NULL,
	[AlertFlag] bit NULL,
	[OtherInfo] nvarchar(2000) NULL,
	[SequenceNumber] int NULL,
	[Sequence] int NULL,
	[DriverID] int NULL,
	[Generated_Utc] datetime NULL,
 CONSTRAINT [PK_LocationReport] PRIMARY KEY CLUSTERED ([ID] ASC)
)
END
GO
