namespace Pelvotra.M1.Win.Client
{
    /// <summary>Keys of cboLiveTrackingAutoZoomOptions (1 zooms to all markers).</summary>
    public enum JsLiveTrackingAutoZoomOptions { CenterSelectedDevice = 0, AutoZoom = 1 }
}
