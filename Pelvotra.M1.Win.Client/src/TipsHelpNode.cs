namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Tip for making Help
    /// </summary>
    public class TipsHelpNode : BaseHelpTips
    {
        /// <summary>
        /// Get or Set Physical Path
        /// </summary>
        public string PhysicalPath { get; set; }
    }
}
