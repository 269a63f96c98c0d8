@echo off
rem Restarts the GPRS Server service.
net stop TMGprs
net start TMGprs
