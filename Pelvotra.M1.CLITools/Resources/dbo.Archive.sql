USE [M1FleetV3]
GO
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[Archive]') AND type in (N'U'))
BEGIN
CREATE TABLE [dbo].[Archive](
	[ID] int IDENTITY(1,1) NOT NULL,
	[DBName] nvarchar(200) NULL,
	[DBTable] nvarchar(200) NULL,
	[Parameters] nvarchar(1000) NULL,
	[IsCurrent] bit NULL,
	[Deleted] bit NULL,
	[OldestReportDate] datetime NULL,
	[NewestReportDate] datetime NULL,
	[DateTimeCreated] datetime NULL DEFAULT (getdate()),
 CONSTRAINT [PK_Archive] PRIMARY KEY CLUSTERED ([ID] ASC)
)
END
GO
