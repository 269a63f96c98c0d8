USE [M1FleetV3]
GO
IF NOT EXISTS (SELECT * FROM sys.columns WHERE object_id = OBJECT_ID(N'[dbo].[LocationReport]') AND name = N'Generated_Utc')
	ALTER TABLE [dbo].[LocationReport] ADD [Generated_Utc] datetime NULL
GO
