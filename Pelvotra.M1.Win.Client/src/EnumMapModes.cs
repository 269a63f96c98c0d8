namespace Pelvotra.M1.Win.Client
{
    /// <summary>Keys of cboMapModeType_Copy, as h_cboMapMode_SelectionChanged reads them.</summary>
    public enum EnumMapModes { SERVER_ONLY = 0, SERVER_AND_CACHE = 1, CACHE_ONLY = 2 }
}
