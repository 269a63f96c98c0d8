USE [M1FleetV3]
GO
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[GlobalSettings]') AND type in (N'U'))
BEGIN
CREATE TABLE [dbo].[GlobalSettings](
	[ID] int IDENTITY(1,1) NOT NULL,
	[AppSettingsType] int NOT NULL,
	[AppSettingsValue] int NOT NULL,
	[AssociateONCommand] varchar(100) NULL,
	[AssocaiteOFFCommand] varchar(100) NULL,
	[CurrentValue] varchar(100) NULL,
	[CurrentDescription] varchar(100) NULL,
 CONSTRAINT [PK_GlobalSettings] PRIMARY KEY CLUSTERED ([ID] ASC)
)
END
GO
