namespace Pelvotra.M1.Win.Client
{
    /// <summary>GlobalSettings.AppSettingsValue of the four quick command buttons (AppSettingsType 3).</summary>
    public enum QuickCommandSettingIndex { OFF1 = 1, OFF2 = 2, OFF3 = 3, OFF4 = 4 }
}
