USE [M1FleetV3]
GO
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[SysLogs]') AND type in (N'U'))
BEGIN
CREATE TABLE [dbo].[SysLogs](
	[ID] int IDENTITY(1,1) NOT NULL,
	[EventID] int NULL,
	[Parameters] nvarchar(1000) NULL,
	[OtherInfo] nvarchar(1000) NULL,
	[EventDateTime] datetime NULL,
 CONSTRAINT [PK_SysLogs] PRIMARY KEY CLUSTERED ([ID] ASC)
)
END
GO
