USE [M1FleetV3]
GO
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[ServerComponent]') AND type in (N'U'))
BEGIN
CREATE TABLE [dbo].[ServerComponent](
	[SystemServerID] int NOT NULL,
	[CurrentStatus] int NULL,
	[CurrentVersion] varchar(4000) NULL,
 CONSTRAINT [PK_ServerComponent] PRIMARY KEY CLUSTERED ([SystemServerID] ASC)
)
END
GO
