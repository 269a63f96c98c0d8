/*
 * Shows device groups and devices in a checkbox tree, counts checked items, and turns context-menu
 * actions into events for the host. The host calls BindTree to fill the tree and hide the loading
 * spinner. Parts inside the menu template (send button, GPRS checkbox, command box, labels,
 * switches, menu items) are kept in fields by their Loaded handlers, and each is enabled from
 * StaticFields.SecToken permissions as it loads. A selection change sets the GPRS checkbox from
 * the selected device's CommMedium and caches its flags. Typed commands and the fixed
 * Find/Status/Version/LU/Settings buttons share one routing: bIsMultipleSend picks single or
 * checked devices, the cached GPRS flags pick the GPRS or plain event, and then the menu closes.
 * Four quick-command states are kept as ints, mirrored on SwitchOnOff controls, and flagged in
 * HasChanges when the user toggles one.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Reflection;
using System.ComponentModel;
using System.IO;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Passes the tree's own SelectedItemChanged arguments through unchanged, so subscribers get
    /// both the old and the new item.
    /// </summary>
    /// <summary>
    /// Signature of every send event; the command text travels in SendCommandEventArgs.Message.
    /// </summary>
    public delegate void DTVContextMenuAction(object sender, EventArgs e);

    public partial class TMTreeAlertedPelvotra : UserControl
    {
        /// <summary>
        /// Raised last in h_tvMain_SelectedItemsChange, after NewSelectedObject, OldSelectedObject,
        /// the group count and the GPRS flags are updated, so handlers can read them.
        /// </summary>
        public event DSelectedDeviceAssetChanged SelectedDeviceAssetChanged;
        /// <summary>
        /// Raised by both device and group checkbox handlers with the checkbox as sender; only
        /// device checkboxes change the checked count.
        /// </summary>
        public event RoutedEventHandler ItemChecked;
        public event RoutedEventHandler ItemUnchecked;
        public event RoutedEventHandler ControlCenterClick;
        public event RoutedEventHandler FindClick;
        public event RoutedEventHandler MultipleFindClick;
        public event RoutedEventHandler AlertsClick;
        public event RoutedEventHandler ClearAlertsClick;
        /// <summary>
        /// Single-device events use this control as sender; SendGPRSClick is chosen over
        /// SendCommandClick when the GPRS checkbox is visible and checked.
        /// </summary>
        public event DSendCommand SendCommandClick;
        public event DSendCommand SendGPRSClick;
        /// <summary>
        /// Multiple events are raised only when at least one item is checked, and they pass the
        /// caller's sender rather than this control.
        /// </summary>
        public event DSendCommand SendMultipleGPRSClick;
        public event DSendCommand SendMultipleCommandClick;
        public event RoutedEventHandler GroupFindClick;
        /// <summary>
        /// Carries the text of the group command box; raised by the group send button and by Return
        /// in that box.
        /// </summary>
        public event DSendCommand GroupSendCommandClick;
        public event RoutedEventHandler VersionInfoClick;
        public event RoutedEventHandler ItemGroupChecked;
        public event RoutedEventHandler ItemGroupUnchecked;
        public event RoutedEventHandler ItemEditClick;
        public event RoutedEventHandler GroupAddNewItemClick;
        public event RoutedEventHandler ItemEditStatClick;
        /// <summary>
        /// Has the same name as the inherited LostFocus routed event, so code that subscribes
        /// through this class's type gets this plain event, raised both when the tree loses focus
        /// and when the device context menu unloads.
        /// </summary>
        public event RoutedEventHandler LostFocus;

        /// <summary>
        /// Raised by NotifyPropertyChanged with the name of the property whose value changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private FlowDirection checkBoxFlowDirection;

        /// <summary>
        /// The tree's item template binds each checkbox's FlowDirection to this property by element
        /// name; the setter notifies on every assignment, even when the value is unchanged.
        /// </summary>
        public FlowDirection CheckBoxFlowDirection
        {
            get
            {
                return checkBoxFlowDirection;
            }
            set
            {
                checkBoxFlowDirection = value;
                this.NotifyPropertyChanged("CheckBoxFlowDirection");
            }
        }
        #region INotifyPropertyChanged Members
        /// <summary>
        /// The null check keeps a raise with no subscribers from throwing NullReferenceException.
        /// </summary>
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion

        /// <summary>
        /// DeviceCount of the last selected DeviceGroupDisplay; it keeps that value while devices
        /// are selected and feeds the two group strings.
        /// </summary>
        private int nGroupItemCount = 0;
        /// <summary>
        /// Set by h_switchCmd_Checked when the user toggles a quick-command switch and cleared only
        /// by ResetHasChanges; the Command*State setters detach that handler so host updates do not
        /// set it.
        /// </summary>
        bool bHasQBChanges;
        public bool HasChanges { get { return bHasQBChanges; } }

        #region Outgoing Public Properties

        /// <summary>
        /// Built from the Find and Devices resources around the group count; for a group of 12 it
        /// is the Find text, a space, 12, a space and the Devices text. FindResource throws if a
        /// key is not found.
        /// </summary>
        public string GroupFindString
        {
            get
            {
                string strCadena = this.FindResource("Find").ToString() + " " + nGroupItemCount.ToString() + " " + this.FindResource("Devices").ToString();
                return strCadena;
            }
        }
        public string GroupSendCommandString
        {
            get
            {
                string strCadena = this.FindResource("SendCommand").ToString() + " " + nGroupItemCount.ToString() + " " + this.FindResource("Devices").ToString();
                return strCadena;
            }
        }
        /// <summary>
        /// Same shape as GroupFindString but uses the checked-item count, so it changes with every
        /// counted check or uncheck.
        /// </summary>
        public string MultipleFindString
        {
            get
            {
                string strCadena = this.FindResource("Find").ToString() + " " + m_nCheckedItemsCount.ToString() + " " + this.FindResource("Devices").ToString();
                return strCadena;
            }
        }
        public string MultipleSendCommandString
        {
            get
            {
                string strCadena = this.FindResource("SendCommand").ToString() + " " + m_nCheckedItemsCount.ToString() + " " + this.FindResource("Devices").ToString();
                return strCadena;
            }
        }
        /// <summary>
        /// True once at least one device checkbox has been counted; notified together with the two
        /// Multiple strings.
        /// </summary>
        public bool HasCheckedItems
        {
            get
            {
                return m_nCheckedItemsCount > 0;
            }
        }
        /// <summary>
        /// Raised by one for each device Checked event and lowered by one for each Unchecked event,
        /// never below zero; the multiple send paths do nothing while it is zero.
        /// </summary>
        private int m_nCheckedItemsCount = 0;
        /// <summary>
        /// The setter changes the count without raising any notification, so bound strings keep
        /// their old text until the next check or uncheck.
        /// </summary>
        public int CheckedItemsCount
        {
            get
            {
                return m_nCheckedItemsCount;
            }
            set
            {
                m_nCheckedItemsCount = value;
            }
        }

        /// <summary>
        /// Command labels are copied into the template TextBlocks only when those load, so a new
        /// value shows the next time the labels load, not at once.
        /// </summary>
        string strCmd1Label = string.Empty;
        public string Command1Label
        {
            get
            {
                return strCmd1Label;
            }
            set
            {
                strCmd1Label = value;
            }
        }

        string strCmd2Label = string.Empty;
        public string Command2Label
        {
            get
            {
                return strCmd2Label;
            }
            set
            {
                strCmd2Label = value;
            }
        }

        string strCmd3Label = string.Empty;
        public string Command3Label
        {
            get
            {
                return strCmd3Label;
            }
            set
            {
                strCmd3Label = value;
            }
        }

        string strCmd4Label = string.Empty;
        public string Command4Label
        {
            get
            {
                return strCmd4Label;
            }
            set
            {
                strCmd4Label = value;
            }
        }

        /// <summary>
        /// Any positive value means on; h_switchCmd_Checked writes back only 0 or 1.
        /// </summary>
        int nCmd1State = 0;
        public int Command1State
        {
            get
            {
                return nCmd1State;
            }
            set
            {
                nCmd1State = value;

                // The switch handler is detached before IsChecked is set, so a host-driven change
                // does not count as a user toggle that would set HasChanges and re-read all four
                // states. Before the switch has loaded, only the field is stored and
                // h_switchCmd1_Loaded applies it later.
                if (sfCmd1 != null)
                {
                    sfCmd1.Checked -= this.h_switchCmd_Checked;
                    sfCmd1.Unchecked -= this.h_switchCmd_Checked;

                    sfCmd1.IsChecked = nCmd1State > 0;

                    sfCmd1.Checked += this.h_switchCmd_Checked;
                    sfCmd1.Unchecked += this.h_switchCmd_Checked;
                }
            }
        }

        int nCmd2State = 0;
        public int Command2State
        {
            get
            {
                return nCmd2State;
            }
            set
            {
                nCmd2State = value;
                // Same detach, set and reattach pattern as Command1State, for the second switch.
                if (sfCmd2 != null)
                {
                    sfCmd2.Checked -= this.h_switchCmd_Checked;
                    sfCmd2.Unchecked -= this.h_switchCmd_Checked;

                    sfCmd2.IsChecked = nCmd2State > 0;

                    sfCmd2.Checked += this.h_switchCmd_Checked;
                    sfCmd2.Unchecked += this.h_switchCmd_Checked;
                }
            }
        }

        int nCmd3State = 0;
        public int Command3State
        {
            get
            {
                return nCmd3State;
            }
            set
            {
                nCmd3State = value;
                if (sfCmd3 != null)
                {
                    sfCmd3.Checked -= this.h_switchCmd_Checked;
                    sfCmd3.Unchecked -= this.h_switchCmd_Checked;

                    sfCmd3.IsChecked = nCmd3State > 0;

                    sfCmd3.Checked += this.h_switchCmd_Checked;
                    sfCmd3.Unchecked += this.h_switchCmd_Checked;
                }
            }
        }

        int nCmd4State = 0;
        public int Command4State
        {
            get
            {
                return nCmd4State;
            }
            set
            {
                nCmd4State = value;
                if (sfCmd4 != null)
                {
                    sfCmd4.Checked -= this.h_switchCmd_Checked;
                    sfCmd4.Unchecked -= this.h_switchCmd_Checked;

                    sfCmd4.IsChecked = nCmd4State > 0;

                    sfCmd4.Checked += this.h_switchCmd_Checked;
                    sfCmd4.Unchecked += this.h_switchCmd_Checked;
                }
            }
        }

        /// <summary>
        /// Only stored here; the GPRS checkbox logic reads CommMedium from the selected
        /// DeviceDisplay, not this value.
        /// </summary>
        int nCommMedium = 0;
        public int CommMediumType
        {
            get
            {
                return nCommMedium;
            }
            set
            {
                nCommMedium = value;
            }
        }

        #endregion

        string sCommand = string.Empty;
        /// <summary>
        /// Chooses between single-device and checked-device events in h_btnSend_Click and
        /// GeneralSend; hovering the Send Command menu item sets it false and
        /// h_mnuSndMultipleContextMenu_Highlighted sets it true.
        /// </summary>
        public bool bIsMultipleSend = false;
        public bool bIsMultipleFind = false;
        /// <summary>
        /// Stays null when no command file is configured or the file is absent; it becomes the
        /// autocomplete box's ItemsSource when that box loads.
        /// </summary>
        private List<string> _autoCompleteCommands = null;

        /// <summary>
        /// The command list is read from disk during construction, before any menu part loads, so
        /// h_txtSendCommandAuto_Loaded always finds it already filled or null.
        /// </summary>
        public TMTreeAlertedPelvotra()
        {
            InitializeComponent();
            initializeAutoCompleteCommands();
        }

        /// <summary>
        /// Last selected tree item. h_chkGprs_Loaded reads it when the menu's checkbox loads after
        /// a selection, so the checkbox matches the current device.
        /// </summary>
        object objNewSelectedObject;
        public object NewSelectedObject
        {
            get
            {
                return objNewSelectedObject;
            }
        }

        object objOldSelectedObject;
        public object OldSelectedObject
        {
            get
            {
                return objOldSelectedObject;
            }
        }

        public TreeView TVObject
        {
            get
            {
                return tvMain;
            }
        }

        /// <summary>
        /// Passing true shows the tree and hides the spinner, and false does the reverse; Hidden
        /// keeps each element's layout space.
        /// </summary>
        public void ShowHideLoading(bool bHide)
        {
            if (bHide)
            {
                pbcLoading.Visibility = System.Windows.Visibility.Hidden;
                tvMain.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                pbcLoading.Visibility = System.Windows.Visibility.Visible;
                tvMain.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// Replaces the tree's items with the given collection and always hides the spinner
        /// afterwards; group and device nodes are told apart later by their runtime type.
        /// </summary>
        public void BindTree(ObservableCollectionExt<DeviceDisplay> devgroups)
        {
            //We bind tree
            tvMain.ItemsSource = devgroups;
            //And Hide Loging
            ShowHideLoading(true);
        }

        #region Event Handlers

        private void TextBlock_SourceUpdated(object sender, DataTransferEventArgs e)
        {

        }

        /// <summary>
        /// Runs each time the item loads, so the permission is read from StaticFields.SecToken at
        /// that moment; the id passed is the Permission value's integer written as a string.
        /// </summary>
        private void h_mnuControlCenter_Loaded(object sender, RoutedEventArgs e)
        {
            mnuCtrlCenter = sender as MenuItem;
            mnuCtrlCenter.IsEnabled = StaticFields.SecToken.HasAccess(((int)Permission.ControlCenter).ToString());
        }
        private void h_mnuAlerts_Loaded(object sender, RoutedEventArgs e)
        {
            mnuAlerts = sender as MenuItem;
            mnuAlerts.IsEnabled = StaticFields.SecToken.HasAccess(((int)Permission.Updates).ToString());
        }

        private void h_mnuClearAlerts_Loaded(object sender, RoutedEventArgs e)
        {
            mnuClearAlerts = sender as MenuItem;
            mnuClearAlerts.IsEnabled = StaticFields.SecToken.HasAccess(((int)Permission.ClearUpdates).ToString());
        }

        /// <summary>
        /// Type checks use exact GetType equality, so an item whose type derives from
        /// DeviceGroupDisplay or DeviceDisplay takes neither branch and only the caches and host
        /// event are updated.
        /// </summary>
        private void h_tvMain_SelectedItemsChange(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            objNewSelectedObject = e.NewValue;
            objOldSelectedObject = e.OldValue;

            if (e.NewValue != null)
            {
                if (e.NewValue.GetType() == typeof(DeviceGroupDisplay))
                {
                    nGroupItemCount = ((DeviceGroupDisplay)e.NewValue).DeviceCount;

                    NotifyPropertyChanged("GroupFindString");
                    NotifyPropertyChanged("GroupSendCommandString");
                }
                else if (e.NewValue.GetType() == typeof(DeviceDisplay))
                {
                    // The checkbox is null until the menu template has loaded once; from then on
                    // h_chkGprs_Loaded applies the same mapping. A CommMedium outside 0 to 3
                    // leaves the checkbox as it was.
                    if (chkSendGprsCmd != null)
                    {
                        switch(((DeviceDisplay)e.NewValue).CommMedium)
                        {
                            case 0: //SMS - GPRS 2-way
                                chkSendGprsCmd.IsEnabled = false;
                                chkSendGprsCmd.IsChecked = false;
                                break;
                            case 1: //None
                                chkSendGprsCmd.IsEnabled = false;
                                chkSendGprsCmd.IsChecked = true;
                                break;
                            case 2: //GPRS 1-way
                                chkSendGprsCmd.IsEnabled = true;
                                chkSendGprsCmd.IsChecked = true;
                                break;
                            case 3: //GPRS 2-way
                                chkSendGprsCmd.IsEnabled = true;
                                chkSendGprsCmd.IsChecked = false;
                                break;
                        }
                    }                    
                }
            }

            // Send routing reads these cached bools, not the control; a null IsChecked counts as
            // false. The visibility flag is not refreshed here, only in h_chkGprs_Loaded.
            if (chkSendGprsCmd != null)
            {
                chkSendGprsCmd_IsEnabled = chkSendGprsCmd.IsEnabled;
                this.chkSendGprsCmd_IsChecked = chkSendGprsCmd.IsChecked.HasValue ? chkSendGprsCmd.IsChecked.Value : false;
            }

            if (SelectedDeviceAssetChanged != null)
                SelectedDeviceAssetChanged.Invoke(this, e);
        }

        /// <summary>
        /// Each device checkbox Checked event adds one; after checking three devices the count is
        /// 3, and MultipleFindString then holds the Find text, 3 and the Devices text.
        /// </summary>
        private void h_chkCheck_Checked(object sender, RoutedEventArgs e)
        {
            m_nCheckedItemsCount++;
            NotifyPropertyChanged("HasCheckedItems");
            NotifyPropertyChanged("MultipleFindString");
            NotifyPropertyChanged("MultipleSendCommandString");
            if (ItemChecked != null)
                ItemChecked.Invoke(sender, e);
        }

        private void h_chkCheck_Unchecked(object sender, RoutedEventArgs e)
        {
            // The guard keeps the count at zero if an Unchecked arrives when it is already zero,
            // for example after the host sets CheckedItemsCount to 0; ItemUnchecked is still
            // raised in that case.
            if (m_nCheckedItemsCount != 0)
            {
                m_nCheckedItemsCount--;
                NotifyPropertyChanged("HasCheckedItems");
                NotifyPropertyChanged("MultipleFindString");
                NotifyPropertyChanged("MultipleSendCommandString");
            }
            if (ItemUnchecked != null)
                ItemUnchecked.Invoke(sender, e);
        }

        /// <summary>
        /// The group event gets the checkbox's Tag as sender, and the general ItemChecked then
        /// follows with the checkbox itself; the checked count is left unchanged.
        /// </summary>
        private void h_chkCheckGroup_Checked(object sender, RoutedEventArgs e)
        {
            if (ItemGroupChecked != null) ItemGroupChecked.Invoke(((CheckBox)sender).Tag, e);
            if (ItemChecked != null) ItemChecked.Invoke(sender, e);
        }

        private void h_chkCheckGroup_Unchecked(object sender, RoutedEventArgs e)
        {
            if (ItemGroupUnchecked != null) ItemGroupUnchecked.Invoke(((CheckBox)sender).Tag, e);
            if (ItemUnchecked != null) ItemUnchecked.Invoke(sender, e);
        }

        /// <summary>
        /// Walks visual parents up from source until it meets an element whose runtime type is
        /// exactly T, returning that element or null at the root; an element of a type derived from
        /// T is not matched.
        /// </summary>
        static DependencyObject SearchTreeView<T>(DependencyObject source)
        {
            while (source != null && source.GetType() != typeof(T))
                source = VisualTreeHelper.GetParent(source);

            return source;
        }

        /// <summary>
        /// Right-click selects the item under the pointer before the menu opens, so the selection
        /// handler updates the selected object and GPRS state that the menu actions rely on. A
        /// click on empty tree space is left alone.
        /// </summary>
        private void TV1_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            var treeViewItem =
            SearchTreeView<TreeViewItem>(e.OriginalSource as DependencyObject) as TreeViewItem;
            if (treeViewItem != null)
            {
                treeViewItem.IsSelected = true;
                // Marking the preview handled stops the matching bubbling mouse-down from being
                // handled further.
                e.Handled = true;
            }
        }

        private void h_mnuControlCenter_Click(object sender, RoutedEventArgs e)
        {
            if (ControlCenterClick != null)
                ControlCenterClick.Invoke(sender, e);
        }

        private void h_mnuFind_Click(object sender, RoutedEventArgs e)
        {
            if (FindClick != null)
                FindClick.Invoke(sender, e);
        }

        private void h_mnuFindMultiple_Click(object sender, RoutedEventArgs e)
        {
            if (MultipleFindClick != null)
                MultipleFindClick.Invoke(sender, e);
        }

        /// <summary>
        /// Public entry so the host can start the same send routing as the Send button.
        /// </summary>
        public void trigger_btnSend_Click(object sender, RoutedEventArgs e)
        {
            h_btnSend_Click(sender, e);
        }

        /// <summary>
        /// Single mode raises SendGPRSClick when the GPRS checkbox is visible and checked,
        /// otherwise SendCommandClick, each with the typed text, and then clears the box. Multiple
        /// mode does the same with the Multiple events, but only when the checked count is above
        /// zero. For example, with two devices checked and GPRS unchecked it raises
        /// SendMultipleCommandClick once with the button as sender.
        /// </summary>
        private void h_btnSend_Click(object sender, RoutedEventArgs e)
        {
            if (bIsMultipleSend == false)
            {
                if (chkSendGprsCmd_IsVisible && chkSendGprsCmd_IsChecked)
                {
                    if (SendGPRSClick != null)
                    {
                        SendCommandEventArgs args = new SendCommandEventArgs();
                        args.Message = txtSendCmd.Text;

                        this.SendGPRSClick.Invoke(this, args);
                        txtSendCmd.Text = string.Empty;
                    }

                    // The walk starts at the DeviceContextMenu resource, which is a ContextMenu,
                    // so the first pass closes it; walking up Parent only matters if that resource
                    // were some other element.
                    FrameworkElement parent = (FrameworkElement)this.FindResource("DeviceContextMenu");
                    while (parent != null)
                    {
                        if (parent is ContextMenu)
                        {
                            (parent as ContextMenu).IsOpen = false;
                            break;
                        }
                        parent = parent.Parent as FrameworkElement;
                    };
                }
                else
                {
                    if (SendCommandClick != null)
                    {
                        SendCommandEventArgs args = new SendCommandEventArgs();

                        args.Message = txtSendCmd.Text;
                        this.SendCommandClick.Invoke(this, args);
                        txtSendCmd.Text = string.Empty;
                    }
                }
            }
            else if (bIsMultipleSend == true)
            {
                if (m_nCheckedItemsCount > 0)
                {
                    if (chkSendGprsCmd_IsVisible && chkSendGprsCmd_IsChecked)
                    {
                        if (SendMultipleGPRSClick != null)
                        {
                            SendCommandEventArgs args = new SendCommandEventArgs();

                            args.Message = txtSendCmd.Text;
                            this.SendMultipleGPRSClick.Invoke(sender, args);
                            txtSendCmd.Text = string.Empty;
                        }

                        FrameworkElement parent = (FrameworkElement)this.FindResource("DeviceContextMenu");
                        while (parent != null)
                        {
                            if (parent is ContextMenu)
                            {
                                (parent as ContextMenu).IsOpen = false;
                                break;
                            }
                            parent = parent.Parent as FrameworkElement;
                        };
                    }
                    else
                    {
                        if (this.SendMultipleCommandClick != null)
                        {
                            SendCommandEventArgs args = new SendCommandEventArgs();

                            args.Message = txtSendCmd.Text;
                            this.SendMultipleCommandClick.Invoke(sender, args);
                            txtSendCmd.Text = string.Empty;
                        }
                    }
                }
            }

            // This close runs whichever branch was taken, so the menu also closes when no
            // subscriber exists or no device is checked.
            FrameworkElement parent2 = (FrameworkElement)this.FindResource("DeviceContextMenu");
            while (parent2 != null)
            {
                if (parent2 is ContextMenu)
                {
                    (parent2 as ContextMenu).IsOpen = false;
                    break;
                }
                parent2 = parent2.Parent as FrameworkElement;
            };
        }

        private void h_txtSendCommand_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Both parts come from template Loaded handlers, so the check does nothing until both
            // have loaded.
            if (txtSendCmd != null && btnSndCmd != null)
            {
                if (txtSendCmd.Text.Length > 0)
                {
                    btnSndCmd.IsEnabled = true;
                    // Non-empty text enables the button only if the token grants access "2001";
                    // empty text always disables it.
                    btnSndCmd.IsEnabled = StaticFields.SecToken.HasAccess("2001");
                }
                else
                {
                    btnSndCmd.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Gives the box the command list read at construction, or null when there was none, and
        /// enables it only with the SendCommand permission.
        /// </summary>
        private void h_txtSendCommandAuto_Loaded(object sender, RoutedEventArgs e)
        {
            txtSendCmd = sender as AutoCompleteBox;

            txtSendCmd = (AutoCompleteBox)sender;
            txtSendCmd.ItemsSource = _autoCompleteCommands;
            txtSendCmd.IsEnabled = StaticFields.SecToken.HasAccess(((int)Permission.SendCommand).ToString());
        }

        private void h_txtSendCommand_Loaded(object sender, RoutedEventArgs e)
        {
            txtSendCmd = sender as AutoCompleteBox;
            txtSendCmd.IsEnabled = StaticFields.SecToken.HasAccess(((int)Permission.SendCommand).ToString());
        }

        AutoCompleteBox txtSendCmd;
        Button btnSndCmd;
        /// <summary>
        /// Enabled with SendCommand or with any of the four quick-command permissions, the same
        /// rule as the Send Command menu item.
        /// </summary>
        private void h_btnSend_Loaded(object sender, RoutedEventArgs e)
        {

            btnSndCmd = sender as Button;
            this.btnSndCmd.IsEnabled = ((StaticFields.SecToken.HasAccess(((int)Permission.SendCommand).ToString()))
                || (StaticFields.SecToken.HasAccess(((int)Permission.Quick_16Hr_Rem).ToString()))
                || (StaticFields.SecToken.HasAccess(((int)Permission.Quick_1Mon_Ign).ToString()))
                || (StaticFields.SecToken.HasAccess(((int)Permission.Quick_Disable).ToString()))
                || (StaticFields.SecToken.HasAccess(((int)Permission.Quick_Note_New).ToString())));
        }

        /// <summary>
        /// ContainerFromItem returns only generated containers of the tree's own top-level items,
        /// and the non-public TreeViewItem.Select(bool) is called through reflection to select it.
        /// Any exception, such as a null container making Invoke throw, is swallowed, so the call
        /// then does nothing.
        /// </summary>
        public void SetSelectedItem(object item)
        {
            try
            {
                DependencyObject itemUIElement = tvMain.ItemContainerGenerator.ContainerFromItem(item);

                MethodInfo mi = typeof(TreeViewItem).GetMethod("Select", BindingFlags.NonPublic | BindingFlags.Instance);
                mi.Invoke(itemUIElement, new object[] { true });
            }
            catch
            {
            }
        }

        private void h_mnuAlerts_Click(object sender, RoutedEventArgs e)
        {
            if (AlertsClick != null)
                AlertsClick.Invoke(sender, e);
        }

        private void h_mnuClearAlerts_Click(object sender, RoutedEventArgs e)
        {
            if (ClearAlertsClick != null)
                ClearAlertsClick.Invoke(sender, e);
        }

        #region Groups
        /// <summary>
        /// Keeps the group send button so the group text-change handler can enable it.
        /// </summary>
        private void h_btnGroupSend_Loaded(object sender, RoutedEventArgs e)
        {
            btnGroupSndCmd = sender as Button;
        }
        private void h_txtGroupSendCommand_Loaded(object sender, RoutedEventArgs e)
        {
            txtGroupSendCmd = sender as TextBox;
        }

        /// <summary>
        /// The group button is enabled only while the group box has text; unlike the device box, no
        /// permission is checked here.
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
        TextBox txtGroupSendCmd;
        Button btnGroupSndCmd;

        /// <summary>
        /// Runs only when a subscriber exists; it sends the group box text, clears the box, and
        /// closes the GroupContextMenu resource with the same walk used for the device menu.
        /// </summary>
        private void h_btnGroupSend_Click(object sender, RoutedEventArgs e)
        {
            if (GroupSendCommandClick != null)
            {
                SendCommandEventArgs args = new SendCommandEventArgs();
                args.Message = txtGroupSendCmd.Text;
                this.GroupSendCommandClick.Invoke(sender, args);
                txtGroupSendCmd.Text = string.Empty;

                FrameworkElement parent = (FrameworkElement)this.FindResource("GroupContextMenu");
                while (parent != null)
                {
                    if (parent is ContextMenu)
                    {
                        (parent as ContextMenu).IsOpen = false;
                        break;
                    }
                    parent = parent.Parent as FrameworkElement;
                };
            }
        }

        private void h_mnuGroupFind_Click(object sender, RoutedEventArgs e)
        {
            if (GroupFindClick != null)
                GroupFindClick.Invoke(sender, e);
        }

        private void h_mnuVersionInfo_Click(object sender, RoutedEventArgs e)
        {
            if (VersionInfoClick != null)
                VersionInfoClick.Invoke(sender, e);
        }

        private void h_mnuGroupAddNewItem_Click(object sender, RoutedEventArgs e)
        {
            if (GroupAddNewItemClick != null)
                GroupAddNewItemClick.Invoke(sender, e);
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (ItemEditClick != null)
                ItemEditClick.Invoke(sender, e);
        }

        

        /// <summary>
        /// Return sends the group box text the same way as the group send button and closes the
        /// group menu.
        /// </summary>
        private void h_txtGroupSendCommand_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                SendCommandEventArgs args = new SendCommandEventArgs();
                args.Message = txtGroupSendCmd.Text;
                this.GroupSendCommandClick.Invoke(sender, args);
                txtGroupSendCmd.Text = string.Empty;

                FrameworkElement parent = (FrameworkElement)this.FindResource("GroupContextMenu");
                while (parent != null)
                {
                    if (parent is ContextMenu)
                    {
                        (parent as ContextMenu).IsOpen = false;
                        break;
                    }
                    parent = parent.Parent as FrameworkElement;
                };
            }
        }
        #endregion

        /// <summary>
        /// Return sends the typed text through GeneralSend, so it follows the single or multiple
        /// and GPRS routing; the menu is closed here and again inside GeneralSend.
        /// </summary>
        private void h_txtSendCommand_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                GeneralSend(txtSendCmd.Text, this);

                FrameworkElement parent = (FrameworkElement)this.FindResource("DeviceContextMenu");
                while (parent != null)
                {
                    if (parent is ContextMenu)
                    {
                        (parent as ContextMenu).IsOpen = false;
                        break;
                    }
                    parent = parent.Parent as FrameworkElement;
                };
            }
        }

        //Gprs
        bool chkSendGprsCmd_IsVisible;
        /// <summary>
        /// Cached with the two flags beside it on each selection and each load of the GPRS
        /// checkbox; routing reads only the visible and checked flags.
        /// </summary>
        bool chkSendGprsCmd_IsEnabled;
        bool chkSendGprsCmd_IsChecked;

        /// <summary>
        /// Visibility follows StaticFields.GPRSEnabled, and Hidden keeps the box's space. For the
        /// selected device, CommMedium 0 gives disabled and unchecked, 1 disabled and checked, 2
        /// enabled and checked, and 3 enabled and unchecked. For example, CommMedium 2 with GPRS
        /// enabled caches visible and checked, so the next send raises a GPRS event.
        /// </summary>
        private void h_chkGprs_Loaded(object sender, RoutedEventArgs e)
        {
            chkSendGprsCmd = sender as CheckBox;

            if (StaticFields.GPRSEnabled)
            {
                chkSendGprsCmd.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                chkSendGprsCmd.Visibility = System.Windows.Visibility.Hidden;
            }

            if (objNewSelectedObject != null && objNewSelectedObject.GetType() == typeof(DeviceDisplay) && chkSendGprsCmd != null)
            {
                switch(((DeviceDisplay)objNewSelectedObject).CommMedium)
                {
                    case 0: //SMS 2-way
                        chkSendGprsCmd.IsEnabled = false;
                        chkSendGprsCmd.IsChecked = false;                        
                        break;
                    case 1: //None
                        chkSendGprsCmd.IsEnabled = false;
                        chkSendGprsCmd.IsChecked = true;
                        break;
                    case 2: //GPRS 1-way
                        chkSendGprsCmd.IsEnabled = true;
                        chkSendGprsCmd.IsChecked = true;
                        break;
                    case 3: //GPRS 2-way
                            chkSendGprsCmd.IsEnabled = true;
                            chkSendGprsCmd.IsChecked = false;
                        break;
                }                
            }
            // Refreshes all three cached flags from the control as it now stands, so routing
            // matches what the user sees when the menu opens.
            this.chkSendGprsCmd_IsVisible = chkSendGprsCmd.Visibility == System.Windows.Visibility.Visible ? true : false;
            this.chkSendGprsCmd_IsEnabled = chkSendGprsCmd.IsEnabled;
            this.chkSendGprsCmd_IsChecked = chkSendGprsCmd.IsChecked.HasValue ? chkSendGprsCmd.IsChecked.Value : false;    
        }

        CheckBox chkSendGprsCmd;

        private void h_mnuFind_Loaded(object sender, RoutedEventArgs e)
        {
            mnuFnd = sender as MenuItem;
            mnuFnd.IsEnabled = StaticFields.SecToken.HasAccess(((int)Permission.Find).ToString());
        }

        private void h_mnuSndCommand_Loaded(object sender, RoutedEventArgs e)
        {
            mnuSnd = sender as MenuItem;
            mnuSnd.IsEnabled = StaticFields.SecToken.HasAccess(((int)Permission.SendCommand).ToString());
        }

        /// <summary>
        /// The menu item is enabled if any one of five permissions is granted, so a user who holds
        /// only a quick-command permission can still open the send panel.
        /// </summary>
        private void h_mnuSndCommandContextMenu_Loaded(object sender, RoutedEventArgs e)
        {
            mnuSnd = sender as MenuItem;
            this.mnuSnd.IsEnabled = ((StaticFields.SecToken.HasAccess(((int)Permission.SendCommand).ToString()))
                || (StaticFields.SecToken.HasAccess(((int)Permission.Quick_16Hr_Rem).ToString()))
                || (StaticFields.SecToken.HasAccess(((int)Permission.Quick_1Mon_Ign).ToString()))
                || (StaticFields.SecToken.HasAccess(((int)Permission.Quick_Disable).ToString()))
                || (StaticFields.SecToken.HasAccess(((int)Permission.Quick_Note_New).ToString())));            
        }

        /// <summary>
        /// Entering the Send Command item switches to single mode; the mode then stays until the
        /// other highlight handler runs, so the last hovered item decides for Return and the fixed
        /// buttons too.
        /// </summary>
        private void h_mnuSndCommandContextMenu_Highlighted(object sender, MouseEventArgs e)
        {
            this.bIsMultipleSend = false;
        }

        private void h_mnuSndMultipleContextMenu_Highlighted(object sender, MouseEventArgs e)
        {
            this.bIsMultipleSend = true;
        }

        /// <summary>
        /// Shared by all five fixed-command buttons, so Status, Version, LU and Settings are also
        /// gated by the Find permission.
        /// </summary>
        private void h_mnuFindCommandButton_Loaded(object sender, RoutedEventArgs e)
        {
            Button b = sender as Button;
            b.IsEnabled = StaticFields.SecToken.HasAccess(((int)Permission.Find).ToString());
        }

        private void h_mnuFndMultiple_Loaded(object sender, RoutedEventArgs e)
        {
            mnuFndMultiple = sender as MenuItem;
            mnuFndMultiple.IsEnabled = StaticFields.SecToken.HasAccess(((int)Permission.Find).ToString());
        }

        private void h_mnuSndMultiple_Loaded(object sender, RoutedEventArgs e)
        {
            mnuSndMultiple = sender as MenuItem;
            mnuSndMultiple.IsEnabled = StaticFields.SecToken.HasAccess(((int)Permission.SendCommand).ToString());
        }

        private void h_mnuDevSettings_Loaded(object sender, RoutedEventArgs e)
        {
            mnuDevSettings = sender as MenuItem;
            mnuDevSettings.IsEnabled = StaticFields.SecToken.HasAccess(((int)Permission.ControlCenter).ToString());
        }

        /// <summary>
        /// On click this keeps the item and sets its enabled state from the EditDevice permission;
        /// it raises no event.
        /// </summary>
        private void h_mnuEditDevice_Click(object sender, RoutedEventArgs e)
        {
            mnuEditDev = sender as MenuItem;
            mnuEditDev.IsEnabled = StaticFields.SecToken.HasAccess(((int)Permission.EditDevice).ToString());
        }

        private void MenuItemStat_Click(object sender, RoutedEventArgs e)
        {
            if (ItemEditStatClick != null)
                ItemEditStatClick.Invoke(sender, e);
        }

        private void h_mnuEditStatDevice_Click(object sender, RoutedEventArgs e)
        {

        }
        private void h_mnuEditStatDevice_Loaded(object sender, RoutedEventArgs e)
        {
            mnuEditStat = sender as MenuItem;
            mnuEditStat.IsEnabled = StaticFields.SecToken.HasAccess(((int)Permission.DeviceStatistics).ToString());
        }
        private void menuItem_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {

        }

        /// <summary>
        /// Moves keyboard focus back to the command box; the box must have loaded already.
        /// </summary>
        private void menuSend_MouseLeave(object sender, MouseEventArgs e)
        {
            txtSendCmd.Focus();
        }

        //Sending buttons
        SwitchOnOff sfCmd1;
        SwitchOnOff sfCmd2;
        SwitchOnOff sfCmd3;
        SwitchOnOff sfCmd4;

        /// <summary>
        /// Uses the same detach, set and reattach pattern as the state setters. The switch is shown
        /// only when the first QuickCommandButtonsSettings entry has a non-empty
        /// AssocaiteOFFCommand and is enabled by Quick_16Hr_Rem.
        /// </summary>
        private void h_switchCmd1_Loaded(object sender, RoutedEventArgs e)
        {
            sfCmd1 = sender as SwitchOnOff;

            sfCmd1.Checked -= this.h_switchCmd_Checked;
            sfCmd1.Unchecked -= this.h_switchCmd_Checked;

            sfCmd1.IsChecked = nCmd1State > 0;
            this.sfCmd1.Visibility = (((StaticFields.QuickCommandButtonsSettings.Count > 0)
                                        && (StaticFields.QuickCommandButtonsSettings[0].AssocaiteOFFCommand != null)
                                        && (StaticFields.QuickCommandButtonsSettings[0].AssocaiteOFFCommand.Length > 0))
                                        ? Visibility.Visible : Visibility.Hidden);
            this.sfCmd1.IsEnabled = StaticFields.SecToken.HasAccess(((int)Permission.Quick_16Hr_Rem).ToString());
            sfCmd1.Checked += this.h_switchCmd_Checked;
            sfCmd1.Unchecked += this.h_switchCmd_Checked;

            // IsVisible, unlike Visibility, also needs every ancestor to be shown. A visible first
            // switch makes the panel and its menu item 200 high; otherwise they get the template's
            // 130. Only the first switch changes the height.
            if (this.sfCmd1.IsVisible == true)
            {
                this.grdSndCmd.Height = 200;
                this.mnuSndItemTemplate.Height = 200;
            }
            else
            {
                this.grdSndCmd.Height = 130;
                this.mnuSndItemTemplate.Height = 130;
            }
        }

        /// <summary>
        /// Same as the first switch, but reads the second settings entry and uses the
        /// Quick_1Mon_Ign permission.
        /// </summary>
        private void h_switchCmd2_Loaded(object sender, RoutedEventArgs e)
        {
            sfCmd2 = sender as SwitchOnOff;

            sfCmd2.Checked -= this.h_switchCmd_Checked;
            sfCmd2.Unchecked -= this.h_switchCmd_Checked;

            sfCmd2.IsChecked = nCmd2State > 0;
            this.sfCmd2.Visibility = (((StaticFields.QuickCommandButtonsSettings.Count > 1) 
                                        && (StaticFields.QuickCommandButtonsSettings[1].AssocaiteOFFCommand != null)
                                        && (StaticFields.QuickCommandButtonsSettings[1].AssocaiteOFFCommand.Length > 0))
                                        ? Visibility.Visible : Visibility.Hidden);

            this.sfCmd2.IsEnabled = StaticFields.SecToken.HasAccess(((int)Permission.Quick_1Mon_Ign).ToString());
            sfCmd2.Checked += this.h_switchCmd_Checked;
            sfCmd2.Unchecked += this.h_switchCmd_Checked;
        }

        /// <summary>
        /// Reads the third settings entry and uses the Quick_Disable permission.
        /// </summary>
        private void h_switchCmd3_Loaded(object sender, RoutedEventArgs e)
        {
            sfCmd3 = sender as SwitchOnOff;

            sfCmd3.Checked -= this.h_switchCmd_Checked;
            sfCmd3.Unchecked -= this.h_switchCmd_Checked;

            sfCmd3.IsChecked = nCmd3State > 0;
            this.sfCmd3.Visibility = (((StaticFields.QuickCommandButtonsSettings.Count > 2)
                                        && (StaticFields.QuickCommandButtonsSettings[2].AssocaiteOFFCommand != null)
                                        && (StaticFields.QuickCommandButtonsSettings[2].AssocaiteOFFCommand.Length > 0))
                                        ? Visibility.Visible : Visibility.Hidden);

            this.sfCmd3.IsEnabled = StaticFields.SecToken.HasAccess(((int)Permission.Quick_Disable).ToString());
            sfCmd3.Checked += this.h_switchCmd_Checked;
            sfCmd3.Unchecked += this.h_switchCmd_Checked;
        }

        /// <summary>
        /// Reads the fourth settings entry and uses the Quick_Note_New permission.
        /// </summary>
        private void h_switchCmd4_Loaded(object sender, RoutedEventArgs e)
        {
            sfCmd4 = sender as SwitchOnOff;

            sfCmd4.Checked -= this.h_switchCmd_Checked;
            sfCmd4.Unchecked -= this.h_switchCmd_Checked;

            sfCmd4.IsChecked = nCmd4State > 0;
            this.sfCmd4.Visibility = (((StaticFields.QuickCommandButtonsSettings.Count > 3)
                                        && (StaticFields.QuickCommandButtonsSettings[3].AssocaiteOFFCommand != null)
                                        && (StaticFields.QuickCommandButtonsSettings[3].AssocaiteOFFCommand.Length > 0))
                                        ? Visibility.Visible : Visibility.Hidden);

            this.sfCmd4.IsEnabled = StaticFields.SecToken.HasAccess(((int)Permission.Quick_Note_New).ToString());
            sfCmd4.Checked += this.h_switchCmd_Checked;
            sfCmd4.Unchecked += this.h_switchCmd_Checked;
        }

        /// <summary>
        /// Copies the stored label when the TextBlock loads; later changes to Command1Label appear
        /// on the next load.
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

        TextBlock txtCmd1;
        TextBlock txtCmd2;
        TextBlock txtCmd3;
        TextBlock txtCmd4;

        /// <summary>
        /// Any toggle marks changes and re-reads all four switches into 0 or 1; for example,
        /// turning the third switch on with the others off gives states 0, 0, 1, 0.
        /// </summary>
        private void h_switchCmd_Checked(object sender, RoutedEventArgs e)
        {
            bHasQBChanges = true;
            nCmd1State = sfCmd1.IsChecked == true ? 1 : 0;
            nCmd2State = sfCmd2.IsChecked == true ? 1 : 0;
            nCmd3State = sfCmd3.IsChecked == true ? 1 : 0;
            nCmd4State = sfCmd4.IsChecked == true ? 1 : 0;
        }

        MenuItem mnuFnd;
        MenuItem mnuSnd;
        MenuItem mnuFndMultiple;
        MenuItem mnuSndMultiple;
        MenuItem mnuDevSettings;
        MenuItem mnuEditDev;
        MenuItem mnuEditStat;
        MenuItem mnuClearAlerts;
        MenuItem mnuVersionInfo;
        MenuItem mnuCtrlCenter;
        MenuItem mnuAlerts;
        MenuItem mnuAddNew;

        /// <summary>
        /// Clears the flag that h_switchCmd_Checked sets; the quick-command states themselves are
        /// left unchanged.
        /// </summary>
        public void ResetHasChanges()
        {
            bHasQBChanges = false;
        }

        /// <summary>
        /// Forwards both the tree's LostFocus and the device context menu's Unloaded to the host.
        /// </summary>
        private void h_tvMain_LostFocus(object sender, RoutedEventArgs e)
        {
            if (LostFocus != null) LostFocus.Invoke(sender, e);
        }

        /// <summary>
        /// The fixed buttons send fixed strings through GeneralSend, here "Find", so they follow
        /// the same routing as typed commands.
        /// </summary>
        private void h_btnFindMenu_Click(object sender, RoutedEventArgs e)
        {
            GeneralSend("Find", this);
        }

        /// <summary>
        /// Writes to the same field as h_mnuClearAlerts_Loaded, gated by the ClearUpdates
        /// permission.
        /// </summary>
        private void h_mnuDevClearAlerts_Loaded(object sender, RoutedEventArgs e)
        {
            mnuClearAlerts = sender as MenuItem;
            mnuClearAlerts.IsEnabled = StaticFields.SecToken.HasAccess(((int)Permission.ClearUpdates).ToString());
        }

        /// <summary>
        /// Version info is gated by the ControlCenter permission.
        /// </summary>
        private void h_mnuVersionInfo_Loaded(object sender, RoutedEventArgs e)
        {
            mnuVersionInfo = sender as MenuItem;
            mnuVersionInfo.IsEnabled = StaticFields.SecToken.HasAccess(((int)Permission.ControlCenter).ToString());
        }

        private void h_AddNew_Loaded(object sender, RoutedEventArgs e)
        {
            mnuAddNew = sender as MenuItem;
            mnuAddNew.IsEnabled = StaticFields.SecToken.HasAccess(((int)Permission.EditDevice).ToString());
        }

        Grid grdSndCmd;
        MenuItem mnuSndItemTemplate;
        MenuItem mnuSndGrpItemTemplate;

        /// <summary>
        /// Kept so the first switch's Loaded handler can change the panel height.
        /// </summary>
        private void h_gridSendCommand_Loaded(object sender, RoutedEventArgs e)
        {
            this.grdSndCmd = sender as Grid;            
        }

        private void h_mnuSendGroupItemTemplate_Loaded(object sender, RoutedEventArgs e)
        {
            this.mnuSndGrpItemTemplate = sender as MenuItem;
        }

        private void h_mnuSendItemTemplate_Loaded(object sender, RoutedEventArgs e)
        {
            this.mnuSndItemTemplate = sender as MenuItem;
        }

        private void h_btnSTMenu_Click(object sender, RoutedEventArgs e)
        {
            GeneralSend("status", this);
        }

        private void h_btnVMenu_Click(object sender, RoutedEventArgs e)
        {
            GeneralSend("version", this);
        }

        private void h_btnLUMenu_Click(object sender, RoutedEventArgs e)
        {
            GeneralSend("lu,all", this);
        }

        private void h_btnSettings_Click(object sender, RoutedEventArgs e)
        {
            GeneralSend("settings", this);
        }

        /// <summary>
        /// Same routing as h_btnSend_Click, but the message comes from the argument; the typed box
        /// is still cleared after a send event is raised. Single events pass this control and
        /// multiple events pass the given sender. For example, Status in single mode with GPRS
        /// visible and checked raises SendGPRSClick with "status".
        /// </summary>
        private void GeneralSend(string sMessage, object sender)
        {
            if (bIsMultipleSend == false)
            {
                if (chkSendGprsCmd_IsVisible && chkSendGprsCmd_IsChecked)
                {
                    if (SendGPRSClick != null)
                    {
                        SendCommandEventArgs args = new SendCommandEventArgs();
                        args.Message = sMessage;

                        this.SendGPRSClick.Invoke(this, args);
                        txtSendCmd.Text = string.Empty;
                    }

                    FrameworkElement parent = (FrameworkElement)this.FindResource("DeviceContextMenu");
                    while (parent != null)
                    {
                        if (parent is ContextMenu)
                        {
                            (parent as ContextMenu).IsOpen = false;
                            break;
                        }
                        parent = parent.Parent as FrameworkElement;
                    };
                }
                else
                {
                    if (SendCommandClick != null)
                    {
                        SendCommandEventArgs args = new SendCommandEventArgs();
                        args.Message = sMessage;
                        this.SendCommandClick.Invoke(this, args);
                        txtSendCmd.Text = string.Empty;
                    }
                }
            }
            else if (bIsMultipleSend == true)
            {
                if (m_nCheckedItemsCount > 0)
                {
                    if (chkSendGprsCmd_IsVisible && chkSendGprsCmd_IsChecked)
                    {
                        if (SendMultipleGPRSClick != null)
                        {
                            SendCommandEventArgs args = new SendCommandEventArgs();
                            args.Message = sMessage;
                            this.SendMultipleGPRSClick.Invoke(sender, args);
                            txtSendCmd.Text = string.Empty;
                        }

                        FrameworkElement parent = (FrameworkElement)this.FindResource("DeviceContextMenu");
                        while (parent != null)
                        {
                            if (parent is ContextMenu)
                            {
                                (parent as ContextMenu).IsOpen = false;
                                break;
                            }
                            parent = parent.Parent as FrameworkElement;
                        };
                    }
                    else
                    {
                        if (this.SendMultipleCommandClick != null)
                        {
                            SendCommandEventArgs args = new SendCommandEventArgs();
                            args.Message = sMessage;
                            this.SendMultipleCommandClick.Invoke(sender, args);
                            txtSendCmd.Text = string.Empty;
                        }
                    }
                }
            }

            // Always closes the device menu, even when nothing was sent.
            FrameworkElement parent2 = (FrameworkElement)this.FindResource("DeviceContextMenu");
            while (parent2 != null)
            {
                if (parent2 is ContextMenu)
                {
                    (parent2 as ContextMenu).IsOpen = false;
                    break;
                }
                parent2 = parent2.Parent as FrameworkElement;
            };
        }

        /// <summary>
        /// A relative path is resolved against the folder of the executing assembly, not the
        /// working directory. Each line of the file, blank lines included, becomes one entry. A
        /// missing file leaves the list null, and a read error from File.ReadAllLines makes the
        /// constructor throw.
        /// </summary>
        private void initializeAutoCompleteCommands()
        {
            if (!String.IsNullOrEmpty(StaticFields.AutoCompleteCommandsFile))
            {
                string filePathName = StaticFields.AutoCompleteCommandsFile;

                string executingAssemblyFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                if (!Path.IsPathRooted(filePathName))
                {
                    filePathName = Path.Combine(executingAssemblyFolder, filePathName);
                }

                if (File.Exists(filePathName))
                {
                    string[] commands = File.ReadAllLines(filePathName);
                    _autoCompleteCommands = new List<string>(commands);
                }
            }
        }
        #endregion
    }
}
