namespace Pelvotra.M1.Win.Client
{
    /// <summary>Map zoom levels: the overview zoom the trip and speeding maps open at.</summary>
    public enum LocationZoom { CityDetailLow = 13 }
}
