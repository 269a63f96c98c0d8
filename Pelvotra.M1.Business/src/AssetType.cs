namespace Pelvotra.M1.Business
{
    /// <summary>
    /// The values stored in Asset.Type: which of Vehicle, Personnel or OtherAsset holds the asset's details.
    /// </summary>
    public enum AssetType
    {
        VEHICLE = 0,
        PERSONNEL = 1,
        OTHER = 2,
    }
}
