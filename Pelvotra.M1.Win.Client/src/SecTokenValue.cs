namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Permissions of the device/asset buttons, as the trees gate the same actions: editing and deleting devices and
    /// groups is the update-records access, the control center its own access, exporting the device export.
    /// </summary>
    public enum SecTokenValue
    {
        UseEditGroup_AssetControl = Roles.UpdateRecords, UseEditDevice_AssetControl = Roles.UpdateRecords,
        ExportDeviceReports = Privilege.DeviceExport, UseControlCenter = Roles.ControlCenterView
    }
}
