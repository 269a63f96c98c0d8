USE [master]
GO
IF NOT EXISTS (SELECT name FROM sys.databases WHERE name = N'M1FleetV3')
	CREATE DATABASE [M1FleetV3]
GO
