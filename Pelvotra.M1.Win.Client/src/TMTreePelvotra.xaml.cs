/*
 * Shows device groups and their devices in a tree, tracks which devices are ticked, and turns menu
 * and keyboard actions into events for the host window to handle. Context menu controls are built
 * from templates, so each Loaded handler stores a reference to the new control and sets its
 * enabled state from the user's permission codes. The selection handler and the GPRS checkbox
 * handlers keep copies of the checkbox state in mirror fields, and the send paths read those
 * copies. Whichever send item was last entered or opened decides whether a command goes to the
 * selected device or to all ticked devices. Nothing is sent from here: sends are raised as events
 * carrying the message text.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Reflection;

using NLog;
using Pelvotra.M1.Core;
using Pelvotra.M1.Business;
using System.Collections.ObjectModel;
using System.IO;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Interaction logic for TMTreePelvotra.xaml
    /// </summary>
    public partial class TMTreePelvotra : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        #region "Private Fields"
        /// <summary>
        /// Logger taken from the client settings in the constructor; BindTree errors and the first
        /// switch's load path write to it.
        /// </summary>
        private Logger objMainLogging;
        /// <summary>
        /// Device count of the group selected last; GroupFindString and GroupSendCommandString read
        /// it, and it changes only when a group becomes selected.
        /// </summary>
        private int nGroupItemCount;
        /// <summary>
        /// Set by any user toggle of a quick command switch and cleared only by ResetHasChanges;
        /// HasChanges exposes it.
        /// </summary>
        private bool bHasQBChanges;

        /// <summary>
        /// Set to false or true when the mouse enters, or the submenu opens on, the single or the
        /// multiple send item.
        /// h_btnSend_Click and GeneralSend read it to pick single or multiple routing. It is
        /// public, so the host can also set it.
        /// </summary>
        public bool bIsMultipleSend;
        public bool bIsMultipleFind;

        /// <summary>
        /// Backing field for CheckBoxFlowDirection, which every tree checkbox binds to by element
        /// name.
        /// </summary>
        private System.Windows.FlowDirection checkBoxFlowDirection;
        /// <summary>
        /// Holds the command box from the send template that loaded last; the template is rebuilt
        /// when the menu opens again, so each Loaded handler replaces this reference.
        /// </summary>
        private AutoCompleteBox txtSendCmd;
        private Button btnSndCmd;
        /// <summary>
        /// GPRS checkbox from the send template that loaded last; the selection handler sets it
        /// from the device's comm medium.
        /// </summary>
        private CheckBox chkSendGprsCmd;

        //this variables are for maintaining the grid state in case it is destroyed 
        private bool chkSendGprsCmd_IsVisible;
        /// <summary>
        /// Mirror of the checkbox's IsEnabled, taken after each selection and each checkbox load.
        /// </summary>
        private bool chkSendGprsCmd_IsEnabled;
        /// <summary>
        /// Mirror of the checkbox's checked state; together with chkSendGprsCmd_IsVisible it
        /// decides whether a single-device send is raised as GPRS.
        /// </summary>
        private bool chkSendGprsCmd_IsChecked;

        /// <summary>
        /// Group send text box and button, stored by their Loaded handlers; the group text-changed
        /// handler needs both to be non-null.
        /// </summary>
        private TextBox txtGroupSendCmd;
        private Button btnGroupSndCmd;
        /// <summary>
        /// Label TextBlocks for the four quick switches; their text is copied from the
        /// Command*Label backing fields on load.
        /// </summary>
        private TextBlock txtCmd1, txtCmd2, txtCmd3, txtCmd4;

        /// <summary>
        /// Quick command switches stored by their Loaded handlers; the Command*State setters and
        /// h_switchCmd_Checked read them when they are not null.
        /// </summary>
        private SwitchOnOff sfCmd1, sfCmd2, sfCmd3, sfCmd4;

        private MenuItem mnuFnd;
        /// <summary>
        /// The device send menu item. h_switchCmd*_Loaded and h_switchCmd_Checked read its
        /// IsHighlighted to choose the single-device state set.
        /// </summary>
        private MenuItem mnuSnd;
        private MenuItem mnuFndMultiple;
        /// <summary>
        /// Send-to-ticked menu item; when it is highlighted instead, the switches read and write
        /// the Command*MultState set.
        /// </summary>
        private MenuItem mnuSndMultiple;
        private MenuItem mnuDevSettings;
        private MenuItem mnuEditDev;
        private MenuItem mnuEditStat;
        private MenuItem mnuAlerts;
        private MenuItem mnuClearAlerts;
        private MenuItem mnuVersionInfo;
        private MenuItem mnuTempSensor;
        private MenuItem mnuAnalog;

        /// <summary>
        /// Number of device checkboxes currently ticked. Only device checkboxes change it; group
        /// checkboxes never do. It never drops below zero.
        /// </summary>
        private int m_nCheckedItemsCount;
        #endregion

        #region "Attached Properties"
        /// <summary>
        /// Attached property with a default of false; the TreeViewItem style in the XAML sets it to
        /// true on every item container in tvMain.
        /// </summary>
        public static readonly DependencyProperty BringIntoViewWhenSelectedProperty =
            DependencyProperty.RegisterAttached("BringIntoViewWhenSelected", typeof(bool), typeof(TMTreePelvotra),
                new UIPropertyMetadata(false, OnBringIntoViewWhenSelectedChanged));

        public static bool GetBringIntoViewWhenSelected(TreeViewItem treeViewItem)
        {
            return (bool)treeViewItem.GetValue(BringIntoViewWhenSelectedProperty);
        }

        public static void SetBringIntoViewWhenSelected(TreeViewItem treeViewItem, bool value)
        {
            treeViewItem.SetValue(BringIntoViewWhenSelectedProperty, value);
        }

        /// <summary>
        /// Runs only when the property's value changes, not when IsSelected changes, so
        /// BringIntoView is called when a container first gets true from the style.
        /// </summary>
        private static void OnBringIntoViewWhenSelectedChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            TreeViewItem item = depObj as TreeViewItem;
            if (item == null)
                return;

            // Skips values that are not booleans so the unboxing cast below cannot throw.
            if (!(e.NewValue is bool))
                return;

            if ((bool)e.NewValue)
                item.BringIntoView();
        }
        #endregion

        #region "Constructors"
        /// <summary>
        /// InitializeComponent runs first so tvMain and pbcLoading exist before anything uses them.
        /// The command list is loaded here, before any template loads, because
        /// h_txtSendCommandAuto_Loaded assigns that list as the suggestion source.
        /// </summary>
        public TMTreePelvotra()
        {
            InitializeComponent();

            objMainLogging = TMClientSettings.Logger;

            initializeAutoCompleteCommands();
        }
        #endregion

        #region "Public Event"
        /// <summary>
        /// Raised at the end of each selection change with the tree's own arguments, after the GPRS
        /// checkbox and its mirrors are updated.
        /// </summary>
        public event DSelectedDeviceAssetChanged SelectedDeviceAssetChanged;
      
        /* ==============================
         * CHECKBOX EVENTS OF DEVICE
         * =============================*/
        public event RoutedEventHandler ItemChecked;
        /// <summary>
        /// ItemChecked and ItemUnchecked fire for both device and group checkboxes; the sender is
        /// always the checkbox itself.
        /// </summary>
        public event RoutedEventHandler ItemUnchecked;
        public event RoutedEventHandler ControlCenterClick;
        public event RoutedEventHandler AnalogFuelCalibrationClick;

        public event RoutedEventHandler FindClick;
        public event RoutedEventHandler MultipleFindClick;
        public event RoutedEventHandler AlertsClick;
        public event RoutedEventHandler ClearAlertsClick;
        /// <summary>
        /// The DSendCommand events receive a SendCommandEventArgs whose Message is the command
        /// text; the control itself is passed as sender.
        /// </summary>
        public event DSendCommand SendCommandClick;
        public event DSendCommand SendGPRSClick;
        public event DSendCommand SendMultipleGPRSClick;
        public event DSendCommand SendMultipleCommandClick;

        public event RoutedEventHandler GroupFindClick;
        /// <summary>
        /// Raised by the group send button and by Enter in the group text box; the sender is the
        /// button or the text box.
        /// </summary>
        public event DSendCommand GroupSendCommandClick;
        public event RoutedEventHandler VersionInfoClick;
        public event RoutedEventHandler ItemGroupChecked;
        public event RoutedEventHandler ItemGroupUnchecked;
        public event RoutedEventHandler ItemEditClick;
        public event RoutedEventHandler GroupAddNewItemClick;
        public event RoutedEventHandler ItemEditStatClick;

        /// <summary>
        /// This declaration hides the inherited UIElement.LostFocus, so code that subscribes
        /// through this class's type gets this plain event. It is raised when the tree loses focus
        /// and when the device context menu unloads.
        /// </summary>
        public event RoutedEventHandler LostFocus;
        public event RoutedEventHandler TempSensorClick;
        public event RoutedEventHandler AnalogClick;
        public event RoutedEventHandler AccountAssign;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region "Class Properties"
        public bool HasChanges
        {
            // Reports whether quick switch states changed since the last ResetHasChanges, so the
            // host can decide whether to save them.
            get { return bHasQBChanges; }
        }

        public string GroupFindString
        {
            // Joins two string resources around the group count; if the resources hold "Find" and
            // "Devices" and the group has 12 devices, the result is "Find 12 Devices".
            // FindResource throws if either key is missing.
            get { return this.FindResource("Find").ToString() + " " + nGroupItemCount.ToString() + " " + this.FindResource("Devices").ToString(); }
        }

        public string GroupSendCommandString
        {
            get { return this.FindResource("SendCommand").ToString() + " " + nGroupItemCount.ToString() + " " + this.FindResource("Devices").ToString(); }
        }

        public string MultipleFindString
        {
            // Same format as GroupFindString, but counts ticked devices instead of the selected
            // group's devices.
            get { return this.FindResource("Find").ToString() + " " + m_nCheckedItemsCount.ToString() + " " + this.FindResource("Devices").ToString(); }
        }

        public System.Windows.FlowDirection CheckBoxFlowDirection
        {
            get { return checkBoxFlowDirection; }
            // Raises PropertyChanged so the checkboxes bound in the templates mirror their layout
            // at once.
            set { checkBoxFlowDirection = value; NotifyPropertyChanged("CheckBoxFlowDirection"); }
        }

        public string MultipleSendCommandString
        {
            get { return this.FindResource("SendCommand").ToString() + " " + m_nCheckedItemsCount.ToString() + " " + this.FindResource("Devices").ToString(); }
        }

        public bool HasCheckedItems
        {
            // Derived from the ticked counter, so it is true once one device checkbox is ticked.
            get { return m_nCheckedItemsCount > 0; }
        }

        public int CheckedItemsCount
        {
            get { return m_nCheckedItemsCount; }
            // Writes the counter directly and raises no change notification; bound strings stay
            // stale until the next tick or untick.
            set { m_nCheckedItemsCount = value; }
        }

        private string strCmd1Label = string.Empty;
        /// <summary>
        /// The label is read only when its TextBlock loads, so it must be set before the send menu
        /// opens to show up.
        /// </summary>
        public string Command1Label
        {
            get { return strCmd1Label; }
            set { strCmd1Label = value; }
        }

        private string strCmd2Label = string.Empty;
        public string Command2Label
        {
            get { return strCmd2Label; }
            set { strCmd2Label = value; }
        }

        private string strCmd3Label = string.Empty;
        public string Command3Label
        {
            get { return strCmd3Label; }
            set { strCmd3Label = value; }
        }

        private string strCmd4Label = string.Empty;
        public string Command4Label
        {
            get { return strCmd4Label; }
            set { strCmd4Label = value; }
        }

        private int nCmd1State;
        public int Command1State
        {
            get { return nCmd1State; }
            // The switch's handlers are taken off before IsChecked changes, so a change made in
            // code is not taken as a user toggle that would set bHasQBChanges and overwrite the
            // stored states. Any value above zero turns the switch on: 2 gives on, 0 or -1 gives
            // off.
            set
            {
                nCmd1State = value;

                // If the switch has not loaded yet, only the number is stored; setSwitchOnOffState
                // applies it when the switch loads.
                if (sfCmd1 != null)
                {
                    sfCmd1.Checked -= new RoutedEventHandler(h_switchCmd_Checked);
                    sfCmd1.Unchecked -= new RoutedEventHandler(h_switchCmd_Checked);
                    sfCmd1.IsChecked = nCmd1State > 0 ? true : false;
                    sfCmd1.Checked += new RoutedEventHandler(h_switchCmd_Checked);
                    sfCmd1.Unchecked += new RoutedEventHandler(h_switchCmd_Checked);
                }
                
            }
        }

        private int nCmd2State;
        public int Command2State
        {
            get { return nCmd2State; }
            // Same pattern as Command1State: the handlers are taken off, IsChecked is set from
            // value greater than zero, and the handlers are put back.
            set
            {
                nCmd2State = value;

                if (sfCmd2 != null)
                {
                    sfCmd2.Checked -= new RoutedEventHandler(h_switchCmd_Checked);
                    sfCmd2.Unchecked -= new RoutedEventHandler(h_switchCmd_Checked);
                    sfCmd2.IsChecked = nCmd2State > 0 ? true : false;
                    sfCmd2.Checked += new RoutedEventHandler(h_switchCmd_Checked);
                    sfCmd2.Unchecked += new RoutedEventHandler(h_switchCmd_Checked);
                }
            }
        }

        private int nCmd3State;
        public int Command3State
        {
            get { return nCmd3State; }
            // Same pattern for the third switch.
            set
            {
                nCmd3State = value;

                if (sfCmd3 != null)
                {
                    sfCmd3.Checked -= new RoutedEventHandler(h_switchCmd_Checked);
                    sfCmd3.Unchecked -= new RoutedEventHandler(h_switchCmd_Checked);
                    sfCmd3.IsChecked = nCmd3State > 0 ? true : false;
                    sfCmd3.Checked += new RoutedEventHandler(h_switchCmd_Checked);
                    sfCmd3.Unchecked += new RoutedEventHandler(h_switchCmd_Checked);
                }
            }
        }

        private int nCmd4State;
        public int Command4State
        {
            get { return nCmd4State; }
            // Same pattern for the fourth switch.
            set
            {
                nCmd4State = value;

                if (sfCmd4 != null)
                {
                    sfCmd4.Checked -= new RoutedEventHandler(h_switchCmd_Checked);
                    sfCmd4.Unchecked -= new RoutedEventHandler(h_switchCmd_Checked);
                    sfCmd4.IsChecked = nCmd4State > 0 ? true : false;
                    sfCmd4.Checked += new RoutedEventHandler(h_switchCmd_Checked);
                    sfCmd4.Unchecked += new RoutedEventHandler(h_switchCmd_Checked);
                }
            }
        }

        private int nCmd1MultState;
        public int Command1MultState
        {
            get { return nCmd1MultState; }
            // Multiple-send state is only stored; no switch is updated here. The switch Loaded
            // handlers read it when the send-to-ticked item is highlighted.
            set
            {
                nCmd1MultState = value;
            }
        }

        private int nCmd2MultState;
        public int Command2MultState
        {
            get { return nCmd2MultState; }
            set
            {
                nCmd2MultState = value;
            }
        }

        private int nCmd3MultState;
        public int Command3MultState
        {
            get { return nCmd3MultState; }
            set
            {
                nCmd3MultState = value;
            }
        }

        private int nCmd4MultState;
        public int Command4MultState
        {
            get { return nCmd4MultState; }
            set
            {
                nCmd4MultState = value;
            }
        }

        private int nCommMedium;
        /// <summary>
        /// Holds the value the host assigns; the routing in this class reads the per-device
        /// CommMedium instead.
        /// </summary>
        public int CommMediumType
        {
            get { return nCommMedium; }
            set { nCommMedium = value; }
        }

        private string sCommand = string.Empty;
        #endregion

        #region "Public Methods"
        /// <summary>
        /// Passing true hides the spinner and shows the tree; false does the reverse. Hidden keeps
        /// each element's layout space, so the two never shift position.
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
        /// A plain array gives no change notifications, so adding or removing groups later needs
        /// another BindTree call.
        /// </summary>
        public void BindTree(DeviceGroupDisplay[] devgroups)
        {
            try
            {
                // The spinner is hidden only if the assignment succeeds; on an exception the error
                // is logged and the loading state stays.
                tvMain.ItemsSource = devgroups;
                ShowHideLoading(true);
            }
            catch (Exception expVehBind)
            {
                objMainLogging.Error("An error occurred at TMTreePelvotra.BindTree. " + expVehBind.Message + expVehBind.StackTrace);
            }
        }

        /// <summary>
        /// Binding an observable collection lets the tree follow later group changes without a
        /// rebind.
        /// </summary>
        public void BindTree(ObservableCollectionExt<DeviceGroupDisplay> devgroups)
        {
            try
            {
                tvMain.ItemsSource = devgroups;
                ShowHideLoading(true);
            }
            catch (Exception expVehBind)
            {
                objMainLogging.Error("An error occurred at TMTreePelvotra.BindTree Observable Collection. " + expVehBind.Message + expVehBind.StackTrace);
            }
        }
        #endregion

        #region "Private Methods"
        #region "Device Events"
        /// <summary>
        /// Raises PropertyChanged only when there is a subscriber; the calculated string properties
        /// rely on it after their inputs change.
        /// </summary>
        private void NotifyPropertyChanged(System.String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
            }
        }

        private void TextBlock_SourceUpdated(object sender, DataTransferEventArgs e)
        {
        }

        /// <summary>
        /// Set only by the selection handler; h_chkGprs_Loaded and h_mnuAccount_Loaded read it to
        /// know what the menus refer to.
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
        /// Gives the host direct access to the TreeView, for example to walk its containers.
        /// </summary>
        public TreeView TVObject
        {
            get { return tvMain; }
        }

        /// <summary>
        /// Stores both selections first, so handlers running later read the current item. Exact
        /// type checks are used, so subclasses of either display type match neither branch.
        /// </summary>
        private void h_tvMain_SelectedItemsChange(object sender, RoutedPropertyChangedEventArgs<Object> e)
        {
            objNewSelectedObject = e.NewValue;
            objOldSelectedObject = e.OldValue;

            if (e.NewValue != null)
            {
                if (e.NewValue.GetType() == typeof(DeviceGroupDisplay))
                {
                    // Refreshes the group count and tells bindings that both group strings
                    // changed.
                    nGroupItemCount = ((DeviceGroupDisplay)e.NewValue).DeviceCount;
                    NotifyPropertyChanged("GroupFindString");
                    NotifyPropertyChanged("GroupSendCommandString");
                }
                else if (e.NewValue.GetType() == typeof(DeviceDisplay))
                {
                    if (chkSendGprsCmd != null)
                    {
                        // Maps the device's comm medium onto the GPRS checkbox: NONE gives
                        // disabled and unticked; SMS gives disabled and ticked; GPRS gives enabled
                        // and ticked; SMS_AND_GPRS gives enabled and unticked. Other values leave
                        // the checkbox unchanged.
                        switch (((DeviceDisplay)e.NewValue).CommMedium)
                        {
                            case (int)Constants.COMM_MEDIUM.NONE:
                                chkSendGprsCmd.IsEnabled = false;
                                chkSendGprsCmd.IsChecked = false;
                                break;
                            case (int)Constants.COMM_MEDIUM.SMS:
                                chkSendGprsCmd.IsEnabled = false;
                                chkSendGprsCmd.IsChecked = true;
                                break;
                            case (int)Constants.COMM_MEDIUM.GPRS:
                                chkSendGprsCmd.IsEnabled = true;
                                chkSendGprsCmd.IsChecked = true;
                                break;
                            case (int)Constants.COMM_MEDIUM.SMS_AND_GPRS:
                                chkSendGprsCmd.IsEnabled = true;
                                chkSendGprsCmd.IsChecked = false;
                                break;
                        }
                    }
                }
                
            }

            // Mirrors are copied on every selection, groups and null included, so the send paths
            // see what the checkbox shows now even after its template is destroyed.
            if(chkSendGprsCmd != null)
            {
                chkSendGprsCmd_IsEnabled = chkSendGprsCmd.IsEnabled;
                chkSendGprsCmd_IsChecked = chkSendGprsCmd.IsChecked == true;
            }

            if (this.SelectedDeviceAssetChanged != null)
            {
                this.SelectedDeviceAssetChanged(this, e);
            }
        }

        /// <summary>
        /// Each ticked device raises the count and refreshes the three dependent properties before
        /// the host is told.
        /// </summary>
        private void h_chkCheck_Checked(object sender, RoutedEventArgs e)
        {
            m_nCheckedItemsCount++;
            NotifyPropertyChanged("HasCheckedItems");
            NotifyPropertyChanged("MultipleFindString");
            NotifyPropertyChanged("MultipleSendCommandString");
            if (this.ItemChecked != null)
            {
                this.ItemChecked((object)sender, e);
            }
        }

        private void h_chkCheck_Unchecked(object sender, RoutedEventArgs e)
        {
            // The guard keeps the count at zero when an uncheck arrives with nothing counted.
            if (m_nCheckedItemsCount != 0)
            {
                m_nCheckedItemsCount--;
                NotifyPropertyChanged("HasCheckedItems");
                NotifyPropertyChanged("MultipleFindString");
                NotifyPropertyChanged("MultipleSendCommandString");
            }

            if (this.ItemUnchecked != null)
            {
                this.ItemUnchecked((object)sender, e);
            }
        }

        /// <summary>
        /// ItemGroupChecked gets the bound group from the checkbox Tag as sender, while ItemChecked
        /// gets the checkbox itself. The ticked count is not changed here, so only the host can
        /// reflect a group tick in the devices.
        /// </summary>
        private void h_chkCheckGroup_Checked(object sender, RoutedEventArgs e)
        {
            if (this.ItemGroupChecked != null)
            {
                this.ItemGroupChecked(((CheckBox)sender).Tag, e);
            }
            if (this.ItemChecked != null)
            {
                this.ItemChecked((object)sender, e);
            }
            NotifyPropertyChanged("MultipleSendCommandString");
        }

        /// <summary>
        /// Mirrors the group check path; the count stays unchanged and only the multiple send
        /// string is refreshed.
        /// </summary>
        private void h_chkCheckGroup_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.ItemGroupUnchecked != null)
            {
                this.ItemGroupUnchecked(((CheckBox)sender).Tag, e);
            }
            if (this.ItemUnchecked != null)
            {
                this.ItemUnchecked((object)sender, e);
            }
            NotifyPropertyChanged("MultipleSendCommandString");
        }

        #endregion

        #region "Tree View Events"
        /*==============================
         * TREEVIEW CONTEXT MENU EVENTS
         * ==============================*/
        private static DependencyObject SearchTreeView<T>(DependencyObject source)
        {
            // Walks visual parents until it reaches an element whose type is exactly T; a subclass
            // of T does not stop the walk. It returns null if it reaches the root first.
            while (source != null && source.GetType() != typeof(T))
                source = VisualTreeHelper.GetParent(source);

            return source;
        }

        /// <summary>
        /// A right click selects the item under the mouse before its context menu opens, so the
        /// selection handler updates the GPRS checkbox and selection for that row. Marking the
        /// event handled stops further processing only when an item was found.
        /// </summary>
        private void TV1_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            
            TreeViewItem tvItem = (TreeViewItem)SearchTreeView<TreeViewItem>((DependencyObject)e.OriginalSource);

            if (tvItem != null)
            {
                tvItem.IsSelected = true;
                e.Handled = true;
            }
        }

        private void h_mnuControlCenter_Click(object sender, RoutedEventArgs e)
        {
            if (this.ControlCenterClick != null)
            {
                this.ControlCenterClick(sender, e);
            }
        }

        private void h_mnuAnalogFuelCalibration_Click(object sender, RoutedEventArgs e)
        {
            if (this.AnalogFuelCalibrationClick != null)
            {
                this.AnalogFuelCalibrationClick(sender, e);
            }
        }

        private void h_mnuFind_Click(object sender, RoutedEventArgs e)
        {
            if (this.FindClick != null)
            {
                this.FindClick(sender, e);
            }
        }

        private void h_mnuFindMultiple_Click(object sender, RoutedEventArgs e)
        {
            if (this.MultipleFindClick != null)
            {
                this.MultipleFindClick(sender, e);
            }
        }

        /// <summary>
        /// Routing: in single mode the GPRS mirrors choose SendGPRSClick or SendCommandClick. In
        /// multiple mode with at least one device ticked, SendMultipleGPRSClick is raised whatever
        /// the checkbox shows. In multiple mode with nothing ticked, nothing is raised. Every path
        /// then closes the device menu.
        /// </summary>
        private void h_btnSend_Click(object sender, RoutedEventArgs e)
        {
            if(!bIsMultipleSend)
            {
                // Both mirrors must be true: a hidden checkbox, for example when GPRS is off
                // globally, always routes to the plain command event.
                if (chkSendGprsCmd_IsVisible && chkSendGprsCmd_IsChecked)
                {
                    if (this.SendGPRSClick != null)
                    {
                        SendCommandEventArgs ex = new SendCommandEventArgs();

                        ex.Message = txtSendCmd.Text;

                        this.SendGPRSClick(this, ex);
                        // The typed text is cleared only when a handler was attached; with no
                        // subscriber the text stays and nothing is sent.
                        txtSendCmd.Text = string.Empty;
                    }

                    // The resource is the ContextMenu itself, so the loop closes it on its first
                    // pass. The menu is one shared instance for all device rows, so this closes it
                    // wherever it is open.
                    FrameworkElement element = (FrameworkElement)this.FindResource("DeviceContextMenu");

                    while (element != null)
                    {
                        if (element is ContextMenu)
                        {
                            (element as ContextMenu).IsOpen = false;
                            break;
                        }
                        element = element.Parent as FrameworkElement;
                    }
                }
                else
                {
                    if (this.SendCommandClick != null)
                    {
                        SendCommandEventArgs ex = new SendCommandEventArgs();

                        ex.Message = txtSendCmd.Text;

                        this.SendCommandClick(this, ex);
                        txtSendCmd.Text = string.Empty;
                    }

                    FrameworkElement element = (FrameworkElement)this.FindResource("DeviceContextMenu");
                    while (element != null)
                    {
                        if (element is ContextMenu)
                        {
                            (element as ContextMenu).IsOpen = false;
                            break;
                        }
                        element = element.Parent as FrameworkElement;
                    }
                }

              
            }
            else if(bIsMultipleSend && m_nCheckedItemsCount > 0)
            {
                if (this.SendMultipleGPRSClick != null)
                {
                    SendCommandEventArgs ex = new SendCommandEventArgs();

                    ex.Message = txtSendCmd.Text;

                    this.SendMultipleGPRSClick(this, ex);
                    txtSendCmd.Text = string.Empty;
                }
                FrameworkElement element = (FrameworkElement)this.FindResource("DeviceContextMenu");
                while (element != null)
                {
                    if (element is ContextMenu)
                    {
                        (element as ContextMenu).IsOpen = false;
                        break;
                    }
                    element = element.Parent as FrameworkElement;
                }
            }
            else
            { 
                FrameworkElement element = (FrameworkElement)this.FindResource("DeviceContextMenu");
                while (element != null)
                {
                    if (element is ContextMenu)
                    {
                        (element as ContextMenu).IsOpen = false;
                        break;
                    }
                    element = element.Parent as FrameworkElement;
                }
            }
        }

        /// <summary>
        /// Public entry that runs the same routing as the Send button, using the current mode,
        /// mirrors and text.
        /// </summary>
        public void trigger_btnSend_Click(object sender, RoutedEventArgs e)
        {
            h_btnSend_Click(sender, e);
        }

        private void h_txtSendCommand_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtSendCmd != null && btnSndCmd != null)
            {
                // The button is set to enabled and then to the permission check, so non-empty text
                // enables it only for users with code 2001. Empty text always disables it.
                if (txtSendCmd.Text.Length > 0)
                {
                    btnSndCmd.IsEnabled = true;
                    btnSndCmd.IsEnabled = StaticFields.SecToken.HasAccess("2001");
                }
                else
                    btnSndCmd.IsEnabled = false;
            }
        }

        /// <summary>
        /// The suggestion list stays null when no command file was configured or found, so the box
        /// then offers no suggestions. Its enabled state uses the same code that gates typed sends.
        /// </summary>
        private void h_txtSendCommandAuto_Loaded(object sender, RoutedEventArgs e)
        {
            txtSendCmd = sender as AutoCompleteBox;
            txtSendCmd = (AutoCompleteBox)sender;
            txtSendCmd.ItemsSource = _autoCompleteCommands;
            txtSendCmd.IsEnabled = StaticFields.SecToken.HasAccess(2001.ToString());
        }

        private void h_txtSendCommand_Loaded(object sender, RoutedEventArgs e)
        {
            txtSendCmd = sender as AutoCompleteBox;
            txtSendCmd.IsEnabled = StaticFields.SecToken.HasAccess(2001.ToString());
        }

        /// <summary>
        /// The button is enabled if any one of five codes is granted, the same set that enables the
        /// device send menu, so users with only switch permissions still see it enabled.
        /// </summary>
        private void h_btnSend_Loaded(object sender, RoutedEventArgs e)
        {
            btnSndCmd = sender as Button;
            btnSndCmd.IsEnabled = StaticFields.SecToken.HasAccess(2001.ToString()) 
                || StaticFields.SecToken.HasAccess(2015.ToString())
                || StaticFields.SecToken.HasAccess(2016.ToString())
                || StaticFields.SecToken.HasAccess(2017.ToString())
                || StaticFields.SecToken.HasAccess(2020.ToString());
        }

        /// <summary>
        /// ContainerFromItem on tvMain's generator finds only top-level containers that are already
        /// generated, so this works for groups and not for devices nested inside them. The
        /// non-public Select(bool) method is called by reflection, and every failure, including a
        /// null container, is caught and ignored.
        /// </summary>
        public void SetSelectedItem(object item)
        {
            try
            {
                DependencyObject container = tvMain.ItemContainerGenerator.ContainerFromItem(item);
                MethodInfo selectMethod = typeof(TreeViewItem).GetMethod("Select", BindingFlags.Instance | BindingFlags.NonPublic);
                selectMethod.Invoke(container, new object[] { true });
            }
            catch
            {
            }
        }

        private void h_mnuAlerts_Click(object sender, RoutedEventArgs e)
        {
            if (this.AlertsClick != null)
            {
                this.AlertsClick(sender, e);
            }
        }

        private void h_mnuClearAlerts_Click(object sender, RoutedEventArgs e)
        {
            if (this.ClearAlertsClick != null)
            {
                this.ClearAlertsClick(sender, e);
            }
        }

        /// <summary>
        /// Only stores the reference; the group text-changed handler decides the button's enabled
        /// state.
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
        /// Enables the group button for any non-empty text; no permission check is made here, since
        /// the parent menu item is already gated by code 2001.
        /// </summary>
        private void h_txtGroupSendCommand_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtGroupSendCmd != null && btnGroupSndCmd != null)
            {
                if (txtGroupSendCmd.Text.Length > 0)
                    btnGroupSndCmd.IsEnabled = true;
                else
                    btnGroupSndCmd.IsEnabled = false;
            }
        }


        /// <summary>
        /// Only runs when a handler is attached; it clears the box and closes the shared group
        /// menu, just as the device path does.
        /// </summary>
        private void h_btnGroupSend_Click(object sender, RoutedEventArgs e)
        {
            if (this.GroupSendCommandClick != null)
            {
                SendCommandEventArgs ex = new SendCommandEventArgs();

                ex.Message = txtGroupSendCmd.Text;

                this.GroupSendCommandClick(sender, ex);
                txtGroupSendCmd.Text = string.Empty;

                FrameworkElement element = (FrameworkElement)this.FindResource("GroupContextMenu");

                while (element != null)
                {
                    if (element is ContextMenu)
                    {
                        (element as ContextMenu).IsOpen = false;
                        break;
                    }
                    element = element.Parent as FrameworkElement;
                }
            }
        }

        /// <summary>
        /// The group find and version info items only forward their click; the host works out the
        /// target from the selection.
        /// </summary>
        private void h_mnuGroupFind_Click(object sender, RoutedEventArgs e)
        {
            if (this.GroupFindClick != null)
            {
                this.GroupFindClick(sender, e);
            }
        }

        private void h_mnuVersionInfo_Click(object sender, RoutedEventArgs e)
        {
            if (this.VersionInfoClick != null)
            {
                this.VersionInfoClick(sender, e);
            }
        }

        private void h_mnuGroupAddNewItem_Click(object sender, RoutedEventArgs e)
        {
            if (this.GroupAddNewItemClick != null)
            {
                this.GroupAddNewItemClick(sender, e);
            }
        }

        /// <summary>
        /// Raised by the device menu's Edit item; the host reads the selected device itself.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (this.ItemEditClick != null)
            {
                this.ItemEditClick(sender, e);
            }
        }

        /// <summary>
        /// Enter sends the text as it is and raises the group event directly, without looking at
        /// the button's enabled state.
        /// </summary>
        private void h_txtGroupSendCommand_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                SendCommandEventArgs ex = new SendCommandEventArgs();

                ex.Message = txtGroupSendCmd.Text;

                this.GroupSendCommandClick(sender, ex);
                txtGroupSendCmd.Text = string.Empty;

                FrameworkElement element = (FrameworkElement)this.FindResource("GroupContextMenu");

                while (element != null)
                {
                    if (element is ContextMenu)
                    {
                        (element as ContextMenu).IsOpen = false;
                        break;
                    }
                    element = element.Parent as FrameworkElement;
                }
            }
        }

        /// <summary>
        /// Enter goes through GeneralSend, so typed commands follow the same single or multiple
        /// routing as the quick buttons. The following loop closes the already closed menu again
        /// with no effect.
        /// </summary>
        private void h_txtSendCommand_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                GeneralSend(txtSendCmd.Text, this);

                FrameworkElement element = (FrameworkElement)this.FindResource("DeviceContextMenu");

                while (element != null)
                {
                    if (element is ContextMenu)
                    {
                        (element as ContextMenu).IsOpen = false;
                        break;
                    }
                    element = element.Parent as FrameworkElement;
                }
            }
        }

        /// <summary>
        /// Runs each time the send template is rebuilt, so the new checkbox needs visibility and
        /// state again. It is visible only when GPRS is enabled globally and the mode is single;
        /// Hidden keeps its row height.
        /// </summary>
        private void h_chkGprs_Loaded(object sender, RoutedEventArgs e)
        {
            chkSendGprsCmd = sender as CheckBox;

            if (StaticFields.GPRSEnabled && !bIsMultipleSend)
                chkSendGprsCmd.Visibility = Visibility.Visible;
            else
                chkSendGprsCmd.Visibility = Visibility.Hidden;

            // Applies the same medium mapping as the selection handler, because a new checkbox
            // starts out without the selected device's settings.
            if (objNewSelectedObject != null && objNewSelectedObject.GetType() == typeof(DeviceDisplay) && chkSendGprsCmd != null)
            {
                switch (((DeviceDisplay) objNewSelectedObject).CommMedium)
                {
                    case (int)Constants.COMM_MEDIUM.NONE:
                        chkSendGprsCmd.IsEnabled = false;
                        chkSendGprsCmd.IsChecked = false;
                        break;
                    case (int)Constants.COMM_MEDIUM.SMS:
                        chkSendGprsCmd.IsEnabled = false;
                        chkSendGprsCmd.IsChecked = true;
                        break;
                    case (int)Constants.COMM_MEDIUM.GPRS:
                        chkSendGprsCmd.IsEnabled = true;
                        chkSendGprsCmd.IsChecked = true;
                        break;
                    case (int)Constants.COMM_MEDIUM.SMS_AND_GPRS:
                        chkSendGprsCmd.IsEnabled = true;
                        chkSendGprsCmd.IsChecked = false;
                        break;
                }
            }
            // The mirrors are refreshed last, so the send paths use this checkbox's final state.
            chkSendGprsCmd_IsVisible = chkSendGprsCmd.Visibility == Visibility.Visible;
            chkSendGprsCmd_IsEnabled = chkSendGprsCmd.IsEnabled;
            chkSendGprsCmd_IsChecked = chkSendGprsCmd.IsChecked == true;
        }

        /// <summary>
        /// Keeps the checked mirror in line with user toggles of the single-device checkbox; the
        /// send paths never read the checkbox directly.
        /// </summary>
        private void h_chkSendGPRS_Checked(object sender, RoutedEventArgs e)
        {
            chkSendGprsCmd_IsChecked = true;
        }

        private void h_chkSendGPRS_Unchecked(object sender, RoutedEventArgs e)
        {
            chkSendGprsCmd_IsChecked = false;
        }
        /* ===================================
         * MENU MAIN EVENT
         * ===================================*/
        private void h_mnuFind_Loaded(object sender, RoutedEventArgs e)
        {
            // Enabled only for users with code 2002.
            mnuFnd = sender as MenuItem;
            mnuFnd.IsEnabled = StaticFields.SecToken.HasAccess(2002.ToString());
        }

        /// <summary>
        /// The group send command item needs only code 2001, while the device send item accepts any
        /// of five codes.
        /// </summary>
        private void h_mnuSndCommand_Loaded(object sender, RoutedEventArgs e)
        {
            mnuSnd = sender as MenuItem;
            mnuSnd.IsEnabled = StaticFields.SecToken.HasAccess(2001.ToString());
        }

        /// <summary>
        /// Device send menu: any one of the five codes enables it, so a user allowed only quick
        /// switches can still open it.
        /// </summary>
        private void h_mnuSndCommandContextMenu_Loaded(object sender, RoutedEventArgs e)
        {
            mnuSnd = sender as MenuItem;
            mnuSnd.SubmenuOpened -= new RoutedEventHandler(h_mnuSndCommandContextMenu_SubmenuOpened);
            mnuSnd.SubmenuOpened += new RoutedEventHandler(h_mnuSndCommandContextMenu_SubmenuOpened);
            mnuSnd.IsEnabled = StaticFields.SecToken.HasAccess(2001.ToString())
                || StaticFields.SecToken.HasAccess(2015.ToString())
                || StaticFields.SecToken.HasAccess(2016.ToString())
                || StaticFields.SecToken.HasAccess(2017.ToString())
                || StaticFields.SecToken.HasAccess(2020.ToString());
        }

        /// <summary>
        /// Mouse entry or opening the item's submenu sets the mode, and the flag keeps its value
        /// until the other send item is hovered or opened.
        /// </summary>
        private void h_mnuSndCommandContextMenu_Highlighted(object sender, System.Windows.Input.MouseEventArgs e)
        {
            bIsMultipleSend = false;
        }

        private void h_mnuSndCommandContextMenu_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource == sender)
                bIsMultipleSend = false;
        }

        private void h_mnuSndMultipleContextMenu_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource == sender)
                bIsMultipleSend = true;
        }

        private void h_mnuSndMultipleContextMenu_Highlighted(object sender, System.Windows.Input.MouseEventArgs e)
        {
            bIsMultipleSend = true;
        }

        /// <summary>
        /// Every quick command button in both templates is gated by code 2002, whatever command it
        /// sends.
        /// </summary>
        private void h_mnuFindCommandButton_Loaded(object sender, RoutedEventArgs e)
        {
            Button btnMFindMenu = sender as Button;
            btnMFindMenu.IsEnabled = StaticFields.SecToken.HasAccess(2002.ToString());
        }

        private void h_mnuFndMultiple_Loaded(object sender, RoutedEventArgs e)
        {
            mnuFndMultiple = sender as MenuItem;
            mnuFndMultiple.IsEnabled = StaticFields.SecToken.HasAccess(2002.ToString());
        }

        private void h_mnuSndMultiple_Loaded(object sender, RoutedEventArgs e)
        {
            mnuSndMultiple = sender as MenuItem;
            mnuSndMultiple.SubmenuOpened -= new RoutedEventHandler(h_mnuSndMultipleContextMenu_SubmenuOpened);
            mnuSndMultiple.SubmenuOpened += new RoutedEventHandler(h_mnuSndMultipleContextMenu_SubmenuOpened);
            mnuSndMultiple.IsEnabled = StaticFields.SecToken.HasAccess(2001.ToString());
        }

        /// <summary>
        /// Shared by the control center and analog fuel calibration items; each load stores the
        /// last one and gates it with code 2004.
        /// </summary>
        private void h_mnuDevSettings_Loaded(object sender, RoutedEventArgs e)
        {
            mnuDevSettings = sender as MenuItem;
            mnuDevSettings.IsEnabled = StaticFields.SecToken.HasAccess(2004.ToString());
        }

        /// <summary>
        /// Wired as the Edit item's Loaded handler; it stores the item and gates it with code 2003.
        /// </summary>
        private void h_mnuEditDevice_Click(object sender, RoutedEventArgs e)
        {
            mnuEditDev = sender as MenuItem;
            mnuEditDev.IsEnabled = StaticFields.SecToken.HasAccess(2003.ToString());
        }

        /// <summary>
        /// Same gating as h_mnuClearAlerts_Loaded, with code 2022.
        /// </summary>
        private void h_mnuDevClearAlerts_Loaded(object sender, RoutedEventArgs e)
        {
            mnuClearAlerts = sender as MenuItem;
            mnuClearAlerts.IsEnabled = StaticFields.SecToken.HasAccess(2022.ToString());
        }

        /// <summary>
        /// Alerts item is gated with code 2021.
        /// </summary>
        private void h_mnuAlerts_Loaded(object sender, RoutedEventArgs e)
        {
            mnuAlerts = sender as MenuItem;
            mnuAlerts.IsEnabled = StaticFields.SecToken.HasAccess(2021.ToString());
        }

        private void MenuItemStat_Click(object sender, RoutedEventArgs e)
        {
            if (this.ItemEditStatClick != null)
            {
                this.ItemEditStatClick(sender, e);
            }
        }

        private void h_mnuEditStatDevice_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Edit statistics item is gated with code 2014.
        /// </summary>
        private void h_mnuEditStatDevice_Loaded(object sender, RoutedEventArgs e)
        {
            mnuEditStat = sender as MenuItem;
            mnuEditStat.IsEnabled = StaticFields.SecToken.HasAccess(2014.ToString());
        }

        private void menuItem_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
         
        }

        /// <summary>
        /// When the mouse leaves the send template item, keyboard focus moves to the command box so
        /// typing keeps going into it.
        /// </summary>
        private void menuSend_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            (txtSendCmd as AutoCompleteBox).Focus();
        }
        #region "Quick Command Buttons"
        /// <summary>
        /// Sets one switch from a stored state and settings index 0 to 3. The handlers are taken
        /// off while it changes, so setup never counts as a user change, and put back at the end.
        /// </summary>
        private void setSwitchOnOffState(SwitchOnOff sfCmd, int nCmdState, int qbIndex)
        {
            sfCmd.Checked -= new RoutedEventHandler(h_switchCmd_Checked);
            sfCmd.Unchecked -= new RoutedEventHandler(h_switchCmd_Checked);
            sfCmd.IsChecked = nCmdState > 0 ? true : false;

            // Visible only when settings exist and the entry at this index has a non-empty OFF
            // command. For example, an empty OFF command at index 2 hides the third switch.
            sfCmd.Visibility = StaticFields.QuickCommandButtonsSettings.Count > qbIndex 
                && !string.IsNullOrEmpty(StaticFields.QuickCommandButtonsSettings[qbIndex].AssocaiteOFFCommand) 
                    ? Visibility.Visible : Visibility.Hidden;

            // Each index has its own permission code: 2015, 2016, 2017, 2020 for switches one to
            // four.
            switch (qbIndex)
            {
                case 0:
                    sfCmd.IsEnabled = StaticFields.SecToken.HasAccess(2015.ToString());
                    break;
                case 1:
                    sfCmd.IsEnabled = StaticFields.SecToken.HasAccess(2016.ToString());
                    break;
                case 2:
                    sfCmd.IsEnabled = StaticFields.SecToken.HasAccess(2017.ToString());
                    break;
                case 3:
                    sfCmd.IsEnabled = StaticFields.SecToken.HasAccess(2020.ToString());
                    break;
            }
            
            // Without permission the parent Grid, label included, is collapsed, so the whole cell
            // disappears instead of leaving an empty label.
            if(!sfCmd.IsEnabled)
            {  
                sfCmd.Visibility = Visibility.Hidden;
                Grid quickCommandGrid = VisualTreeHelper.GetParent(sfCmd) as Grid;
                if (quickCommandGrid != null)
                    quickCommandGrid.Visibility = Visibility.Collapsed;
            }

            sfCmd.Checked += new RoutedEventHandler(h_switchCmd_Checked);
            sfCmd.Unchecked += new RoutedEventHandler(h_switchCmd_Checked);
        }

        /// <summary>
        /// The highlighted send item chooses the state set. If neither item is highlighted,
        /// setSwitchOnOffState does not run, so the switch keeps its default state and gets no
        /// toggle handler.
        /// </summary>
        private void h_switchCmd1_Loaded(object sender, RoutedEventArgs e)
        {
            sfCmd1 = sender as SwitchOnOff;

            if (mnuSnd.IsHighlighted)
            {
                objMainLogging.Info("h_switchCmd1_Loaded, single device");
                setSwitchOnOffState(sfCmd1, nCmd1State, 0);
            }
            else if (mnuSndMultiple.IsHighlighted)
            {
                objMainLogging.Info("h_switchCmd1_Loaded, multiple device");
                setSwitchOnOffState(sfCmd1, nCmd1MultState, 0);
            }

            // Menu height is worked out again after each switch loads, since its visibility may
            // have just changed.
            setContextMenuSize();
        }

        /// <summary>
        /// Same as the first switch, using index 1 and the second state pair.
        /// </summary>
        private void h_switchCmd2_Loaded(object sender, RoutedEventArgs e)
        {
            sfCmd2 = sender as SwitchOnOff;

            if (mnuSnd.IsHighlighted)
            {
                setSwitchOnOffState(sfCmd2, nCmd2State, 1);
            }
            else if (mnuSndMultiple.IsHighlighted)
            {
                setSwitchOnOffState(sfCmd2, nCmd2MultState, 1);
            }

            setContextMenuSize();
        }

        /// <summary>
        /// Same as the first switch, using index 2 and the third state pair.
        /// </summary>
        private void h_switchCmd3_Loaded(object sender, RoutedEventArgs e)
        {
            sfCmd3 = sender as SwitchOnOff;

            if (mnuSnd.IsHighlighted)
            {
                setSwitchOnOffState(sfCmd3, nCmd3State, 2);
            }
            else if (mnuSndMultiple.IsHighlighted)
            {
                setSwitchOnOffState(sfCmd3, nCmd3MultState, 2);
            }

            setContextMenuSize();
        }

        /// <summary>
        /// Same as the first switch, using index 3 and the fourth state pair.
        /// </summary>
        private void h_switchCmd4_Loaded(object sender, RoutedEventArgs e)
        {
            sfCmd4 = sender as SwitchOnOff;

            if (mnuSnd.IsHighlighted)
            {
                setSwitchOnOffState(sfCmd4, nCmd4State, 3);
            }
            else if (mnuSndMultiple.IsHighlighted)
            {
                setSwitchOnOffState(sfCmd4, nCmd4MultState, 3);
            }

            setContextMenuSize();
        }

        /// <summary>
        /// If any stored switch is actually visible, the grid and both template items get height
        /// 220; otherwise 130. IsVisible needs the switch and its parents to be shown, so a
        /// collapsed parent grid counts as not visible. If all four lack permission, the height is
        /// 130.
        /// </summary>
        private void setContextMenuSize()
        {
            if (sfCmd1 != null && sfCmd1.IsVisible || sfCmd2 != null && sfCmd2.IsVisible || sfCmd3 != null && sfCmd3.IsVisible || sfCmd4 != null && sfCmd4.IsVisible)
            {
                grdSndCmd.Height = 220;
                mnuSndItemTemplate.Height = 220;
                mnuSndGrpItemTemplate.Height = 220;
            }
            else
            {
                grdSndCmd.Height = 130;
                mnuSndItemTemplate.Height = 130;
                mnuSndGrpItemTemplate.Height = 130;
            }
        }

        /// <summary>
        /// Copies the label set before the menu opened; later changes to Command1Label do not reach
        /// an open menu.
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
        #endregion
        #endregion

        /// <summary>
        /// Handles both Checked and Unchecked. It marks changes and reads all four switches into
        /// the state set of the highlighted send item; for example on, off, off, on gives 1, 0, 0,
        /// 1. It reads all four, so all four must have loaded.
        /// </summary>
        private void h_switchCmd_Checked(object sender, RoutedEventArgs e)
        {
            bHasQBChanges = true;

            if (mnuSnd.IsHighlighted)
            {
                nCmd1State = sfCmd1.IsChecked == true ? 1 : 0;
                nCmd2State = sfCmd2.IsChecked == true ? 1 : 0;
                nCmd3State = sfCmd3.IsChecked == true ? 1 : 0;
                nCmd4State = sfCmd4.IsChecked == true ? 1 : 0;
            }
            else if (mnuSndMultiple.IsHighlighted)
            {
                nCmd1MultState = sfCmd1.IsChecked == true ? 1 : 0;
                nCmd2MultState = sfCmd2.IsChecked == true ? 1 : 0;
                nCmd3MultState = sfCmd3.IsChecked == true ? 1 : 0;
                nCmd4MultState = sfCmd4.IsChecked == true ? 1 : 0;
            }
        }

        /// <summary>
        /// The host calls this after saving so HasChanges reports only later toggles.
        /// </summary>
        public void ResetHasChanges()
        {
            bHasQBChanges = false;
        }

        /// <summary>
        /// Forwards tree focus loss and device menu unloading through the event declared above.
        /// </summary>
        private void h_tvMain_LostFocus(object sender, RoutedEventArgs e)
        {
            if (this.LostFocus != null)
            {
                this.LostFocus(sender, e);
            }
        }

        /* =========================================
         * Context Menu for quick sending command
         * =========================================*/

        private void h_btnFindMenu_Click(object sender, RoutedEventArgs e)
        {
            // Each quick button sends a fixed command string through GeneralSend, so it follows
            // the same routing as typed text.
            GeneralSend("Find", this);
        }

        /// <summary>
        /// Clear alerts item is gated with code 2022.
        /// </summary>
        private void h_mnuClearAlerts_Loaded(object sender, RoutedEventArgs e)
        {
            mnuClearAlerts = sender as MenuItem;
            mnuClearAlerts.IsEnabled = StaticFields.SecToken.HasAccess(2022.ToString());
        }

        /// <summary>
        /// Only stores the item; version info has no permission check here.
        /// </summary>
        private void h_mnuVersionInfo_Loaded(object sender, RoutedEventArgs e)
        {
            mnuVersionInfo = sender as MenuItem;
        }

        /// <summary>
        /// The group Add new item needs code 2003, the same code as device Edit.
        /// </summary>
        private void h_AddNew_Loaded(object sender, RoutedEventArgs e)
        {
            mnuAddNew = sender as MenuItem;
            mnuAddNew.IsEnabled = StaticFields.SecToken.HasAccess(2003.ToString());
        }

        /// <summary>
        /// Both send templates' grids set this field, so it holds the one that loaded last;
        /// setContextMenuSize resizes that grid.
        /// </summary>
        private void h_gridSendCommand_Loaded(object sender, RoutedEventArgs e)
        {
            this.grdSndCmd = sender as Grid;
        }

        /// <summary>
        /// Stored so setContextMenuSize can resize the send-to-ticked item.
        /// </summary>
        private void h_mnuSendGroupItemTemplate_Loaded(object sender, RoutedEventArgs e)
        {
            this.mnuSndGrpItemTemplate = sender as MenuItem;
        }

        /// <summary>
        /// Stored so setContextMenuSize can resize the single-device item.
        /// </summary>
        private void h_mnuSendItemTemplate_Loaded(object sender, RoutedEventArgs e)
        {
            this.mnuSndItemTemplate = sender as MenuItem;
        }

        /* ==========================
         * SEND MENU (ITEM) CLICK
         * =========================*/
        private void h_btnSTMenu_Click(object sender, RoutedEventArgs e)
        {
            // Sends the status command to the selected device or to the ticked devices, depending
            // on the mode.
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
        /// Routes a message the same way as h_btnSend_Click, except that the text comes from the
        /// parameter and not from the command box. The command box is still cleared when a handler
        /// ran, so half-typed text is lost after a quick button is used.
        /// </summary>
        private void GeneralSend(String sMessage, object sender)
        {
            if (!bIsMultipleSend)
            {
                // Uses the same mirror fields as the Send button, so a GPRS choice made before the
                // template was rebuilt still applies.
                if (chkSendGprsCmd_IsVisible && chkSendGprsCmd_IsChecked )
                {
                    if (this.SendGPRSClick != null)
                    {
                        SendCommandEventArgs ex = new SendCommandEventArgs();

                        ex.Message = sMessage;

                        this.SendGPRSClick(this, ex);
                        txtSendCmd.Text = string.Empty;
                    }

                    FrameworkElement element = (FrameworkElement)this.FindResource("DeviceContextMenu");

                    while (element != null)
                    {
                        if (element is ContextMenu)
                        {
                            (element as ContextMenu).IsOpen = false;
                            break;
                        }
                        element = element.Parent as FrameworkElement;
                    }
                }
                else
                {
                    if (this.SendCommandClick != null)
                    {
                        SendCommandEventArgs ex = new SendCommandEventArgs();

                        ex.Message = sMessage;

                        this.SendCommandClick(this, ex);
                        txtSendCmd.Text = string.Empty;
                    }

                    FrameworkElement element = (FrameworkElement)this.FindResource("DeviceContextMenu");
                    while (element != null)
                    {
                        if (element is ContextMenu)
                        {
                            (element as ContextMenu).IsOpen = false;
                            break;
                        }
                        element = element.Parent as FrameworkElement;
                    }
                }


            }
            else if (bIsMultipleSend && m_nCheckedItemsCount > 0)
            {
                if (this.SendMultipleGPRSClick != null)
                {
                    SendCommandEventArgs ex = new SendCommandEventArgs();

                    ex.Message = sMessage;

                    this.SendMultipleGPRSClick(this, ex);
                    txtSendCmd.Text = string.Empty;
                }
                FrameworkElement element = (FrameworkElement)this.FindResource("DeviceContextMenu");
                while (element != null)
                {
                    if (element is ContextMenu)
                    {
                        (element as ContextMenu).IsOpen = false;
                        break;
                    }
                    element = element.Parent as FrameworkElement;
                }
            }
            else
            {
                FrameworkElement element = (FrameworkElement)this.FindResource("DeviceContextMenu");
                while (element != null)
                {
                    if (element is ContextMenu)
                    {
                        (element as ContextMenu).IsOpen = false;
                        break;
                    }
                    element = element.Parent as FrameworkElement;
                }
            }
        }

        private void h_mnuTempSensor_Click(object sender, RoutedEventArgs e)
        {
            if (this.TempSensorClick != null)
            {
                this.TempSensorClick(sender, e);
            }
        }

        /// <summary>
        /// Temperature sensor item is gated with code 2024, passed as a string literal.
        /// </summary>
        private void h_mnuTempSensor_Loaded(object sender, RoutedEventArgs e)
        {
            mnuTempSensor = sender as MenuItem;
            mnuTempSensor.IsEnabled = StaticFields.SecToken.HasAccess("2024");
        }

        /// <summary>
        /// Analog item is gated with code 2023.
        /// </summary>
        private void h_mnuAnalog_Loaded(object sender, RoutedEventArgs e)
        {
            mnuAnalog = sender as MenuItem;
            mnuAnalog.IsEnabled = StaticFields.SecToken.HasAccess("2023");
        }

        private void h_mnuAnalog_Click(object sender, RoutedEventArgs e)
        {
            if (this.AnalogClick != null)
            {
                this.AnalogClick(sender, e);
            }
        }

        /// <summary>
        /// One handler serves both Account items, told apart by their x:Name. The device item is
        /// shown only to the two fixed usernames checked below.
        /// </summary>
        private void h_mnuAccount_Loaded(object sender, RoutedEventArgs e)
        {
            mnuAccount = sender as MenuItem;

            if (mnuAccount.Name == "mnuAccount")
            {
                mnuAccount.Visibility = (StaticFields.LoggedUser.Username == "admin" || StaticFields.LoggedUser.Username == "administrator") ? Visibility.Visible : Visibility.Collapsed;
            }
            else if (mnuAccount.Name == "mnuGroupAccount")
            {
                // The group item is also hidden when the selected group's core ID is negative; it
                // relies on a selection already existing when the group menu loads.
                if (objNewSelectedObject.GetType() == typeof(DeviceGroupDisplay) && ((DeviceGroupDisplay)objNewSelectedObject).Device_GroupCore.ID < 0)
                    mnuAccount.Visibility = Visibility.Collapsed;
                else
                    mnuAccount.Visibility = (StaticFields.LoggedUser.Username == "admin" || StaticFields.LoggedUser.Username == "administrator") ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Forwards the Account click from either menu; the host works out the target from the
        /// selection.
        /// </summary>
        private void h_mnuAccount_Click(object sender, RoutedEventArgs e)
        {
            if (this.AccountAssign != null)
            {
                this.AccountAssign(sender, e);
            }
        }

        //Using Auto Complete Commands
        List<string> _autoCompleteCommands;
        /// <summary>
        /// With no file configured, the method returns and the list stays null. A relative path
        /// such as cmds.txt is joined to the folder of the running assembly. Each line of an
        /// existing file becomes one suggestion, blank lines included; a missing file also leaves
        /// the list null.
        /// </summary>
        private void initializeAutoCompleteCommands()
        {
            if (string.IsNullOrEmpty(StaticFields.AutoCompleteCommandsFile))
                return;

            string autoCompleteCommandsFilePath = StaticFields.AutoCompleteCommandsFile;
            string executionDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            if (!Path.IsPathRooted(autoCompleteCommandsFilePath))
            {
                autoCompleteCommandsFilePath = Path.Combine(executionDirectory, autoCompleteCommandsFilePath);
            }

            if (File.Exists(autoCompleteCommandsFilePath))
            {
                var lines = File.ReadAllLines(autoCompleteCommandsFilePath);
                _autoCompleteCommands = new List<string>(lines);
            }
        }

        /// <summary>
        /// Current and previous tree selections, written only by h_tvMain_SelectedItemsChange.
        /// </summary>
        object objNewSelectedObject;
        object objOldSelectedObject;
        MenuItem mnuAddNew;
        /// <summary>
        /// Send grid and template items used by setContextMenuSize; each is null until its template
        /// has loaded.
        /// </summary>
        private Grid grdSndCmd;
        private MenuItem mnuSndItemTemplate;
        private MenuItem mnuSndGrpItemTemplate;
        private MenuItem mnuAccount;
        #endregion
    }
}
