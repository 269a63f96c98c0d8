namespace Pelvotra.M1.Win.Client
{
    /// <summary>Keys of cboViewDeviceFilter: which devices the device tree loads (nViewDevFilter, 0 at start).</summary>
    public enum EnumDeviceFilter { ALL = 0, ASSIGNED = 1, UNASSIGNED = 2 }
}
