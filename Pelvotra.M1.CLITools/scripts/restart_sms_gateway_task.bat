@echo off
rem Restarts the Message Server (SMS gateway) service.
net stop TMGateway
net start TMGateway
