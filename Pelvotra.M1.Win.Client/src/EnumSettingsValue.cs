namespace Pelvotra.M1.Win.Client
{
    /// <summary>GlobalSettings.AppSettingsType of the quick command buttons.</summary>
    public enum EnumSettingsValue { COMMAND = 3 }
}
