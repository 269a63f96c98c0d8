USE [M1FleetV3]
GO
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[Device_Group]') AND type in (N'U'))
BEGIN
CREATE TABLE [dbo].[Device_Group](
	[ID] int IDENTITY(1,1) NOT NULL,
	[Name] nvarchar(100) NULL,
	[Description] nvarchar(500) NULL,
	[IconFile] nvarchar(50) NULL,
	[Account_ID] int NULL,
	[DateTimeCreated] datetime NULL,
	[DateTimeLastModified] datetime NULL,
 CONSTRAINT [PK_Device_Group] PRIMARY KEY CLUSTERED ([ID] ASC)
)
END
GO
