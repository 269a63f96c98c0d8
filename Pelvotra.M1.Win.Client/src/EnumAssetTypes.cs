namespace Pelvotra.M1.Win.Client
{
    /// <summary>AssetGroup.Type values (AddGroup stores TypeMode - 1).</summary>
    public enum EnumAssetTypes { VEHICLES = 0, PERSONNEL = 1, OTHERS = 2 }
}
