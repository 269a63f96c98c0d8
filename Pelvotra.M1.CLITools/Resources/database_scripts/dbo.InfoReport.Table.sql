USE [M1FleetV3]
GO
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[InfoReport]') AND type in (N'U'))
BEGIN
CREATE TABLE [dbo].[InfoReport](
	[ID] int IDENTITY(1,1) NOT NULL,
	[Report_ID] int NULL,
	[Info_Details] nvarchar(2000) NULL,
 CONSTRAINT [PK_InfoReport] PRIMARY KEY CLUSTERED ([ID] ASC)
)
END
GO
