USE [M1FleetV3]
GO
IF NOT EXISTS (SELECT * FROM sys.database_principals WHERE name = N'fleet_gateway')
	CREATE USER [fleet_gateway] FOR LOGIN [fleet_gateway] WITH DEFAULT_SCHEMA=[dbo]
GO
EXEC sp_addrolemember N'db_owner', N'fleet_gateway'
GO
