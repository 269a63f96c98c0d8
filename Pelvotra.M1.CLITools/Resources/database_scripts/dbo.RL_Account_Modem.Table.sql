USE [M1FleetV3]
GO
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[RL_Account_Modem]') AND type in (N'U'))
BEGIN
CREATE TABLE [dbo].[RL_Account_Modem](
	[ID] int IDENTITY(1,1) NOT NULL,
	[Account_ID] int NULL,
	[IMEI] nvarchar(50) NULL,
 CONSTRAINT [PK_RL_Account_Modem] PRIMARY KEY CLUSTERED ([ID] ASC)
)
END
GO
