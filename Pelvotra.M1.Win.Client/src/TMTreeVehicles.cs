using System.Linq;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// The asset trees of the main window (vehicles, personnel, other assets): the asset tree with its events, quick
    /// command states and send routing (TMTreeAlertedAsset), bound to the assets of the given asset groups.
    /// </summary>
    public class TMTreeVehicles : TMTreeAlertedAsset
    {
        public void BindTree(AssetGroupDisplay[] assetGroups)
        {
            ObservableCollectionExt<BusinessDisplayObject> objAssets = new ObservableCollectionExt<BusinessDisplayObject>();
            foreach (AssetGroupDisplay objGroup in assetGroups)
            {
                if (objGroup.BusinessObjectsDisplays == null)
                {
                    continue;
                }
                foreach (BusinessDisplayObject objAsset in objGroup.BusinessObjectsDisplays.Where(a => !objAssets.Contains(a)))
                {
                    objAssets.Add(objAsset);
                }
            }
            BindTree(objAssets);
        }
    }
}
