/*
 * Shows device groups and their devices as a checkable tree, and turns selection, check and
 * context-menu actions into public events for the host window. Device checkboxes keep a shared
 * counter, m_nCheckedItemsCount. That counter decides whether a send goes to the selected device
 * or to every checked device, and it feeds the "Find n Devices" style captions through
 * PropertyChanged. Selecting a group stores its DeviceCount for the group captions. Text boxes,
 * buttons and the GPRS checkbox inside the context-menu resources are stored in fields by their
 * Loaded handlers, which must run before the send handlers use them.
 */
#region Using

using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Reflection;

using Microsoft.Expression.Shapes;
using System.ComponentModel;
using System.Runtime.CompilerServices;

#endregion

namespace Pelvotra.M1.Win.Client
{
    #region TMTreePelvotraUser Class

    public partial class TMTreePelvotraUser : UserControl, INotifyPropertyChanged
    {
        #region Event

        /// <summary>
        /// Raised after every tree selection change with the tree's own sender and arguments, after
        /// NewSelectedObject and OldSelectedObject have been updated.
        /// </summary>
        public event DSelectedDeviceAssetChanged SelectedDeviceAssetChanged;
        public event RoutedEventHandler ItemChecked;
        public event RoutedEventHandler ItemUnchecked;

        //Context Menu Event
        public event RoutedEventHandler ControlCenterClick;
        public event RoutedEventHandler FindClick;
        public event RoutedEventHandler MultipleFindClick;        
        public event RoutedEventHandler AlertsClick;
        public event RoutedEventHandler ClearAlertsClick;
        /// <summary>
        /// DSendCommand events carry the typed text in SendCommandEventArgs.Message. The
        /// single-device ones pass this control as sender; the multiple and group ones pass the
        /// clicked button or text box.
        /// </summary>
        public event DSendCommand SendCommandClick;
        public event DSendCommand SendGPRSClick;
        public event DSendCommand SendMultipleGPRSClick;
        public event DSendCommand SendMultipleCommandClick;
        public event RoutedEventHandler GroupFindClick;
        public event DSendCommand GroupSendCommandClick;
        public event RoutedEventHandler VersionInfoClick;

        //Group Event
        public event RoutedEventHandler ItemGroupChecked;
        public event RoutedEventHandler ItemGroupUnchecked;
        public event RoutedEventHandler ItemEditClick;
        public event RoutedEventHandler GroupAddNewItemClick;

        /// <summary>
        /// Lets bindings on the caption properties below refresh when the counters change.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Property

        public bool _bIsCheckEnabled = true;
        public bool IsCheckBoxEditable
        {
            get { return _bIsCheckEnabled; }
            set { _bIsCheckEnabled = value; }
        }
        string sCommand = String.Empty;

        /// <summary>
        /// Elements inside the context-menu resources cannot be reached by x:Name, so their Loaded
        /// handlers store them here; each stays null until its element has loaded once.
        /// </summary>
        private TextBox txtSendCmd;
        private Button btnSndCmd;
        private CheckBox chkSendGprsCmd;
        private TextBox txtGroupSendCmd;
        private Button btnGroupSndCmd;
        
        /// <summary>
        /// Device count of the last group selected in the tree; selecting a device leaves it
        /// unchanged.
        /// </summary>
        private int nGroupItemCount = 0;
        /// <summary>
        /// Built from two looked-up resources around the count. For example, with nGroupItemCount 5
        /// it is the Find resource, " 5 ", then the Devices resource. It is refreshed through
        /// PropertyChanged when a group is selected.
        /// </summary>
        public string GroupFindString
        {
            get
            {               
                return FindResource("Find") + " " + nGroupItemCount + " " + FindResource("Devices");
            }
           
        }

        public string GroupSendCommandString
        {
            get
            {
                return FindResource("SendCommand") + " " + nGroupItemCount + " " + FindResource("Devices");
            }
        }
        /// <summary>
        /// Same pattern as GroupFindString, but uses the checked-device count and is refreshed each
        /// time a device checkbox changes.
        /// </summary>
        public string MultipleFindString
        {
            get
            {               
                return FindResource("Find") + " " + m_nCheckedItemsCount + " " + FindResource("Devices");
            }

        }

        public string MultipleSendCommandString
        {
            get
            {
                return FindResource("SendCommand") + " " + m_nCheckedItemsCount + " " + FindResource("Devices");
            }
        }


       
        /// <summary>
        /// Bound flag for actions that need at least one checked device; it is notified alongside
        /// the multiple-device captions.
        /// </summary>
        public bool HasCheckedItems { get { return m_nCheckedItemsCount > 0; } }
        
        /// <summary>
        /// Number of device checkboxes currently checked, kept by the Checked and Unchecked
        /// handlers. A positive value sends commands to all checked devices instead of the selected
        /// one.
        /// </summary>
        private int m_nCheckedItemsCount = 0;
        /// <summary>
        /// Setting this raises no PropertyChanged, so HasCheckedItems and the captions keep their
        /// previous text until the next checkbox change.
        /// </summary>
        public int CheckedItemsCount
        {
            get
            {
                return this.m_nCheckedItemsCount;
            }
            set
            {
                this.m_nCheckedItemsCount = value;
            }
        }
        #endregion

        public TMTreePelvotraUser()
        {
            this.InitializeComponent();
            
        }
        /// <summary>
        /// Last new and old values reported by SelectedItemChanged: a group, a device or null.
        /// </summary>
        private object objNewSelectedObject;
        public object NewSelectedObject
        {
            get
            {
                return objNewSelectedObject;
            }
        }
        private object objOldSelectedObject;
        public object OldSelectedObject
        {
            get
            {
                return objOldSelectedObject;
            }
        }
        /// <summary>
        /// Exposes the inner TreeView so the host can reach its items and containers directly.
        /// </summary>
        public TreeView TVObject
        {
            get
            {
                return tvMain;
            }
        }
        #region Method
        /// <summary>
        /// True hides the spinner and shows the tree; false does the reverse. Both share one grid
        /// cell, and Hidden keeps each element's layout size.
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
        /// Replacing ItemsSource rebuilds the tree rows and hides the spinner; m_nCheckedItemsCount
        /// is not reset here.
        /// </summary>
        public void BindTree(ObservableCollectionExt<DeviceGroupDisplay> devgroups)
        {           
            tvMain.ItemsSource = devgroups;
            ShowHideLoading(true);
        }
        public void BindTree(DeviceGroupDisplay[] devgroups) {
            tvMain.ItemsSource = devgroups;
            ShowHideLoading(true);
        }
        #endregion

        #region Event Handler

        private void TextBlock_SourceUpdated(object sender, DataTransferEventArgs e)
        {

        }



        private void h_tvMain_SelectedItemsChange(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            objNewSelectedObject = e.NewValue;
            objOldSelectedObject = e.OldValue;
            
            // The type test is exact, so only DeviceGroupDisplay itself updates the count. For
            // example, selecting a group with DeviceCount 12 makes GroupFindString show 12.
            if (e.NewValue != null && e.NewValue.GetType() == typeof(DeviceGroupDisplay))
            {
                nGroupItemCount = ((DeviceGroupDisplay)e.NewValue).DeviceCount;
                NotifyPropertyChanged("GroupFindString");
                NotifyPropertyChanged("GroupSendCommandString");
            }
            
            if (SelectedDeviceAssetChanged != null)
            {
               
                SelectedDeviceAssetChanged(sender, e);
            }
           
        }

        /// <summary>
        /// Each device check adds one, so checking three devices gives 3 and MultipleFindString
        /// shows 3. ItemChecked receives the checkbox itself as sender.
        /// </summary>
        private void h_chkCheck_Checked(object sender, RoutedEventArgs e)
        {
            m_nCheckedItemsCount = m_nCheckedItemsCount + 1;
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
            // The zero guard keeps the count from going negative when an Unchecked arrives without
            // a matching Checked.
            if (this.m_nCheckedItemsCount != 0)
            {
                m_nCheckedItemsCount--;
                NotifyPropertyChanged("HasCheckedItems");
                NotifyPropertyChanged("MultipleFindString");
                NotifyPropertyChanged("MultipleSendCommandString");
            }
            
            if (ItemUnchecked != null)
            {
               
                // Unlike ItemChecked, listeners get the bound device object from Tag rather than
                // the checkbox.
                ItemUnchecked((sender as CheckBox).Tag, e);
            }
           
        }

        /// <summary>
        /// Group checkbox changes only forward the bound group from Tag; they never touch the
        /// device counter.
        /// </summary>
        private void h_chkCheckGroup_Checked(object sender, RoutedEventArgs e)
        {
            
            if (ItemGroupChecked != null)
            {

                ItemGroupChecked((sender as CheckBox).Tag, e);
            }

        }

        private void h_chkCheckGroup_Unchecked(object sender, RoutedEventArgs e)
        {
            
            if (ItemGroupUnchecked != null)
            {

                ItemGroupUnchecked((sender as CheckBox).Tag, e);
            }

        }
        #region 

        /// <summary>
        /// Walks up the visual tree from source until it reaches an element of exactly type T; it
        /// returns null when the root is passed without a match.
        /// </summary>
        private static DependencyObject SearchTreeView<T>(DependencyObject source)
        {
            while (source != null && source.GetType() != typeof(T))
                source = VisualTreeHelper.GetParent(source);

            return source;
        }

        /// <summary>
        /// Selecting the row under the right mouse button makes it the tree's selected item, and so
        /// NewSelectedObject, before a menu action runs. A press on empty space finds no
        /// TreeViewItem and changes nothing.
        /// </summary>
        private void TV1_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            TreeViewItem treeViewItem =
                    SearchTreeView<TreeViewItem>(e.OriginalSource as DependencyObject) as TreeViewItem;

            if (treeViewItem != null)
            {
                treeViewItem.IsSelected = true;
                e.Handled = true;
            }
        }       
        #endregion

        /// <summary>
        /// These menu handlers forward the clicked menu item and its arguments unchanged to the
        /// matching event, and do nothing when no listener is attached.
        /// </summary>
        private void h_mnuControlCenter_Click(object sender, RoutedEventArgs e)
        {
            if (this.ControlCenterClick != null)
            {
                this.ControlCenterClick(sender, e);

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
        /// With no devices checked the command goes to the selected device; otherwise it goes to
        /// all checked devices. In either case, a visible and checked GPRS checkbox switches to the
        /// GPRS event. The text box is cleared only when a handler is attached, so the text stays
        /// when no handler is attached.
        /// </summary>
        private void h_btnSend_Click(object sender, RoutedEventArgs e)
        {
            if (m_nCheckedItemsCount <= 0)
            {
                // IsVisible is false both when GPRS is turned off (the checkbox is Hidden) and
                // when the menu holding the checkbox is not shown.
                if (chkSendGprsCmd.IsVisible)
                {
                    if ((bool)(chkSendGprsCmd.IsChecked))
                    {
                        if (this.SendGPRSClick != null)
                        {
                            SendCommandEventArgs args = new SendCommandEventArgs();
                            args.Message = this.txtSendCmd.Text;
                            this.SendGPRSClick(this, args);
                            this.txtSendCmd.Text = string.Empty;
                        }

                        // Starts at the menu resource and climbs Parent links until it finds a
                        // ContextMenu, then closes it. The early return skips the shared close at
                        // the end.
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
                if (this.SendCommandClick != null)
                {
                    SendCommandEventArgs args = new SendCommandEventArgs();
                    args.Message = this.txtSendCmd.Text;
                    this.SendCommandClick(this, args);
                    this.txtSendCmd.Text = string.Empty;

                }
            }
            else
            {
                if (m_nCheckedItemsCount > 0)
                {
                    if (chkSendGprsCmd.IsVisible)
                    {
                        if ((bool)(chkSendGprsCmd.IsChecked))
                        {
                            if (this.SendMultipleGPRSClick != null)
                            {
                                SendCommandEventArgs args = new SendCommandEventArgs();
                                args.Message = this.txtSendCmd.Text;
                                this.SendMultipleGPRSClick(sender, args);
                                this.txtSendCmd.Text = string.Empty;

                            }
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
                    if (this.SendMultipleCommandClick != null)
                    {
                        SendCommandEventArgs args = new SendCommandEventArgs();
                        args.Message = this.txtSendCmd.Text;
                        this.SendMultipleCommandClick(sender, args);
                        this.txtSendCmd.Text = string.Empty;

                    }
                }
            }
            // Closes the device context menu after a plain single or multiple send.
            System.Windows.FrameworkElement parent1 = (System.Windows.FrameworkElement)this.FindResource("DeviceContextMenu");
            while (parent1 != null)
            {
                if (parent1 is System.Windows.Controls.ContextMenu)
                {
                    (parent1 as System.Windows.Controls.ContextMenu).IsOpen = false;
                    break;
                }
                parent1 = parent1.Parent as System.Windows.FrameworkElement;
            }
        }

        /// <summary>
        /// Keeps the send button disabled for empty text: clearing the box disables it and typing
        /// one character enables it. The null check covers text changes that arrive before the
        /// button has loaded.
        /// </summary>
        private void h_txtSendCommand_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.txtSendCmd != null && this.btnSndCmd != null)
            {
                if (this.txtSendCmd.Text.Length > 0)
                {
                    this.btnSndCmd.IsEnabled = true;
                }
                else
                {
                    this.btnSndCmd.IsEnabled = false;
                }
            }
        }

        private void h_txtSendCommand_Loaded(object sender, RoutedEventArgs e)
        {
            this.txtSendCmd = sender as TextBox;
            // Whether the command box accepts typing depends on the security token's HasAccess
            // answer for that code string, checked on each load.
            this.txtSendCmd.IsEnabled = StaticFields.SecToken.HasAccess(2001.ToString());
        }

        private void h_btnSend_Loaded(object sender, RoutedEventArgs e)
        {
            this.btnSndCmd = sender as Button;
        }

        /// <summary>
        /// Selects a row by calling TreeViewItem's non-public Select(bool) through reflection.
        /// ContainerFromItem on the tree's own generator only finds top-level rows that have
        /// already been generated. For a device inside a group, or a row not yet generated, the
        /// container is null, so Invoke throws and the empty catch leaves the selection unchanged.
        /// </summary>
        public void SetSelectedItem(object item)
        {
            try
            {
                DependencyObject parentTreeViewItem = tvMain.ItemContainerGenerator.ContainerFromItem(item);
                MethodInfo mi = typeof(TreeViewItem).GetMethod("Select", BindingFlags.NonPublic | BindingFlags.Instance);
                mi.Invoke(parentTreeViewItem, new object[] { true });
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
        /// The group send button and text box are stored the same way as the device send ones.
        /// </summary>
        private void h_btnGroupSend_Loaded(object sender, RoutedEventArgs e)
        {
            this.btnGroupSndCmd = sender as Button;
        }

        private void h_txtGroupSendCommand_Loaded(object sender, RoutedEventArgs e)
        {
            this.txtGroupSendCmd = sender as TextBox;
        }

        /// <summary>
        /// Same enabling rule as the device send box, applied to the group send button.
        /// </summary>
        private void h_txtGroupSendCommand_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.txtGroupSendCmd != null && this.btnGroupSndCmd != null)
            {
                if (this.txtGroupSendCmd.Text.Length > 0)
                {
                    this.btnGroupSndCmd.IsEnabled = true;
                }
                else
                {
                    this.btnGroupSndCmd.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Raises the group event with the button as sender, clears the box and closes
        /// GroupContextMenu. With no handler attached, nothing happens, including the close.
        /// </summary>
        private void h_btnGroupSend_Click(object sender, RoutedEventArgs e)
        {
            if (this.GroupSendCommandClick != null)
            {
                SendCommandEventArgs args = new SendCommandEventArgs();

                args.Message = this.txtGroupSendCmd.Text;
                this.GroupSendCommandClick(sender, args);
                this.txtGroupSendCmd.Text = string.Empty;
                System.Windows.FrameworkElement parent = (System.Windows.FrameworkElement)this.FindResource("GroupContextMenu");
                while (parent != null)
                {
                    if (parent is System.Windows.Controls.ContextMenu)
                    {
                        (parent as System.Windows.Controls.ContextMenu).IsOpen = false;
                        break;
                    }
                    parent = parent.Parent as System.Windows.FrameworkElement;
                }

            }
        }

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
        /// The edit menu item forwards to ItemEditClick with the menu item as sender.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (this.ItemEditClick != null)
            {
               this.ItemEditClick(sender, e);

            }
        }
        /// <summary>
        /// Raises PropertyChanged for one property name so bindings on this control re-read it.
        /// </summary>
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Return sends the group text the same way as the group send button, with the text box as
        /// sender; other keys pass through untouched.
        /// </summary>
        private void h_txtGroupSendCommand_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && this.GroupSendCommandClick != null)
            {
                SendCommandEventArgs args = new SendCommandEventArgs();

                args.Message = this.txtGroupSendCmd.Text;
                this.GroupSendCommandClick(sender, args);
                this.txtGroupSendCmd.Text = string.Empty;
                System.Windows.FrameworkElement parent = (System.Windows.FrameworkElement)this.FindResource("GroupContextMenu");
                while (parent != null)
                {
                    if (parent is System.Windows.Controls.ContextMenu)
                    {
                        (parent as System.Windows.Controls.ContextMenu).IsOpen = false;
                        break;
                    }
                    parent = parent.Parent as System.Windows.FrameworkElement;
                }
            }
        }

        /// <summary>
        /// Return follows the same path as h_btnSend_Click, except that with devices checked it
        /// always raises SendMultipleCommandClick and does not consult the GPRS checkbox.
        /// </summary>
        private void h_txtSendCommand_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (m_nCheckedItemsCount <= 0)
                {
                    if (chkSendGprsCmd.IsVisible)
                    {
                        if ((bool)(chkSendGprsCmd.IsChecked))
                        {
                            if (this.SendGPRSClick != null)
                            {
                                SendCommandEventArgs args = new SendCommandEventArgs();
                                args.Message = this.txtSendCmd.Text;
                                this.SendGPRSClick(this, args);
                                this.txtSendCmd.Text = string.Empty;
                            }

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
                    if (this.SendCommandClick != null)
                    {
                        SendCommandEventArgs args = new SendCommandEventArgs();
                        args.Message = this.txtSendCmd.Text;

                        this.SendCommandClick(this, args);
                        this.txtSendCmd.Text = string.Empty;

                    }
                }
                else
                {
                    if (m_nCheckedItemsCount > 0)
                    {

                        if (this.SendMultipleCommandClick != null)
                        {
                            SendCommandEventArgs args = new SendCommandEventArgs();
                            args.Message = this.txtSendCmd.Text;
                            this.SendMultipleCommandClick(sender, args);
                            this.txtSendCmd.Text = string.Empty;

                        }

                    }
                }
                System.Windows.FrameworkElement parent1 = (System.Windows.FrameworkElement)this.FindResource("DeviceContextMenu");
                while (parent1 != null)
                {
                    if (parent1 is System.Windows.Controls.ContextMenu)
                    {
                        (parent1 as System.Windows.Controls.ContextMenu).IsOpen = false;
                        break;
                    }
                    parent1 = parent1.Parent as System.Windows.FrameworkElement;
                }
            }
        }

        /// <summary>
        /// Stores the GPRS checkbox and shows it only when StaticFields.GPRSEnabled is set. Hidden
        /// makes IsVisible false, so the send handlers then skip the GPRS path.
        /// </summary>
        private void h_chkGprs_Loaded(object sender, RoutedEventArgs e)
        {
            this.chkSendGprsCmd = sender as CheckBox;
            if (StaticFields.GPRSEnabled)
            {
                chkSendGprsCmd.Visibility = Visibility.Visible;
            }
            else
            {
                chkSendGprsCmd.Visibility = Visibility.Hidden; 
            }
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Raises the group event that matches the new check state, and a null IsChecked counts as
        /// unchecked. Listeners get the bound group from Tag.
        /// </summary>
        private void h_chkCheckGroup_Click(object sender, RoutedEventArgs e)
        {
            if (((CheckBox)sender).IsChecked == true)
            {
                if (ItemGroupChecked != null)
                {
                    ItemGroupChecked((sender as CheckBox).Tag, e);
                }
            }
            else
            {
                if (ItemGroupUnchecked != null)
                {
                    ItemGroupUnchecked((sender as CheckBox).Tag, e);
                }
            }
        }
        #endregion

        
       
      
    }
    #endregion
}
