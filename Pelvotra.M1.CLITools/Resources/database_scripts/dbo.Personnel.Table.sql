USE [M1FleetV3]
GO
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[Personnel]') AND type in (N'U'))
BEGIN
CREATE TABLE [dbo].[Personnel](
	[ID] int IDENTITY(1,1) NOT NULL,
	[Asset_ID] int NULL,
	[FirstName] nvarchar(50) NULL,
	[MiddleName] nvarchar(50) NULL,
	[LastName] nvarchar(50) NULL,
	[Alias] nvarchar(50) NULL,
	[Birthdate] datetime NULL,
	[IsDriver] bit NULL,
	[LicenseNo] nvarchar(50) NULL,
	[LicenseExpiration] datetime NULL,
	[OtherInfo] nvarchar(500) NULL,
	[Flag] bit NULL,
 CONSTRAINT [PK_Personnel] PRIMARY KEY CLUSTERED ([ID] ASC)
)
END
GO
