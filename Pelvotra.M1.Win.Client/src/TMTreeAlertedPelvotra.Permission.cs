namespace Pelvotra.M1.Win.Client
{
    public partial class TMTreeAlertedPelvotra
    {
        /// <summary>
        /// The access values this tree asks, under its own names (the same values as Roles). Kept inside the tree:
        /// elsewhere in the client "Permission" is the Pelvotra.M1.Security entity.
        /// </summary>
        public enum Permission
        {
            SendCommand = Roles.SendSMS, Find = Roles.RetrieveInformation, EditDevice = Roles.UpdateRecords,
            ControlCenter = Roles.ControlCenterView, DeviceStatistics = Roles.EditStationary,
            Quick_16Hr_Rem = Roles.QCB1, Quick_1Mon_Ign = Roles.QCB2, Quick_Disable = Roles.QCB3, Quick_Note_New = Roles.ShowDiagnostics,
            Updates = Roles.AlertView, ClearUpdates = Roles.AlertModify
        }
    }
}
