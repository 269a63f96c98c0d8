namespace Pelvotra.M1.Win.Client
{
    /// <summary>AddAsset.InitialSelectedAssetType: the asset kind the window opens on (AssetTypes).</summary>
    public enum EAssetType { Vehicle = AssetTypes.Vehicle, Person = AssetTypes.Personnel, Other = AssetTypes.Other }
}
