namespace Pelvotra.M1.Win.Client
{
    /// <summary>Keys of cboClearMarkerType (FillClearMarkerType): all, active (selected) and inactive markers.</summary>
    public enum EMarkersClearMode { ClearAllMarkers = 0, ClearSelectedMarkers = 1, ClearNonSelectedMarkers = 2 }
}
