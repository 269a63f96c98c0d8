namespace Pelvotra.M1.Win.Client
{
    /// <summary>The tree a new group is for: AddGroup.TypeMode (EAdvancedItemTypeMode).</summary>
    public enum ETreeTypeMode
    {
        Pelvotra = EAdvancedItemTypeMode.Device, Vehicle = EAdvancedItemTypeMode.Vehicle,
        Personnel = EAdvancedItemTypeMode.Personell, Other = EAdvancedItemTypeMode.Other
    }
}
