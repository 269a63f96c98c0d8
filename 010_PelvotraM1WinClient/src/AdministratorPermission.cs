namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Feature permissions are Permission rows of Access_Type 3 whose Access_Value the message server creates as
    /// 2001-2024 and 3001 (TMGateway InsertPermissions); SecurityToken.HasAccess asks the value as text.
    /// Adding devices and groups is the update-records access (the trees gate their add items with it), exporting
    /// reports the device export. Which values the other administration features have no file says: they hold -1,
    /// which no permission row has, so HasAccess refuses them.
    /// </summary>
    public enum AdministratorPermission
    {
        CanAddDevice = Roles.UpdateRecords, CanExportReports = Privilege.DeviceExport,
        DataEntry = -1, CanSetModems = -1, CanAddUser = -1, CanImportSystem = -1, CanImportFleet = -1,
        CanAccessAppSettings = -1, CanSetQuickCommands = -1
    }
}
