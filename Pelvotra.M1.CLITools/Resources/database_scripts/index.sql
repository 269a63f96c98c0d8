USE [M1FleetV3]
GO
IF NOT EXISTS (SELECT * FROM sys.indexes WHERE object_id = OBJECT_ID(N'[dbo].[Device]') AND name = N'IX_Device_IMEI')
	CREATE NONCLUSTERED INDEX [IX_Device_IMEI] ON [dbo].[Device] ([IMEI] ASC)
GO
IF NOT EXISTS (SELECT * FROM sys.indexes WHERE object_id = OBJECT_ID(N'[dbo].[RL_Modem_Device]') AND name = N'IX_RL_Modem_Device_IMEI')
	CREATE NONCLUSTERED INDEX [IX_RL_Modem_Device_IMEI] ON [dbo].[RL_Modem_Device] ([IMEI] ASC)
GO
IF NOT EXISTS (SELECT * FROM sys.indexes WHERE object_id = OBJECT_ID(N'[dbo].[RL_Asset_Device]') AND name = N'IX_RL_Asset_Device_Device_ID')
	CREATE NONCLUSTERED INDEX [IX_RL_Asset_Device_Device_ID] ON [dbo].[RL_Asset_Device] ([Device_ID] ASC)
GO
IF NOT EXISTS (SELECT * FROM sys.indexes WHERE object_id = OBJECT_ID(N'[dbo].[InboundSMS]') AND name = N'IX_InboundSMS_Receipient_DateTimeReceived')
	CREATE NONCLUSTERED INDEX [IX_InboundSMS_Receipient_DateTimeReceived] ON [dbo].[InboundSMS] ([Receipient] ASC, [DateTimeReceived] ASC)
GO
IF NOT EXISTS (SELECT * FROM sys.indexes WHERE object_id = OBJECT_ID(N'[dbo].[OutboundSMS]') AND name = N'IX_OutboundSMS_Sender_Status')
	CREATE NONCLUSTERED INDEX [IX_OutboundSMS_Sender_Status] ON [dbo].[OutboundSMS] ([Sender] ASC, [Status] ASC)
GO
