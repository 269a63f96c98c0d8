USE [M1FleetV3]
GO
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[OutboundSMS]') AND type in (N'U'))
BEGIN
CREATE TABLE [dbo].[OutboundSMS](
	[Msg_ID] int IDENTITY(1,1) NOT NULL,
	[DateCreated] datetime NULL,
	[DateSent] datetime NULL,
	[Destination] nvarchar(50) NULL,
	[MessageText] nvarchar(1000) NULL,
	[QueueRef] nvarchar(100) NULL,
	[RetryNo] int NULL,
	[Sender] nvarchar(50) NULL,
	[Status] int NULL,
	[User_ID] int NULL,
 CONSTRAINT [PK_OutboundSMS] PRIMARY KEY CLUSTERED ([Msg_ID] ASC)
)
END
GO
