USE [M1FleetV3]
GO
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[Session]') AND type in (N'U'))
BEGIN
CREATE TABLE [dbo].[Session](
	[ID] int IDENTITY(1,1) NOT NULL,
	[User_ID] int NOT NULL,
	[Session_ID] nvarchar(100) NULL,
	[DateTimeCreated] datetime NOT NULL,
 CONSTRAINT [PK_Session] PRIMARY KEY CLUSTERED ([ID] ASC)
)
END
GO
