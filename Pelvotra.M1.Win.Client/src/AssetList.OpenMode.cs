namespace Pelvotra.M1.Win.Client
{
    public partial class AssetList
    {
        /// <summary>
        /// The lists AssetList.Mode opens with (h_AssetList_Loaded): 0 the unassigned assets, 1 all assets, from
        /// which a report is moved to another asset.
        /// </summary>
        public enum OpenMode { Unassigned = 0, Select = 1 }
    }
}
