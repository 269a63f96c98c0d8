USE [M1FleetV3]
GO
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[RL_Vehicle_Personnel]') AND type in (N'U'))
BEGIN
CREATE TABLE [dbo].[RL_Vehicle_Personnel](
	[ID] int IDENTITY(1,1) NOT NULL,
	[Vehicle_ID] int NULL,
	[Personnel_ID] int NULL,
	[AssignedDateTime] datetime NULL,
	[IsCurrent] bit NULL,
	[IsDriver] bit NULL,
 CONSTRAINT [PK_RL_Vehicle_Personnel] PRIMARY KEY CLUSTERED ([ID] ASC)
)
END
GO
