/*
 * Code-behind for a WPF tree of device groups and devices with right-click menus for finding
 * devices and sending them text commands. The Loaded handlers of the templated menu controls store
 * each control in a field and set its enabled state from role checks on StaticFields.SecToken; the
 * click, key and selection handlers later read those fields. Selecting a tree item records it,
 * updates the group device count or sets the GPRS check box from the device's communication
 * medium, and then raises SelectedDeviceAssetChanged. Check box events keep a running count of
 * checked items that feeds the multiple-target caption strings. Every send path picks a single or
 * multiple target and an SMS or GPRS event, raises it with the command text, clears the input and
 * closes the context menu.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Pelvotra.M1.Security;
using Pelvotra.M1.Core;
using Pelvotra.M1.Configuration;
using System.Reflection;
using Pelvotra.M1.Business;

namespace Pelvotra.M1.Win.Client
{
    public partial class TMTreeAlertedAsset : UserControl
    {


        #region Events

        //custom events
        public event DSelectedDeviceAssetChanged SelectedDeviceAssetChanged;

        /// <summary>
        /// Raised for device check boxes and also by the group check box handlers, always with the
        /// check box itself as sender.
        /// </summary>
        public event RoutedEventHandler ItemChecked;
        public event RoutedEventHandler ItemUnchecked;

        /// <summary>
        /// The menu forwarding events below pass on the clicked MenuItem and its original
        /// RoutedEventArgs unchanged.
        /// </summary>
        public event RoutedEventHandler ControlCenterClick;

        public event RoutedEventHandler FindClick;
        public event RoutedEventHandler MultipleFindClick;
        public event RoutedEventHandler AlertsClick;
        public event RoutedEventHandler ClearAlertsClick;
        /// <summary>
        /// Each DSendCommand event carries a SendCommandEventArgs whose Message is the command
        /// text. The single-target events always have this control as sender; the multiple-target
        /// events get whatever sender the calling handler passes on.
        /// </summary>
        public event DSendCommand SendCommandClick;
        public event DSendCommand SendGPRSClick;
        public event DSendCommand SendMultipleGPRSClick;
        public event DSendCommand SendMultipleCommandClick;

        /// <summary>
        /// Raised from GroupContextMenu; the send event's sender is the group Send button or the
        /// group text box, depending on which one triggered it.
        /// </summary>
        public event RoutedEventHandler GroupFindClick;
        public event DSendCommand GroupSendCommandClick;

        public event RoutedEventHandler VersionInfoClick;

        /// <summary>
        /// Raised with the group check box's Tag, not the check box, as sender, so subscribers
        /// receive the bound group object.
        /// </summary>
        public event RoutedEventHandler ItemGroupChecked;
        public event RoutedEventHandler ItemGroupUnchecked;
        public event RoutedEventHandler ItemEditClick;
        public event RoutedEventHandler GroupAddNewItemClick;
        public event RoutedEventHandler ItemEditStatClick;
        /// <summary>
        /// This declaration hides the LostFocus event inherited from UIElement, so code that
        /// subscribes through this type only receives what h_tvMain_LostFocus raises.
        /// </summary>
        public event RoutedEventHandler LostFocus;
        //event end

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The setter always raises PropertyChanged, even when the new value equals the old one.
        /// </summary>
        public FlowDirection CheckBoxFlowDirection
        {
            get { return checkBoxFlowDirection; }
            set { checkBoxFlowDirection = value; NotifyPropertyChanged("CheckBoxFlowDirection"); }
        }
        /// <summary>
        /// Raises PropertyChanged only when there are subscribers. The name must match a property
        /// name exactly, or bound captions such as MultipleFindString will not refresh.
        /// </summary>
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion

        #region  Public properties
        /// <summary>
        /// True after any quick-command switch has been toggled by the user, until ResetHasChanges
        /// is called.
        /// </summary>
        public bool HasChanges
        {
            get { return bHasQBChanges; }
        }

        /// <summary>
        /// Built fresh on every read from two resources and the last selected group's device count.
        /// With resource texts "Find" and "Devices" and a group of 12 devices it reads "Find 12
        /// Devices". FindResource throws if either key is missing.
        /// </summary>
        public string GroupFindString
        {
            get { return this.FindResource("Find").ToString() + " " + nGroupItemCount.ToString() + " " + this.FindResource("Devices").ToString(); }
        }
        public string GroupSendCommandString
        {
            get { return this.FindResource("SendCommand").ToString() + " " + nGroupItemCount.ToString() + " " + this.FindResource("Devices").ToString(); }
        }

        /// <summary>
        /// Same format as the group strings but uses the checked-item count. With 3 items checked
        /// it reads "Find 3 Devices" under the same resource texts.
        /// </summary>
        public string MultipleFindString
        {
            get { return this.FindResource("Find").ToString() + " " + m_nCheckedItemsCount.ToString() + " " + this.FindResource("Devices").ToString(); }
        }
        public string MultipleSendCommandString
        {
            get { return this.FindResource("SendCommand").ToString() + " " + m_nCheckedItemsCount.ToString() + " " + this.FindResource("Devices").ToString(); }
        }
        /// <summary>
        /// True only while at least one check box has been counted as checked.
        /// </summary>
        public bool HasCheckedItems
        {
            get { return (m_nCheckedItemsCount > 0) ? true : false; }
        }
        /// <summary>
        /// The setter overwrites the counter without raising any notification, so bound captions
        /// keep their old text until the next check or uncheck.
        /// </summary>
        public int CheckedItemsCount
        {
            get { return m_nCheckedItemsCount; }
            set { m_nCheckedItemsCount = value; }
        }
        /// <summary>
        /// Labels are copied into their text blocks only when those blocks raise Loaded, so a value
        /// set afterwards appears only when the block loads again.
        /// </summary>
        public string Command1Label
        {
            get { return strCmd1Label; }
            set { strCmd1Label = value; }
        }
        public string Command2Label
        {
            get { return strCmd2Label; }
            set { strCmd2Label = value; }
        }
        public string Command3Label
        {
            get { return strCmd3Label; }
            set { strCmd3Label = value; }
        }
        public string Command4Label
        {
            get { return strCmd4Label; }
            set { strCmd4Label = value; }
        }
        /// <summary>
        /// Stores the state, then updates the switch if it has loaded. The handler is detached
        /// around the IsChecked assignment so that setting state from code neither marks HasChanges
        /// nor rereads all four switches. Any value above zero means on; for example 2 turns the
        /// switch on, and 0 or -1 turns it off.
        /// </summary>
        public int Command1State
        {
            get { return nCmd1State; }
            set
            {
                nCmd1State = value;
                if (sfCmd1 != null)
                {
                    sfCmd1.Checked -= new RoutedEventHandler(h_switchCmd_Checked);
                    sfCmd1.Unchecked -= new RoutedEventHandler(h_switchCmd_Checked);
                    sfCmd1.IsChecked = (nCmd1State > 0) ? true : false;
                    sfCmd1.Checked += new RoutedEventHandler(h_switchCmd_Checked);
                    sfCmd1.Unchecked += new RoutedEventHandler(h_switchCmd_Checked);
                }
            }
        }
        /// <summary>
        /// Same pattern as Command1State, applied to the second switch.
        /// </summary>
        public int Command2State
        {
            get { return nCmd2State; }
            set
            {
                nCmd2State = value;
                if (sfCmd2 != null)
                {
                    sfCmd2.Checked -= new RoutedEventHandler(h_switchCmd_Checked);
                    sfCmd2.Unchecked -= new RoutedEventHandler(h_switchCmd_Checked);
                    sfCmd2.IsChecked = (nCmd2State > 0) ? true : false;
                    sfCmd2.Checked += new RoutedEventHandler(h_switchCmd_Checked);
                    sfCmd2.Unchecked += new RoutedEventHandler(h_switchCmd_Checked);
                }
            }
        }
        /// <summary>
        /// Same pattern as Command1State, applied to the third switch.
        /// </summary>
        public int Command3State
        {
            get { return nCmd3State; }
            set
            {
                nCmd3State = value;
                if (sfCmd3 != null)
                {
                    sfCmd3.Checked -= new RoutedEventHandler(h_switchCmd_Checked);
                    sfCmd3.Unchecked -= new RoutedEventHandler(h_switchCmd_Checked);
                    sfCmd3.IsChecked = (nCmd3State > 0) ? true : false;
                    sfCmd3.Checked += new RoutedEventHandler(h_switchCmd_Checked);
                    sfCmd3.Unchecked += new RoutedEventHandler(h_switchCmd_Checked);
                }
            }
        }
        /// <summary>
        /// Same pattern as Command1State, applied to the fourth switch.
        /// </summary>
        public int Command4State
        {
            get { return nCmd4State; }
            set
            {
                nCmd4State = value;
                if (sfCmd4 != null)
                {
                    sfCmd4.Checked -= new RoutedEventHandler(h_switchCmd_Checked);
                    sfCmd4.Unchecked -= new RoutedEventHandler(h_switchCmd_Checked);
                    sfCmd4.IsChecked = (nCmd4State > 0) ? true : false;
                    sfCmd4.Checked += new RoutedEventHandler(h_switchCmd_Checked);
                    sfCmd4.Unchecked += new RoutedEventHandler(h_switchCmd_Checked);
                }
            }
        }
        public int CommMediumType
        {
            get { return nCommMedium; }
            set { nCommMedium = value; }
        }

        #endregion

        #region  Internal fields
        /// <summary>
        /// Empty by default, so the command labels show no text until the properties are set before
        /// the menu loads.
        /// </summary>
        private string strCmd1Label = string.Empty;
        private string strCmd2Label = string.Empty;
        private string strCmd3Label = string.Empty;
        private string strCmd4Label = string.Empty;
        #endregion

        #region  Member fields

        /// <summary>
        /// Decides whether the send paths target the selected device or all checked items. When
        /// neither send menu item is highlighted, the last value is kept.
        /// </summary>
        public bool bIsMultipleSend;
        public bool bIsMultipleFind;

        /// <summary>
        /// Set to 1 or 0 by h_switchCmd_Checked. The public setters accept any integer, and only a
        /// value greater than zero counts as on.
        /// </summary>
        int nCmd1State;
        int nCmd2State;
        int nCmd3State;
        int nCmd4State;
        int nCommMedium;

        /// <summary>
        /// Set by any user toggle of a switch and cleared only by ResetHasChanges.
        /// </summary>
        private bool bHasQBChanges;
        /// <summary>
        /// Increased on each device Checked and decreased on Unchecked, but never below zero.
        /// </summary>
        private int m_nCheckedItemsCount;

        private FlowDirection checkBoxFlowDirection;
        /// <summary>
        /// Holds the DeviceCount of the most recently selected group. It keeps that value while a
        /// device is selected.
        /// </summary>
        private int nGroupItemCount;

        /// <summary>
        /// These control fields are null until their template element raises Loaded, and each new
        /// Loaded replaces the stored reference, so they point to the most recently loaded
        /// instance.
        /// </summary>
        private TextBox txtSendCmd;
        private Button btnSndCmd;
        private CheckBox chkSendGprsCmd;
        private TextBox txtGroupSendCmd;
        private Button btnGroupSndCmd;
        private TextBlock txtCmd1;
        private TextBlock txtCmd2;
        private TextBlock txtCmd3;
        private TextBlock txtCmd4;
        private SwitchOnOff sfCmd1;
        private SwitchOnOff sfCmd2;
        private SwitchOnOff sfCmd3;
        private SwitchOnOff sfCmd4;
        private MenuItem mnuFnd;
        private MenuItem mnuSnd;
        private MenuItem mnuFndMultiple;
        private MenuItem mnuSndMultiple;
        private MenuItem mnuDevSettings;
        private MenuItem mnuEditDev;
        private MenuItem mnuEditStat;
        private MenuItem mnuClearAlerts;
        private MenuItem mnuVersionInfo;
        private MenuItem mnuCtrlCenter;
        private MenuItem mnuAlerts;
        private MenuItem mnuAddNew;
        private Grid grdSndCmd;
        private MenuItem mnuSndItemTemplate;
        private MenuItem mnuSndGrpItemTemplate;

        private string sCommand = string.Empty;



        #endregion

        #region  Constructors

        public TMTreeAlertedAsset()
        {
            InitializeComponent();

        }
        #endregion

        #region  properties



        /// <summary>
        /// Both values are copied from the last SelectedItemChanged event and are null before any
        /// selection.
        /// </summary>
        public object NewSelectedObject
        {
            get { return objNewSelectedObject; }

        }

        public object OldSelectedObject
        {
            get { return objOldSelectedObject; }

        }

        /// <summary>
        /// Exposes the inner TreeView so the owner can work with its items and containers directly.
        /// </summary>
        public TreeView TVObject
        {
            get { return this.tvMain; }
        }
        

        #endregion

        #region  Internal Methods

        /// <summary>
        /// Passing true shows the tree and hides the spinner; false does the reverse. Hidden rather
        /// than Collapsed keeps both controls' layout space in the shared grid cell.
        /// </summary>
        public void ShowHideLoading(bool bHide)
        {
            if (bHide)
            {
                pbcLoading.Visibility = Visibility.Hidden;
                tvMain.Visibility = Visibility.Visible;
            }
            else
            {
               
                pbcLoading.Visibility = Visibility.Visible;
                tvMain.Visibility = Visibility.Hidden;
            }
        }
        /// <summary>
        /// Replaces the tree's items with the collection and then always shows the tree, so calling
        /// ShowHideLoading(false) before loading and BindTree afterwards swaps the spinner for the
        /// tree.
        /// </summary>
        public void BindTree(ObservableCollectionExt<BusinessDisplayObject> devgroups)
        {
            this.tvMain.ItemsSource = devgroups;
            ShowHideLoading(true);
        }
        #endregion

        #region  Events Handlers

        private void TextBlock_SourceUpdated(object sender, DataTransferEventArgs e)
        {

        }


        /// <summary>
        /// Each enable check runs on every Loaded, passing the role's integer value as a string to
        /// SecToken.HasAccess.
        /// </summary>
        private void h_mnuControlCenter_Loaded(object sender, RoutedEventArgs e)
        {
            mnuCtrlCenter = sender as MenuItem;
            mnuCtrlCenter.IsEnabled = StaticFields.SecToken.HasAccess(((int)Roles.ControlCenterView).ToString());
        }

        private void h_mnuAlerts_Loaded(object sender, RoutedEventArgs e)
        {
            mnuAlerts = sender as MenuItem;
            mnuAlerts.IsEnabled = StaticFields.SecToken.HasAccess(((int)Roles.AlertView).ToString());
        }
        private void h_mnuClearAlerts_Loaded(object sender, RoutedEventArgs e)
        {
            mnuClearAlerts = sender as MenuItem;
            mnuClearAlerts.IsEnabled = StaticFields.SecToken.HasAccess(((int)Roles.AlertModify).ToString());
        }
        /// <summary>
        /// Written only by the selection handler and read by h_chkGprs_Loaded to apply the medium
        /// rule to a check box that loads later.
        /// </summary>
        private object objNewSelectedObject;
        private object objOldSelectedObject;
        /// <summary>
        /// Uses exact type comparison, so an object that derives from DeviceGroupDisplay or
        /// DeviceDisplay matches neither branch and only the event is forwarded.
        /// </summary>
        private void h_tvMain_SelectedItemsChange(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            //check the type
            objNewSelectedObject = e.NewValue;
            objOldSelectedObject = e.OldValue;

            //set up properties group items count
            if (e.NewValue != null)
            {
                if (e.NewValue.GetType() == typeof(DeviceGroupDisplay))
                {
                    // Both group captions depend on this count, so both are notified after it
                    // changes.
                    nGroupItemCount = ((DeviceGroupDisplay)e.NewValue).DeviceCount;
                    NotifyPropertyChanged("GroupFindString");
                    NotifyPropertyChanged("GroupSendCommandString");
                }
                else if (e.NewValue.GetType() == typeof(DeviceDisplay))
                {
                    int nCommMedium = ((DeviceDisplay)e.NewValue).CommMedium;
                    // The check box is null until the device menu has been opened once. In that
                    // case h_chkGprs_Loaded applies the same rule when it loads.
                    if (chkSendGprsCmd != null)
                    {


                        // GPRS medium gives unchecked and locked; SMS gives checked and locked;
                        // Custom gives checked and editable; Both gives unchecked and editable.
                        // Any other value leaves the check box as it was. A checked box sends
                        // through the GPRS events.
                        switch (((DeviceDisplay)e.NewValue).CommMedium)
                        {
                            case (int)CommunicationMedium.GPRS:
                                chkSendGprsCmd.IsEnabled = false;
                                chkSendGprsCmd.IsChecked = false;
                                break;
                            case (int)CommunicationMedium.SMS:
                                chkSendGprsCmd.IsEnabled = false;
                                chkSendGprsCmd.IsChecked = true;
                                break;
                            case (int)CommunicationMedium.Custom:
                                chkSendGprsCmd.IsEnabled = true;
                                chkSendGprsCmd.IsChecked = true;
                                break;
                            case (int)CommunicationMedium.Both:
                                chkSendGprsCmd.IsEnabled = true;
                                chkSendGprsCmd.IsChecked = false;
                                break;
                        }
                    }
                }
            }
            // Raised after the fields and the check box have been updated, so subscribers can read
            // NewSelectedObject and get current values.
            if (SelectedDeviceAssetChanged != null)
            {
                SelectedDeviceAssetChanged(this, e);
            }
        }

        /// <summary>
        /// Increases the counter before raising ItemChecked, so subscribers already see the new
        /// CheckedItemsCount and captions.
        /// </summary>
        private void h_chkCheck_Checked(object sender, RoutedEventArgs e)
        {
            this.m_nCheckedItemsCount++;
            NotifyPropertyChanged("HasCheckedItems");
            NotifyPropertyChanged("MultipleFindString");
            NotifyPropertyChanged("MultipleSendCommandString");
            if (ItemChecked != null)
            {
                ItemChecked(sender, e);
            }
        }
        private void h_chkCheck_Unchecked(object sender, RoutedEventArgs e)
        {
            // The guard keeps the counter at zero or above. For example, an Unchecked while the
            // count is 0 leaves it at 0 and sends no notifications, but ItemUnchecked is still
            // raised.
            if (this.m_nCheckedItemsCount > 0)
            {
                this.m_nCheckedItemsCount--;
                NotifyPropertyChanged("HasCheckedItems");
                NotifyPropertyChanged("MultipleFindString");
                NotifyPropertyChanged("MultipleSendCommandString");
            }
            if (ItemUnchecked != null)
            {
                ItemUnchecked(sender, e);
            }
        }

        /// <summary>
        /// Does not touch the checked-item counter. The cast throws if the sender is not a
        /// CheckBox.
        /// </summary>
        private void h_chkCheckGroup_Checked(object sender, RoutedEventArgs e)
        {

            if (ItemGroupChecked != null)
            {
                ItemGroupChecked(((CheckBox)sender).Tag, e);
            }
            if (ItemChecked != null)
            {
                ItemChecked(sender, e);

            }
        }
        /// <summary>
        /// Mirrors the group Checked handler: ItemGroupUnchecked with the Tag first, then
        /// ItemUnchecked with the check box.
        /// </summary>
        private void h_chkCheckGroup_Unchecked(object sender, RoutedEventArgs e)
        {
            if (ItemGroupUnchecked != null)
            {
                ItemGroupUnchecked(((CheckBox)sender).Tag, e);
            }
            if (ItemUnchecked != null)
            {
                ItemUnchecked(sender, e);

            }
        }

        /// <summary>
        /// Walks up visual parents until it finds a node of exactly type T, or returns null at the
        /// root. For example, a click on the text inside a row climbs through the CheckBox to its
        /// TreeViewItem.
        /// </summary>
        private static DependencyObject SearchTreeView<T>(DependencyObject source)
        {
            while (source != null && source.GetType() != typeof(T))
                source = System.Windows.Media.VisualTreeHelper.GetParent(source);
            return source;
        }


        /// <summary>
        /// Selects the row under the pointer on right-click, so the selection handler has already
        /// set the group count and GPRS state when the menu content is used.
        /// </summary>
        private void TV1_PreviewMouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            TreeViewItem treeViewItem = (TreeViewItem)SearchTreeView<TreeViewItem>((DependencyObject)e.OriginalSource);
            if (treeViewItem != null)
            {
                // Marking the event handled stops the preview from reaching inner elements, so the
                // row's check box does not react to the right button.
                treeViewItem.IsSelected = true;
                e.Handled = true;
            }
        }


        private void h_mnuControlCenter_Click(object sender, RoutedEventArgs e)
        {
            if (ControlCenterClick != null)
            {
                ControlCenterClick(sender, e);
            }
        }
        private void h_mnuFind_Click(object sender, RoutedEventArgs e)
        {
            if (FindClick != null)
            {
                FindClick(sender, e);
            }
        }
        private void h_mnuFindMultiple_Click(object sender, RoutedEventArgs e)
        {
            if (MultipleFindClick != null)
            {
                MultipleFindClick(sender, e);
            }
        }
        /// <summary>
        /// Sends the typed text from the device menu's Send button. The decision tree is the same
        /// one GeneralSend uses, except for the message source and the sender passed to the
        /// multiple-target events.
        /// </summary>
        private void h_btnSend_Click(object sender, RoutedEventArgs e)
        {


            // While the pointer is inside a send submenu, its parent item stays highlighted, and
            // that item decides single versus multiple.
            if (mnuSnd.IsHighlighted)
            {
                bIsMultipleSend = false;
            }
            else if (mnuSndMultiple.IsHighlighted)
            {
                bIsMultipleSend = true;
            }

            if (!bIsMultipleSend)
            {
                // The check box is Hidden when StaticFields.GPRSEnabled is false, so every send
                // then goes down the SMS path.
                if (chkSendGprsCmd.IsVisible)
                {
                    if (chkSendGprsCmd.IsChecked == true)
                    {
                        // Without a GPRS subscriber nothing is sent and the text is kept, yet the
                        // menu still closes and the method returns without trying SMS.
                        if (SendGPRSClick != null)
                        {
                            SendCommandEventArgs ev = new SendCommandEventArgs();
                            ev.Message = this.txtSendCmd.Text;
                            SendGPRSClick(this, ev);
                            this.txtSendCmd.Text = string.Empty;
                        }
                        //close the context menu
                        System.Windows.FrameworkElement parent = (System.Windows.FrameworkElement)this.FindResource("DeviceContextMenu");
                        // FindResource returns the shared DeviceContextMenu itself, so this loop
                        // stops on its first pass and closes the menu for every row that uses it.
                        while (parent != null)
                        {
                            if (parent is System.Windows.Controls.ContextMenu)
                            {
                                (parent as System.Windows.Controls.ContextMenu).IsOpen = false;
                                break;
                            }
                            parent = parent.Parent as System.Windows.FrameworkElement;
                        }
                        return;

                    }
                }

                // Plain SMS path: raised only when subscribed, and the text box is cleared after
                // the event returns.
                if (SendCommandClick != null)
                {
                    SendCommandEventArgs ev = new SendCommandEventArgs();
                    ev.Message = this.txtSendCmd.Text;
                    SendCommandClick(this, ev);
                    this.txtSendCmd.Text = string.Empty;
                }
            }
            else
            {
                if (bIsMultipleSend)
                {
                    // With no checked items, nothing is raised, but the menu is still closed by
                    // the code at the end.
                    if (this.CheckedItemsCount > 0)
                    {
                        if (chkSendGprsCmd.IsVisible)
                        {
                            //sms gprs
                            if (chkSendGprsCmd.IsChecked.Value == true)
                            {
                                if (SendMultipleGPRSClick != null)
                                {
                                    SendCommandEventArgs ev = new SendCommandEventArgs();
                                    ev.Message = this.txtSendCmd.Text;
                                    // The clicked Send button, not this control, is passed as
                                    // sender here.
                                    SendMultipleGPRSClick(sender, ev);
                                    this.txtSendCmd.Text = string.Empty;
                                }
                                //close the context menu
                                System.Windows.FrameworkElement parent = (System.Windows.FrameworkElement)this.FindResource("DeviceContextMenu");
                                while (parent != null)
                                {
                                    if (parent is System.Windows.Controls.ContextMenu)
                                    {
                                        (parent as System.Windows.Controls.ContextMenu).IsOpen = false;
                                        break;
                                    }
                                    parent = parent.Parent as System.Windows.FrameworkElement;
                                }
                                return;

                            }
                        }

                        //sms
                        if (SendMultipleCommandClick != null)
                        {
                            SendCommandEventArgs ev = new SendCommandEventArgs();
                            ev.Message = this.txtSendCmd.Text;
                            SendMultipleCommandClick(sender, ev);
                            this.txtSendCmd.Text = string.Empty;
                        }
                    }
                }
            }
            // Closes the menu on every path that did not return early, including when no event was
            // raised.
            System.Windows.FrameworkElement parentsnd = (System.Windows.FrameworkElement)this.FindResource("DeviceContextMenu");
            while (parentsnd != null)
            {
                if (parentsnd is System.Windows.Controls.ContextMenu)
                {
                    (parentsnd as System.Windows.Controls.ContextMenu).IsOpen = false;
                    break;
                }
                parentsnd = parentsnd.Parent as System.Windows.FrameworkElement;
            }
        }
        /// <summary>
        /// The first assignment is overwritten at once, so the result is enabled only when the text
        /// is non-empty and the user has SendSMS. For example, typing "st" without SendSMS leaves
        /// the button disabled, even though the button's Loaded check also accepts the QCB roles.
        /// </summary>
        private void h_txtSendCommand_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtSendCmd != null && btnSndCmd != null)
            {
                if (txtSendCmd.Text.Length > 0)
                {
                    btnSndCmd.IsEnabled = true;
                    btnSndCmd.IsEnabled = StaticFields.SecToken.HasAccess(((int)Roles.SendSMS).ToString());
                }
                else
                {
                    btnSndCmd.IsEnabled = false;
                }
            }
        }
        /// <summary>
        /// Without SendSMS the text box is disabled, which also stops the Enter-key path in
        /// h_txtSendCommand_KeyDown.
        /// </summary>
        private void h_txtSendCommand_Loaded(object sender, RoutedEventArgs e)
        {
            txtSendCmd = sender as TextBox;
            txtSendCmd.IsEnabled = StaticFields.SecToken.HasAccess(((int)Roles.SendSMS).ToString());
        }
        /// <summary>
        /// The enabled state at load depends only on roles, not on the text. Any one of the five
        /// roles enables it, and the next TextChanged narrows that rule.
        /// </summary>
        private void h_btnSend_Loaded(object sender, RoutedEventArgs e)
        {
            btnSndCmd = sender as Button;
            btnSndCmd.IsEnabled = StaticFields.SecToken.HasAccess(((int)Roles.SendSMS).ToString()) ||
                StaticFields.SecToken.HasAccess(((int)Roles.QCB1).ToString()) ||
                StaticFields.SecToken.HasAccess(((int)Roles.QCB2).ToString()) ||
                StaticFields.SecToken.HasAccess(((int)Roles.QCB3).ToString()) ||
                StaticFields.SecToken.HasAccess(((int)Roles.ShowDiagnostics).ToString());
        }

        /// <summary>
        /// Calls TreeViewItem's non-public Select(bool) through reflection. ContainerFromItem finds
        /// only containers the tree's own generator has made, which means top-level items that are
        /// already generated.
        /// </summary>
        public void SetSelectedItem(object item)
        {
            try
            {
                DependencyObject container = tvMain.ItemContainerGenerator.ContainerFromItem(item);
                MethodInfo selectMethod = typeof(TreeViewItem).GetMethod("Select", BindingFlags.Instance | BindingFlags.NonPublic);
                // Any failure, such as a null container or method, throws inside the try and is
                // discarded, so the selection then stays as it was.
                selectMethod.Invoke(container, new object[] { true });
            }
            catch { }
        }
        #region nested controls events
        /// <summary>
        /// Alert menu clicks are forwarded unchanged; the Alerts and Clear Alerts items are enabled
        /// by AlertView and AlertModify in their Loaded handlers.
        /// </summary>
        private void h_mnuAlerts_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (AlertsClick != null)
            {
                AlertsClick(sender, e);
            }
        }
        private void h_mnuClearAlerts_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (ClearAlertsClick != null)
            {
                ClearAlertsClick(sender, e);
            }
        }
        #region groups
        //assign command button
        private void h_btnGroupSend_Loaded(object sender, RoutedEventArgs e)
        {
            // The group Send button and text box are stored without role checks; enabling depends
            // only on whether text is present.
            btnGroupSndCmd = (System.Windows.Controls.Button)sender;
        }
        private void h_txtGroupSendCommand_Loaded(object sender, RoutedEventArgs e)
        {
            txtGroupSendCmd = (System.Windows.Controls.TextBox)sender;
        }
        /// <summary>
        /// Enables the group Send button whenever the text is non-empty, with no permission check,
        /// unlike the device text box.
        /// </summary>
        private void h_txtGroupSendCommand_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtGroupSendCmd != null && btnGroupSndCmd != null)
            {
                if (txtGroupSendCmd.Text.Length > 0)
                {
                    btnGroupSndCmd.IsEnabled = true;
                }
                else
                {
                    btnGroupSndCmd.IsEnabled = false;
                }
            }
        }
        /// <summary>
        /// Only when there is a subscriber is the text cleared and GroupContextMenu closed.
        /// Otherwise the menu stays open with the text kept.
        /// </summary>
        private void h_btnGroupSend_Click(object sender, RoutedEventArgs e)
        {
            if (GroupSendCommandClick != null)
            {
                SendCommandEventArgs ev = new SendCommandEventArgs();
                ev.Message = this.txtGroupSendCmd.Text;
                GroupSendCommandClick(sender, ev);
                this.txtGroupSendCmd.Text = string.Empty;
                System.Windows.FrameworkElement parentsnd = (System.Windows.FrameworkElement)this.FindResource("GroupContextMenu");
                while (parentsnd != null)
                {
                    if (parentsnd is System.Windows.Controls.ContextMenu)
                    {
                        (parentsnd as System.Windows.Controls.ContextMenu).IsOpen = false;
                        break;
                    }
                    parentsnd = parentsnd.Parent as System.Windows.FrameworkElement;
                }
            }
        }
        /// <summary>
        /// Forwards group Find; the count it applies to is the selected group's DeviceCount, shown
        /// through GroupFindString.
        /// </summary>
        private void h_mnuGroupFind_Click(object sender, RoutedEventArgs e)
        {
            if (GroupFindClick != null)
            {
                GroupFindClick(sender, e);
            }
        }
        /// <summary>
        /// The Version Info, add-new and edit handlers only forward their click to the matching
        /// public event.
        /// </summary>
        private void h_mnuVersionInfo_Click(object sender, RoutedEventArgs e)
        {
            if (VersionInfoClick != null)
            {
                VersionInfoClick(sender, e);
            }
        }
        private void h_mnuGroupAddNewItem_Click(object sender, RoutedEventArgs e)
        {
            if (GroupAddNewItemClick != null)
            {
                GroupAddNewItemClick(sender, e);
            }
        }
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (ItemEditClick != null)
            {
                ItemEditClick(sender, e);
            }
        }
        #endregion
        #endregion

        #endregion

        #region  Code behind Events handler
        /// <summary>
        /// Pressing Enter sends whatever text is in the group box, including empty text, because
        /// there is no length check here as there is for the button.
        /// </summary>
        private void h_txtGroupSendCommand_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                SendCommandEventArgs ev = new SendCommandEventArgs();
                ev.Message = this.txtGroupSendCmd.Text;
                // Raised with the text box as sender, then the input is cleared and
                // GroupContextMenu is closed in the same way as the group button.
                GroupSendCommandClick(sender, ev);
                this.txtGroupSendCmd.Text = string.Empty;
                System.Windows.FrameworkElement parentsnd = (System.Windows.FrameworkElement)this.FindResource("GroupContextMenu");
                while (parentsnd != null)
                {
                    if (parentsnd is System.Windows.Controls.ContextMenu)
                    {
                        (parentsnd as System.Windows.Controls.ContextMenu).IsOpen = false;
                        break;
                    }
                    parentsnd = parentsnd.Parent as System.Windows.FrameworkElement;
                }
            }
        }

        /// <summary>
        /// Enter routes the typed text through GeneralSend, so it follows the same single/multiple
        /// and SMS/GPRS choice as the preset buttons.
        /// </summary>
        private void h_txtSendCommand_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                // GeneralSend already closes the menu; the loop that follows sets IsOpen to false
                // again, which has no further effect.
                GeneralSend(this.txtSendCmd.Text, this);
                System.Windows.FrameworkElement parentsnd = (System.Windows.FrameworkElement)this.FindResource("DeviceContextMenu");
                while (parentsnd != null)
                {
                    if (parentsnd is System.Windows.Controls.ContextMenu)
                    {
                        (parentsnd as System.Windows.Controls.ContextMenu).IsOpen = false;
                        break;
                    }
                    parentsnd = parentsnd.Parent as System.Windows.FrameworkElement;
                }
            }
        }
        /// <summary>
        /// Runs each time the check box loads. It sets visibility from StaticFields.GPRSEnabled,
        /// then reapplies the medium rule for the current selection, because the selection change
        /// may have run while this field was null or held an older instance.
        /// </summary>
        private void h_chkGprs_Loaded(object sender, RoutedEventArgs e)
        {

            chkSendGprsCmd = sender as System.Windows.Controls.CheckBox;
            if (StaticFields.GPRSEnabled)
            {
                chkSendGprsCmd.Visibility = Visibility.Visible;
            }
            else
            {
                chkSendGprsCmd.Visibility = Visibility.Hidden;
            }
            // Uses the stored selection rather than the tree, so the rule matches the last
            // SelectedItemChanged event.
            if (objNewSelectedObject != null)
            {

                if (objNewSelectedObject.GetType() == typeof(DeviceDisplay) && chkSendGprsCmd != null)
                {
                    switch (((DeviceDisplay)objNewSelectedObject).CommMedium)
                    {
                        case (int)CommunicationMedium.GPRS:
                            chkSendGprsCmd.IsEnabled = false;
                            chkSendGprsCmd.IsChecked = false;
                            break;
                        case (int)CommunicationMedium.SMS:
                            chkSendGprsCmd.IsEnabled = false;
                            chkSendGprsCmd.IsChecked = true;
                            break;
                        case (int)CommunicationMedium.Custom:
                            chkSendGprsCmd.IsEnabled = true;
                            chkSendGprsCmd.IsChecked = true;
                            break;
                        case (int)CommunicationMedium.Both:
                            chkSendGprsCmd.IsEnabled = true;
                            chkSendGprsCmd.IsChecked = false;
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Find items and Find buttons are enabled only with RetrieveInformation.
        /// </summary>
        private void h_mnuFind_Loaded(object sender, RoutedEventArgs e)
        {
            mnuFnd = sender as MenuItem;
            mnuFnd.IsEnabled = StaticFields.SecToken.HasAccess(((int)Roles.RetrieveInformation).ToString());
        }

        /// <summary>
        /// Both this handler and h_mnuSndCommandContextMenu_Loaded write mnuSnd, so whichever
        /// loaded last is the item the send paths test for highlighting.
        /// </summary>
        private void h_mnuSndCommand_Loaded(object sender, RoutedEventArgs e)
        {
            mnuSnd = sender as MenuItem;
            mnuSnd.IsEnabled = StaticFields.SecToken.HasAccess(((int)Roles.SendSMS).ToString());
        }
        /// <summary>
        /// The device context menu's Send item is enabled by any one of five roles, a wider rule
        /// than the SendSMS-only variant above.
        /// </summary>
        private void h_mnuSndCommandContextMenu_Loaded(object sender, RoutedEventArgs e)
        {
            mnuSnd = sender as MenuItem;
            mnuSnd.IsEnabled = StaticFields.SecToken.HasAccess(((int)Roles.SendSMS).ToString()) ||
                StaticFields.SecToken.HasAccess(((int)Roles.QCB1).ToString()) ||
                StaticFields.SecToken.HasAccess(((int)Roles.QCB2).ToString()) ||
                StaticFields.SecToken.HasAccess(((int)Roles.QCB3).ToString()) ||
                StaticFields.SecToken.HasAccess(((int)Roles.ShowDiagnostics).ToString());
        }
        /// <summary>
        /// Shared by all five preset buttons, so each one is enabled by RetrieveInformation alone,
        /// whatever command it sends.
        /// </summary>
        private void h_mnuFindCommandButton_Loaded(object sender, RoutedEventArgs e)
        {
            Button mnuFindButton = sender as Button;
            mnuFindButton.IsEnabled = StaticFields.SecToken.HasAccess(((int)Roles.RetrieveInformation).ToString());
        }
        /// <summary>
        /// The multiple-target menu items are stored here, and mnuSndMultiple is what the send
        /// paths test when mnuSnd is not highlighted.
        /// </summary>
        private void h_mnuFndMultiple_Loaded(object sender, RoutedEventArgs e)
        {
            mnuFndMultiple = sender as MenuItem;
            mnuFndMultiple.IsEnabled = StaticFields.SecToken.HasAccess(((int)Roles.RetrieveInformation).ToString());
        }
        private void h_mnuSndMultiple_Loaded(object sender, RoutedEventArgs e)
        {
            mnuSndMultiple = sender as MenuItem;
            mnuSndMultiple.IsEnabled = StaticFields.SecToken.HasAccess(((int)Roles.SendSMS).ToString());
        }
        /// <summary>
        /// The device settings item uses the ControlCenterView role, the same role as the Control
        /// Center item.
        /// </summary>
        private void h_mnuDevSettings_Loaded(object sender, RoutedEventArgs e)
        {
            mnuDevSettings = sender as MenuItem;
            mnuDevSettings.IsEnabled = StaticFields.SecToken.HasAccess(((int)Roles.ControlCenterView).ToString());
        }
        /// <summary>
        /// Runs on click rather than on load. It only sets the clicked item's enabled state from
        /// UpdateRecords and raises no event.
        /// </summary>
        private void h_mnuEditDevice_Click(object sender, RoutedEventArgs e)
        {
            mnuEditDev = sender as MenuItem;
            mnuEditDev.IsEnabled = StaticFields.SecToken.HasAccess(((int)Roles.UpdateRecords).ToString());

        }
        /// <summary>
        /// Forwards the stationary edit click; the matching item is enabled by EditStationary in
        /// h_mnuEditStatDevice_Loaded.
        /// </summary>
        private void MenuItemStat_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (ItemEditStatClick != null)
            {
                ItemEditStatClick(sender, e);
            }
        }
        private void h_mnuEditStatDevice_Click(object sender, RoutedEventArgs e)
        {

        }
        private void h_mnuEditStatDevice_Loaded(object sender, RoutedEventArgs e)
        {
            mnuEditStat = sender as MenuItem;
            mnuEditStat.IsEnabled = StaticFields.SecToken.HasAccess(((int)Roles.EditStationary).ToString());
        }
        private void menuItem_PreviewGotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
        }

        /// <summary>
        /// Moves keyboard focus back to the command text box when the pointer leaves the send area,
        /// so typing goes straight into it.
        /// </summary>
        private void menuSend_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            txtSendCmd.Focus();
        }

        /// <summary>
        /// The detach-then-attach pattern keeps exactly one subscription across repeated loads and
        /// stops the initial IsChecked assignment from counting as a user change. The switch is
        /// visible only when the first QuickCommandButtonsSettings entry has a non-empty
        /// AssocaiteOFFCommand.
        /// </summary>
        private void h_switchCmd1_Loaded(object sender, RoutedEventArgs e)
        {
            sfCmd1 = sender as SwitchOnOff;
            sfCmd1.Checked -= new RoutedEventHandler(h_switchCmd_Checked);
            sfCmd1.Unchecked -= new RoutedEventHandler(h_switchCmd_Checked);
            sfCmd1.IsChecked = (nCmd1State > 0) ? true : false;
            sfCmd1.Visibility = (StaticFields.QuickCommandButtonsSettings.Count > 0 && StaticFields.QuickCommandButtonsSettings[0].AssocaiteOFFCommand != null &&
                StaticFields.QuickCommandButtonsSettings[0].AssocaiteOFFCommand.Length > 0) ? Visibility.Visible : Visibility.Hidden;
            sfCmd1.IsEnabled = StaticFields.SecToken.HasAccess(((int)Roles.QCB1).ToString());
            sfCmd1.Checked += new RoutedEventHandler(h_switchCmd_Checked);
            sfCmd1.Unchecked += new RoutedEventHandler(h_switchCmd_Checked);
            // This resize relies on h_gridSendCommand_Loaded and h_mnuSendItemTemplate_Loaded
            // having already stored the grid and item. 200 gives room for the switch row, and 130
            // matches the template's own height.
            if (sfCmd1.IsVisible)
            {
                grdSndCmd.Height = 200;
                mnuSndItemTemplate.Height = 200;
            }
            else
            {
                grdSndCmd.Height = 130;
                mnuSndItemTemplate.Height = 130;
            }
        }
        /// <summary>
        /// Same setup as switch 1, using the second settings entry and the QCB2 role, without
        /// resizing the menu.
        /// </summary>
        private void h_switchCmd2_Loaded(object sender, RoutedEventArgs e)
        {
            sfCmd2 = sender as SwitchOnOff;
            sfCmd2.Checked -= new RoutedEventHandler(h_switchCmd_Checked);
            sfCmd2.Unchecked -= new RoutedEventHandler(h_switchCmd_Checked);
            sfCmd2.IsChecked = (nCmd2State > 0) ? true : false;
            sfCmd2.Visibility = (StaticFields.QuickCommandButtonsSettings.Count > 1 && StaticFields.QuickCommandButtonsSettings[1].AssocaiteOFFCommand != null &&
                StaticFields.QuickCommandButtonsSettings[1].AssocaiteOFFCommand.Length > 0) ? Visibility.Visible : Visibility.Hidden;
            sfCmd2.IsEnabled = StaticFields.SecToken.HasAccess(((int)Roles.QCB2).ToString());
            sfCmd2.Checked += new RoutedEventHandler(h_switchCmd_Checked);
            sfCmd2.Unchecked += new RoutedEventHandler(h_switchCmd_Checked);
        }

        /// <summary>
        /// Same setup as switch 1, using the third settings entry and the QCB3 role.
        /// </summary>
        private void h_switchCmd3_Loaded(object sender, RoutedEventArgs e)
        {
            sfCmd3 = sender as SwitchOnOff;
            sfCmd3.Checked -= new RoutedEventHandler(h_switchCmd_Checked);
            sfCmd3.Unchecked -= new RoutedEventHandler(h_switchCmd_Checked);
            sfCmd3.IsChecked = (nCmd3State > 0) ? true : false;
            sfCmd3.Visibility = (StaticFields.QuickCommandButtonsSettings.Count > 2 && StaticFields.QuickCommandButtonsSettings[2].AssocaiteOFFCommand != null &&
                StaticFields.QuickCommandButtonsSettings[2].AssocaiteOFFCommand.Length > 0) ? Visibility.Visible : Visibility.Hidden;
            sfCmd3.IsEnabled = StaticFields.SecToken.HasAccess(((int)Roles.QCB3).ToString());
            sfCmd3.Checked += new RoutedEventHandler(h_switchCmd_Checked);
            sfCmd3.Unchecked += new RoutedEventHandler(h_switchCmd_Checked);
        }

        /// <summary>
        /// Same detach, set and attach pattern as the other switches; this switch is enabled by
        /// ShowDiagnostics.
        /// </summary>
        private void h_switchCmd4_Loaded(object sender, RoutedEventArgs e)
        {
            sfCmd4 = sender as SwitchOnOff;
            sfCmd4.Checked -= new RoutedEventHandler(h_switchCmd_Checked);
            sfCmd4.Unchecked -= new RoutedEventHandler(h_switchCmd_Checked);
            sfCmd4.IsChecked = (nCmd4State > 0) ? true : false;
            sfCmd4.Visibility = (StaticFields.QuickCommandButtonsSettings.Count > 2 && StaticFields.QuickCommandButtonsSettings[2].AssocaiteOFFCommand != null &&
                StaticFields.QuickCommandButtonsSettings[2].AssocaiteOFFCommand.Length > 0) ? Visibility.Visible : Visibility.Hidden;
            sfCmd4.IsEnabled = StaticFields.SecToken.HasAccess(((int)Roles.ShowDiagnostics).ToString());

            sfCmd4.Checked += new RoutedEventHandler(h_switchCmd_Checked);
            sfCmd4.Unchecked += new RoutedEventHandler(h_switchCmd_Checked);

        }
        /// <summary>
        /// Each label shows the value its CommandNLabel property held when the label loaded.
        /// </summary>
        private void h_lblCmd1_Loaded(object sender, RoutedEventArgs e)
        {
            txtCmd1 = sender as TextBlock;
            txtCmd1.Text = strCmd1Label;

        }
        private void h_lblCmd2_Loaded(object sender, RoutedEventArgs e)
        {
            txtCmd2 = sender as TextBlock;
            txtCmd2.Text = strCmd2Label;

        }
        private void h_lblCmd3_Loaded(object sender, RoutedEventArgs e)
        {
            txtCmd3 = sender as TextBlock;
            txtCmd3.Text = strCmd3Label;

        }
        private void h_lblCmd4_Loaded(object sender, RoutedEventArgs e)
        {
            txtCmd4 = sender as TextBlock;
            txtCmd4.Text = strCmd4Label;

        }
        /// <summary>
        /// Handles both Checked and Unchecked for all four switches and rereads every switch, so
        /// all four must have loaded. For example, turning switch 2 on while only switch 1 is on
        /// gives states 1, 1, 0, 0.
        /// </summary>
        private void h_switchCmd_Checked(object sender, RoutedEventArgs e)
        {
            bHasQBChanges = true;
            nCmd1State = (sfCmd1.IsChecked) ? 1 : 0;
            nCmd2State = (sfCmd2.IsChecked) ? 1 : 0;
            nCmd3State = (sfCmd3.IsChecked) ? 1 : 0;
            nCmd4State = (sfCmd4.IsChecked) ? 1 : 0;
        }
        /// <summary>
        /// Clears the change flag; the next user toggle of any switch sets it again.
        /// </summary>
        public void ResetHasChanges()
        {
            bHasQBChanges = false;
        }

        /// <summary>
        /// Forwards the tree's focus loss through the LostFocus event declared by this class.
        /// </summary>
        private void h_tvMain_LostFocus(object sender, RoutedEventArgs e)
        {
            if (LostFocus != null)
            {
                LostFocus(sender, e);
            }
        }
        #endregion

        #region Command Buttons

        /// <summary>
        /// Preset buttons send a fixed command string through GeneralSend instead of the typed
        /// text.
        /// </summary>
        private void h_btnFindMenu_Click(object sender, RoutedEventArgs e)
        {
            GeneralSend("Find", this);
        }
        #endregion

        /// <summary>
        /// Same rule as h_mnuClearAlerts_Loaded, and it writes the same mnuClearAlerts field.
        /// </summary>
        private void h_mnuDevClearAlerts_Loaded(object sender, RoutedEventArgs e)
        {
            mnuClearAlerts = sender as MenuItem;
            mnuClearAlerts.IsEnabled = StaticFields.SecToken.HasAccess(((int)Roles.AlertModify).ToString());
        }

        /// <summary>
        /// Version Info is enabled by ControlCenterView, and add-new by UpdateRecords.
        /// </summary>
        private void h_mnuVersionInfo_Loaded(object sender, RoutedEventArgs e)
        {
            mnuVersionInfo = sender as MenuItem;
            mnuVersionInfo.IsEnabled = StaticFields.SecToken.HasAccess(((int)Roles.ControlCenterView).ToString());
        }

        private void h_AddNew_Loaded(object sender, RoutedEventArgs e)
        {
            mnuAddNew = sender as MenuItem;
            mnuAddNew.IsEnabled = StaticFields.SecToken.HasAccess(((int)Roles.UpdateRecords).ToString());
        }

        /// <summary>
        /// Stored so h_switchCmd1_Loaded can change its height when the first switch is shown or
        /// hidden.
        /// </summary>
        private void h_gridSendCommand_Loaded(object sender, RoutedEventArgs e)
        {
            grdSndCmd = sender as Grid;
        }

        private void h_mnuSendGroupItemTemplate_Loaded(object sender, RoutedEventArgs e)
        {
            mnuSndGrpItemTemplate = sender as MenuItem;

        }

        /// <summary>
        /// The send template item is resized together with the grid in h_switchCmd1_Loaded.
        /// </summary>
        private void h_mnuSendItemTemplate_Loaded(object sender, RoutedEventArgs e)
        {
            mnuSndItemTemplate = sender as MenuItem;

        }

        /// <summary>
        /// The remaining preset buttons send "status", "version", "lu,all" and "settings", each
        /// through the same routing as typed text.
        /// </summary>
        private void h_btnSTMenu_Click(object sender, RoutedEventArgs e)
        {
            this.GeneralSend("status", this);
        }


        private void h_btnVMenu_Click(object sender, RoutedEventArgs e)
        {
            this.GeneralSend("version", this);
        }

        private void h_btnLUMenu_Click(object sender, RoutedEventArgs e)
        {
            this.GeneralSend("lu,all", this);
        }

        private void h_btnSettings_Click(object sender, RoutedEventArgs e)
        {
            this.GeneralSend("settings", this);
        }



        /// <summary>
        /// Shared by the Enter key and the preset buttons. It uses the same target and medium
        /// choice as h_btnSend_Click, but the message comes from the parameter, and every shown
        /// caller passes this control as sender.
        /// </summary>
        private void GeneralSend(string sMessage, object sender)
        {
            // The highlighted send item decides single versus multiple, and when neither is
            // highlighted the stored flag stays as it was.
            if (mnuSnd.IsHighlighted)
            {
                bIsMultipleSend = false;
            }
            else if (mnuSndMultiple.IsHighlighted)
            {
                bIsMultipleSend = true;
            }

            if (!bIsMultipleSend)
            {
                if (chkSendGprsCmd.IsVisible)
                {
                    if (chkSendGprsCmd.IsChecked == true)
                    {
                        if (SendGPRSClick != null)
                        {
                            SendCommandEventArgs ev = new SendCommandEventArgs();
                            ev.Message = sMessage;
                            SendGPRSClick(this, ev);
                            // The text box is cleared even when the message came from a preset, so
                            // any text the user had typed is discarded.
                            this.txtSendCmd.Text = string.Empty;
                        }
                        //close the context menu
                        System.Windows.FrameworkElement parent = (System.Windows.FrameworkElement)this.FindResource("DeviceContextMenu");
                        while (parent != null)
                        {
                            if (parent is System.Windows.Controls.ContextMenu)
                            {
                                (parent as System.Windows.Controls.ContextMenu).IsOpen = false;
                                break;
                            }
                            parent = parent.Parent as System.Windows.FrameworkElement;
                        }
                        return;

                    }
                }

                if (SendCommandClick != null)
                {
                    SendCommandEventArgs ev = new SendCommandEventArgs();
                    ev.Message = sMessage;
                    SendCommandClick(this, ev);
                    this.txtSendCmd.Text = string.Empty;
                }
            }
            else
            {
                if (bIsMultipleSend)
                {
                    // Multiple sends need at least one checked item; at zero, nothing is raised
                    // and only the menu is closed.
                    if (this.CheckedItemsCount > 0)
                    {
                        if (chkSendGprsCmd.IsVisible)
                        {
                            //sms gprs
                            if (chkSendGprsCmd.IsChecked.Value == true)
                            {
                                if (SendMultipleGPRSClick != null)
                                {
                                    SendCommandEventArgs ev = new SendCommandEventArgs();
                                    ev.Message = sMessage;
                                    // Passes the sender parameter through, so the receiver gets
                                    // whatever the caller supplied.
                                    SendMultipleGPRSClick(sender, ev);
                                    this.txtSendCmd.Text = string.Empty;
                                }
                                //close the context menu
                                System.Windows.FrameworkElement parent = (System.Windows.FrameworkElement)this.FindResource("DeviceContextMenu");
                                while (parent != null)
                                {
                                    if (parent is System.Windows.Controls.ContextMenu)
                                    {
                                        (parent as System.Windows.Controls.ContextMenu).IsOpen = false;
                                        break;
                                    }
                                    parent = parent.Parent as System.Windows.FrameworkElement;
                                }
                                return;

                            }
                        }

                        //sms
                        if (SendMultipleCommandClick != null)
                        {
                            SendCommandEventArgs ev = new SendCommandEventArgs();
                            ev.Message = sMessage;
                            SendMultipleCommandClick(sender, ev);
                            this.txtSendCmd.Text = string.Empty;
                        }
                    }
                }
            }
            // Closes the device menu after every path that did not return early, including the
            // case where nothing was sent.
            System.Windows.FrameworkElement parentsnd = (System.Windows.FrameworkElement)this.FindResource("DeviceContextMenu");
            while (parentsnd != null)
            {
                if (parentsnd is System.Windows.Controls.ContextMenu)
                {
                    (parentsnd as System.Windows.Controls.ContextMenu).IsOpen = false;
                    break;
                }
                parentsnd = parentsnd.Parent as System.Windows.FrameworkElement;
            }
        }

    }

}
