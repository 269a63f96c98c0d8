namespace Pelvotra.M1.Gateway.Service
{
    /// <summary>Numbers of the language file entries the service builds report texts from.</summary>
    public enum ELanguageValue
    {
        /// <summary>The zone report word (the entry the report parser recognises zone reports by).</summary>
        Zone = 92,
        Type_1 = 93,
    }
}
