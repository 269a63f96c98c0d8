namespace Pelvotra.M1.Win.Client
{
    /// <summary>The live tracking and export permissions under the names MainWindow.TabsAndFilters.cs uses (the same buttons as Privilege).</summary>
    public enum eAccessPrivilege { StartLiveTrackingResume = Privilege.LivetrackingView, ExportData = Privilege.DeviceExport }
}
