USE [M1FleetV3]
GO
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[RL_Modem_Device]') AND type in (N'U'))
BEGIN
CREATE TABLE [dbo].[RL_Modem_Device](
	[ID] int IDENTITY(1,1) NOT NULL,
	[Device_ID] int NULL,
	[IMEI] nvarchar(50) NULL,
	[IsCurrent] bit NULL,
 CONSTRAINT [PK_RL_Modem_Device] PRIMARY KEY CLUSTERED ([ID] ASC)
)
END
GO
