namespace Pelvotra.M1.Win.Client
{
    /// <summary>Asset.Type values (Pelvotra.M1.Business.AssetType VEHICLE/PERSONNEL/OTHER).</summary>
    public enum AssetType { Vehicle = 0, Personnel = 1, Equipment = 2 }
}
