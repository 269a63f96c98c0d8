USE [M1FleetV3]
GO
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[InboundSMS]') AND type in (N'U'))
BEGIN
CREATE TABLE [dbo].[InboundSMS](
	[Msg_ID] int IDENTITY(1,1) NOT NULL,
	[TimeStamp] datetime NULL,
	[DateTimeReceived] datetime NULL,
	[Sender] nvarchar(50) NULL,
	[ReferenceNumber] int NULL,
	[TimeStampRFC] nvarchar(50) NULL,
	[MessageNumber] int NULL,
	[SequenceNumber] int NULL,
	[TimeZone] int NULL,
	[TotalParts] int NULL,
	[MessageText] nvarchar(1000) NULL,
	[Receipient] nvarchar(50) NULL,
 CONSTRAINT [PK_InboundSMS] PRIMARY KEY CLUSTERED ([Msg_ID] ASC)
)
END
GO
