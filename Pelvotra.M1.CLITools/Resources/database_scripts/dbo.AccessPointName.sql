USE [M1FleetV3]
GO
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[AccessPointName]') AND type in (N'U'))
BEGIN
CREATE TABLE [dbo].[AccessPointName](
	[ID] int IDENTITY(1,1) NOT NULL,
	[APNValue] nvarchar(100) NULL,
	[Username] nvarchar(100) NULL,
	[Password] nvarchar(100) NULL,
	[IMSI] nvarchar(100) NULL,
	[ProfileName] nvarchar(100) NULL,
 CONSTRAINT [PK_AccessPointName] PRIMARY KEY CLUSTERED ([ID] ASC)
)
END
GO
