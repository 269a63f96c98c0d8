namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Feature permissions are Permission rows of Access_Type 3 whose Access_Value the message server creates as
    /// 2001-2024 and 3001 (TMGateway InsertPermissions); SecurityToken.HasAccess asks the value as text.
    /// Adding devices and groups is the update-records access (the trees gate their add items with it), exporting
    /// reports the device export. Data entry is 2005, the value the fuel list asks before a fuel record is edited.
    /// The other administration features take the values no other name holds (2006, 2007 and 2010 are the ones
    /// TMSecurityService calls deprecated), in the order MainWindow asks them; their names in the user-group
    /// windows (Languages/lang.English.xaml, Perm + value) follow the same values.
    /// </summary>
    public enum AdministratorPermission
    {
        CanAddDevice = Roles.UpdateRecords, CanExportReports = Privilege.DeviceExport,
        DataEntry = 2005, CanSetModems = 2008, CanAddUser = 2009, CanImportSystem = 2011, CanImportFleet = 2012,
        CanAccessAppSettings = 2019, CanSetQuickCommands = 2023
    }
}
