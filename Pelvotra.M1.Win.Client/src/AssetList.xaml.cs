/*
 * Loads asset records from the business asset web service, wraps each one that has at least one
 * vehicle, personnel or other-asset child in a BusinessDisplayObject, and shows them in a
 * two-column list the user can filter and pick from. The Loaded handler sets the order of work: it
 * applies language resources, builds the grid columns, fills ilUnassignedAssets from either the
 * unassigned or the all-assets service call depending on Mode, binds that list, then fills the
 * type combo. The search text and type combo each rebuild ilFilteredUnassignedAssets from the full
 * list and rebind the view. Pressing OK copies the selected asset and its first typed child into
 * fields exposed through read-only properties and closes the dialog with true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using Pelvotra.M1.Business;
using Pelvotra.M1.Win.Client.MelraVex;
using System.Collections;
using System.Windows.Data;

namespace Pelvotra.M1.Win.Client
{
    public partial class AssetList
    {
        #region Member Variables

        /// <summary>
        /// Holds every display wrapper built by the service fill in either mode; it is appended to,
        /// never cleared, and is the source that every filter reads from.
        /// </summary>
        private List<BusinessDisplayObject> ilUnassignedAssets = new List<BusinessDisplayObject>();
        /// <summary>
        /// Result of the latest text or type filter; each filter replaces it with a new list, which
        /// is then rebound to the list view.
        /// </summary>
        private List<BusinessDisplayObject> ilFilteredUnassignedAssets = new List<BusinessDisplayObject>();

        /// <summary>
        /// Set by the OK handler to the chosen asset; it stays null if the dialog is cancelled or
        /// closed without a selection.
        /// </summary>
        private Asset objSelectedAsset;
        /// <summary>
        /// Only the one of these three fields that matches the chosen asset's Type is assigned; the
        /// other two keep what they held before, which is null on a fresh dialog.
        /// </summary>
        private Vehicle objSelectedVehicle;
        private Personnel objSelectedPersonnel;
        private OtherAsset objSelectedOtherAsset;
        /// <summary>
        /// Read once in the Loaded handler: 0 loads unassigned assets, 1 loads all assets, and any
        /// other value leaves the list empty, so it must be set before the window loads.
        /// </summary>
        private int nMode;

        #endregion

        #region Properties

        /// <summary>
        /// Callers read these after ShowDialog returns true to get the picked asset and its typed
        /// child record.
        /// </summary>
        public Asset AssetRecord
        {
            get { return objSelectedAsset; }
        }

        public Vehicle VehicleRecord
        {
            get { return objSelectedVehicle; }
        }

        public Personnel PersonnelRecord
        {
            get { return objSelectedPersonnel; }
        }

        public OtherAsset OtherAssetRecord
        {
            get { return objSelectedOtherAsset; }
        }

        public int Mode
        {
            get { return nMode; }
            set { nMode = value; }
        }

        #endregion

        #region Constructors

        public AssetList()
        {
            InitializeComponent();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// GetUnassignedAssets
        /// </summary>
        private void GetUnassignedAssets()
        {
            try
            {
                EndpointAddress objCoreEndpointAddress = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                EndpointAddress epBusiness = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);
                BasicHttpBinding objAssetBinding = new BasicHttpBinding();
                objAssetBinding.MessageEncoding = WSMessageEncoding.Mtom;
                objAssetBinding.UseDefaultWebProxy = true;
                objAssetBinding.TextEncoding = System.Text.Encoding.UTF8;
                // Both size limits are 655360 bytes, so a reply larger than that makes the call
                // fail with an exception instead of returning a partial list.
                objAssetBinding.MaxBufferSize = 655360;
                objAssetBinding.MaxReceivedMessageSize = 655360;
                BasicHttpBinding objBusinessBinding = new BasicHttpBinding();
                objBusinessBinding.MessageEncoding = WSMessageEncoding.Mtom;
                objBusinessBinding.UseDefaultWebProxy = true;
                objBusinessBinding.TextEncoding = System.Text.Encoding.UTF8;
                objBusinessBinding.MaxBufferSize = 655360;
                objBusinessBinding.MaxReceivedMessageSize = 655360;
                // The client is built from the business host address and the business binding held
                // here, so the asset list comes from that service.
                AssetServiceClient objAssetPort = new AssetServiceClient(objBusinessBinding, epBusiness);
                Asset[] aAssetList;
                try
                {
                    // Asks for the assets unassigned for the current user ID and closes the
                    // channel straight away, so it is not held open while the list is built.
                    aAssetList = objAssetPort.GetUnassignedAssets(StaticFields.UserID);
                    objAssetPort.Close();
                }
                catch
                {
                    // A faulted channel cannot be closed normally, so any failure aborts it to
                    // release it and then rethrows the same exception to the caller.
                    objAssetPort.Abort();
                    throw;
                }
                BusinessDisplayObject objDisplayObject;

                                #region Fill the Lists
                // An asset is wrapped only if at least one of its child collections is non-empty;
                // the case for its Type then reads element 0 of the matching collection, so a
                // Vehicle asset is expected to have a vehicle at index 0. Assets whose Type is
                // none of the three cases add nothing.
                foreach (Asset objAsset in aAssetList)
                {
                  if (objAsset.Vehicles.Count > 0 || objAsset.Personnels.Count > 0 || objAsset.OtherAssets.Count > 0)
                  {
                    switch (objAsset.Type)
                    {
                      case (int)ObjectType.Vehicle:
                        objDisplayObject = new BusinessDisplayObject();
                        objDisplayObject.AssetCore = objAsset;
                        objDisplayObject.VehicleCore = objAsset.Vehicles[0];
                        // The type column text comes from the window's language resources, so it
                        // follows whatever SetLanguageResource loaded.
                        objDisplayObject.TypeDisplayString = this.FindResource("Vehicle").ToString();
                        ilUnassignedAssets.Add(objDisplayObject);
                        break;
                      case (int)ObjectType.Personnel:
                        objDisplayObject = new BusinessDisplayObject();
                        objDisplayObject.AssetCore = objAsset;
                        objDisplayObject.PersonnelCore = objAsset.Personnels[0];
                        objDisplayObject.TypeDisplayString = this.FindResource("Personnel").ToString();
                        ilUnassignedAssets.Add(objDisplayObject);
                        break;
                      case (int)ObjectType.Other:
                        objDisplayObject = new BusinessDisplayObject();
                        objDisplayObject.AssetCore = objAsset;
                        objDisplayObject.OtherAssetCore = objAsset.OtherAssets[0];
                        objDisplayObject.TypeDisplayString = this.FindResource("Others").ToString();
                        ilUnassignedAssets.Add(objDisplayObject);
                        break;
                    }
                  }
                }
                
                #endregion

            }
            catch (Exception err)
            {
                // Any failure, whether building the client, making the call or filling the list,
                // propagates to the Loaded handler and leaves the list holding whatever was added
                // so far.
                throw err;
            }
        }

        /// <summary>
        /// Same flow as GetUnassignedAssets, but it calls GetAllAsset with an empty first argument
        /// and the user ID, and appends to the same ilUnassignedAssets list, so the Loaded handler
        /// binds that list in both modes.
        /// </summary>
        public void GetAllAssets()
        {
            try
            {
                EndpointAddress objCoreEndpointAddress = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                EndpointAddress epBusiness = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);
                BasicHttpBinding objAsseBinding = new BasicHttpBinding();
                objAsseBinding.MessageEncoding = WSMessageEncoding.Mtom;
                objAsseBinding.UseDefaultWebProxy = true;
                objAsseBinding.TextEncoding = System.Text.Encoding.UTF8;
                objAsseBinding.MaxBufferSize = 655360;
                objAsseBinding.MaxReceivedMessageSize = 655360;
                BasicHttpBinding objBusinessBinding = new BasicHttpBinding();
                objBusinessBinding.MessageEncoding = WSMessageEncoding.Mtom;
                objBusinessBinding.UseDefaultWebProxy = true;
                objBusinessBinding.TextEncoding = System.Text.Encoding.UTF8;
                objBusinessBinding.MaxBufferSize = 655360;
                objBusinessBinding.MaxReceivedMessageSize = 655360; 
                AssetServiceClient objAssetPort = new AssetServiceClient(objBusinessBinding, epBusiness);
                Asset[] aAssetList;
                try
                {
                    aAssetList = objAssetPort.GetAllAsset(string.Empty, StaticFields.UserID);
                    objAssetPort.Close();
                }
                catch
                {
                    objAssetPort.Abort();
                    throw;
                }
                BusinessDisplayObject objDisplayObject;

                #region Fill the Lists
                foreach (Asset objAsset in aAssetList)
                {
                    if (objAsset.Vehicles.Count > 0 || objAsset.Personnels.Count > 0 || objAsset.OtherAssets.Count > 0)
                    {
                        switch (objAsset.Type)
                        {
                            case (int)ObjectType.Vehicle:
                                objDisplayObject = new BusinessDisplayObject();
                                objDisplayObject.AssetCore = objAsset;
                                objDisplayObject.VehicleCore = objAsset.Vehicles[0];
                                objDisplayObject.TypeDisplayString = this.FindResource("Vehicle").ToString();
                                ilUnassignedAssets.Add(objDisplayObject);
                                break;
                            case (int)ObjectType.Personnel:
                                objDisplayObject = new BusinessDisplayObject();
                                objDisplayObject.AssetCore = objAsset;
                                objDisplayObject.PersonnelCore = objAsset.Personnels[0];
                                objDisplayObject.TypeDisplayString = this.FindResource("Personnel").ToString();
                                ilUnassignedAssets.Add(objDisplayObject);
                                break;
                            case (int)ObjectType.Other:
                                objDisplayObject = new BusinessDisplayObject();
                                objDisplayObject.AssetCore = objAsset;
                                objDisplayObject.OtherAssetCore = objAsset.OtherAssets[0];
                                objDisplayObject.TypeDisplayString = this.FindResource("Others").ToString();
                                ilUnassignedAssets.Add(objDisplayObject);
                                break;
                        }
                    }
                }

                #endregion

            }
            catch (Exception err)
            {
                throw err;
            }
        }

        /// <summary>
        /// Builds a two-column GridView in which the type column shows TypeDisplayString and the
        /// asset column shows DisplayString of each BusinessDisplayObject.
        /// </summary>
        private void InitializeList()
        {
            GridView objGridView = new GridView();
            GridViewColumn gcIconColumn = new GridViewColumn();
            GridViewColumn gcAssetColumn = new GridViewColumn();

            gcIconColumn.Header = this.FindResource("AssetType").ToString();
            gcIconColumn.DisplayMemberBinding = new Binding("TypeDisplayString");
            objGridView.Columns.Add(gcIconColumn);

            gcAssetColumn.Header = this.FindResource("Asset").ToString();
            gcAssetColumn.DisplayMemberBinding = new Binding("DisplayString");
            // The asset column is sized once, to the list's width at load time, and does not
            // follow later resizing.
            gcAssetColumn.Width = lvAssetList.ActualWidth;
            objGridView.Columns.Add(gcAssetColumn);

            lvAssetList.View = objGridView;
        }

        /// <summary>
        /// Sets the context and binding on the user control that contains the items.
        /// </summary>
        /// <param name="binding">The binding object to set up.</param>
        private void SetBindingListView(object binding)
        {
            // A Binding with no path binds to the DataContext itself, so ItemsSource becomes
            // exactly the list passed in; handing over a new list object each time is what makes
            // the view show the new filter result.
            Binding bndList = new Binding();

            lvAssetList.DataContext = binding;

            lvAssetList.SetBinding(ListView.ItemsSourceProperty, bndList);
        }

        #endregion

        #region Event Methods

        /// <summary>
        /// h_btnCancel_Click
        /// </summary>
        private void h_btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog and makes ShowDialog
            // return false.
            DialogResult = false;
        }

        /// <summary>
        /// h_btnOk_Click
        /// </summary>
        private void h_btnOk_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected the click is ignored and the dialog stays open.
            if (lvAssetList.SelectedItem == null)
            {
                return;
            }

            objSelectedAsset = ((BusinessDisplayObject)lvAssetList.SelectedItem).AssetCore;

            // Takes element 0 of the child collection that matches the asset's Type; for a type
            // outside the three cases only AssetRecord is set.
            switch (objSelectedAsset.Type)
            {
                case (int)ObjectType.Vehicle:
                    objSelectedVehicle = ((BusinessDisplayObject)lvAssetList.SelectedItem).AssetCore.Vehicles[0];
                    break;
                case (int)ObjectType.Personnel:
                    objSelectedPersonnel = ((BusinessDisplayObject)lvAssetList.SelectedItem).AssetCore.Personnels[0];
                    break;
                case (int)ObjectType.Other:
                    objSelectedOtherAsset = ((BusinessDisplayObject)lvAssetList.SelectedItem).AssetCore.OtherAssets[0];
                    break;
            }

            // Closes the dialog so ShowDialog returns true to the caller.
            DialogResult = true;
        }

        /// <summary>
        /// The order matters: resources must be applied before InitializeList and FillSearchCombo
        /// read header and item texts with FindResource, and the list must be filled before it is
        /// bound.
        /// </summary>
        private void h_AssetList_Loaded(object sender, RoutedEventArgs e)
        {
            Utilities.SetLanguageResource(this, string.Empty);
            InitializeList();

            if (nMode == 0)//Unassigned mode
            {
                GetUnassignedAssets();
                SetBindingListView(ilUnassignedAssets);
            }
            else if (nMode == 1)//All Mode
            {
                GetAllAssets();
                SetBindingListView(ilUnassignedAssets);
            }

            // The combo is filled after the list is bound, with the all-assets entry selected.
            FillSearchCombo();
        }

        private void FillSearchCombo()
        {
            // Keys are ObjectType values as ints plus -1 for all types, and DisplayMemberPath and
            // SelectedValuePath read the Value and Key of each DictionaryEntry. Hashtable keeps no
            // insertion order, so the combo does not list the items in the order they are added
            // here.
            Hashtable AssetTypes = new Hashtable();
            AssetTypes.Add((int)ObjectType.Other, this.FindResource("Others").ToString());
            AssetTypes.Add((int)ObjectType.Personnel, this.FindResource("Personnel").ToString());
            AssetTypes.Add((int)ObjectType.Vehicle, this.FindResource("Vehicle").ToString());
            AssetTypes.Add(-1, this.FindResource("AllAssets").ToString());

            cboSearchInto.ItemsSource = AssetTypes;
            cboSearchInto.DisplayMemberPath = "Value";
            cboSearchInto.SelectedValuePath = "Key";
            // Starts with -1 selected, so the first filter matches every type.
            cboSearchInto.SelectedValue = -1;
        }

        private void h_btnSearch_Click(object sender, RoutedEventArgs e)
        {
            // SelectedValue is the boxed int key from the Hashtable, unboxed here. A key of -1
            // filters by text alone; any other key also requires the asset's Type to equal it.
            // Both sides are upper-cased, so case is ignored: the text "tr" keeps "Truck 12". An
            // empty search box keeps every item, because every string contains the empty string.
            if ((int)cboSearchInto.SelectedValue == -1)
            {
                ilFilteredUnassignedAssets =
                    (from obj in ilUnassignedAssets
                     where obj.DisplayString.ToUpper().Contains(txtSearch.Text.ToUpper())
                     select obj).ToList();
            }
            else
            {
                ilFilteredUnassignedAssets =
                    (from obj in ilUnassignedAssets
                     where obj.DisplayString.ToUpper().Contains(txtSearch.Text.ToUpper()) && obj.AssetCore.Type == (int)cboSearchInto.SelectedValue
                     select obj).ToList();
            }

            SetBindingListView(ilFilteredUnassignedAssets);
        }

        /// <summary>
        /// Runs the same filter as the search button on every keystroke, so the results update
        /// while the user types.
        /// </summary>
        private void h_txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            if ((int)cboSearchInto.SelectedValue == -1)
            {
                ilFilteredUnassignedAssets =
                    (from obj in ilUnassignedAssets
                     where obj.DisplayString.ToUpper().Contains(txtSearch.Text.ToUpper())
                     select obj).ToList();
            }
            else
            {
                ilFilteredUnassignedAssets =
                    (from obj in ilUnassignedAssets
                     where obj.DisplayString.ToUpper().Contains(txtSearch.Text.ToUpper()) && obj.AssetCore.Type == (int)cboSearchInto.SelectedValue
                     select obj).ToList();
            }

            SetBindingListView(ilFilteredUnassignedAssets);
        }

        /// <summary>
        /// Runs the same filter when the asset type changes and keeps the current search text.
        /// </summary>
        private void h_cboSearchInto_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((int)cboSearchInto.SelectedValue == -1)
            {
                ilFilteredUnassignedAssets =
                    (from obj in ilUnassignedAssets
                     where obj.DisplayString.ToUpper().Contains(txtSearch.Text.ToUpper())
                     select obj).ToList();
            }
            else
            {
                ilFilteredUnassignedAssets =
                    (from obj in ilUnassignedAssets
                     where obj.DisplayString.ToUpper().Contains(txtSearch.Text.ToUpper()) && obj.AssetCore.Type == (int)cboSearchInto.SelectedValue
                     select obj).ToList();
            }

            SetBindingListView(ilFilteredUnassignedAssets);
        }

        #endregion
    }
}
