namespace Pelvotra.M1.Win.Client
{
    /// <summary>Feature names asked by name (HasAccess gets the name's text, which no numeric access value equals).</summary>
    public enum ETransactions { LockedDevices }
}
