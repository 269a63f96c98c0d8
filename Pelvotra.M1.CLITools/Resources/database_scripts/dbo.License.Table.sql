USE [M1FleetV3]
GO
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[License]') AND type in (N'U'))
BEGIN
CREATE TABLE [dbo].[License](
	[ID] int IDENTITY(1,1) NOT NULL,
	[LicenseCode] nvarchar(200) NULL,
	[RegistrationKey] nvarchar(max) NULL,
	[OSName] nvarchar(200) NULL,
	[OSCaption] nvarchar(200) NULL,
	[OSArchitecture] nvarchar(50) NULL,
	[CompanyName] nvarchar(200) NULL,
	[Name] nvarchar(200) NULL,
	[Email] nvarchar(200) NULL,
 CONSTRAINT [PK_License] PRIMARY KEY CLUSTERED ([ID] ASC)
)
END
GO
