/*
 * Shows unassigned tracking units in a tree of groups and turns user actions on it into events for
 * the hosting window to handle. A host can call ShowHideLoading(false) while data loads, then
 * BindTree with the groups, which swaps the progress indicator for the tree. Ticking and unticking
 * unit check boxes keeps a running count. That count decides whether a typed command goes to one
 * unit or to all ticked units, and it feeds the bound menu captions through PropertyChanged. Text
 * boxes, buttons and the GPRS check box inside the menus are captured when they load; the send
 * handlers read them, raise the matching send event, clear the box and close the context menu.
 * Menu clicks for finding, alerts, editing, version details and adding to a group are passed on
 * with their original sender and arguments.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Pelvotra.M1.Business;
using Pelvotra.M1.Core;
using System.ComponentModel;

namespace Pelvotra.M1.Win.Client
{
    public partial class TMTreePelvotraUnassigned : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Every event below is raised only when something has subscribed; each handler checks for
        /// null first, so an unhandled action does nothing.
        /// </summary>
        public event DSelectedDeviceAssetChanged SelectedDeviceAssetChanged;
        public event RoutedEventHandler ItemChecked;
        public event RoutedEventHandler ItemUnchecked;
        public event RoutedEventHandler ControlCenterClick;
        public event RoutedEventHandler FindClick;
        public event RoutedEventHandler MultipleFindClick;
        public event RoutedEventHandler AlertsClick;
        public event RoutedEventHandler ClearAlertsClick;
        public event DSendCommand SendCommandClick;
        public event DSendCommand SendGPRSClick;
        public event DSendCommand SendMultipleCommandClick;
        public event RoutedEventHandler GroupFindClick;
        public event DSendCommand GroupSendCommandClick;
        public event RoutedEventHandler VersionInfoClick;
        public event RoutedEventHandler ItemGroupChecked;
        public event RoutedEventHandler ItemGroupUnchecked;
        public event RoutedEventHandler ItemEditClick;
        public event RoutedEventHandler GroupAddNewItemClick;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name so that bindings to the computed properties
        /// below read them again; the check handlers call it after every change to the count.
        /// </summary>
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Caption built from the "Find" and "Devices" resources around the current tick count.
        /// With 3 units ticked it reads as the Find text, a space, 3, a space and the Devices text.
        /// </summary>
        public string MultipleFindString 
        { 
            get 
            { 
                return this.FindResource("Find").ToString() + 
                    " " +  m_nCheckedItemsCount.ToString() + 
                    " " + this.FindResource("Devices").ToString(); 
            } 
        }

        public string MultipleSendCommandString 
        { 
            get 
            { 
                return this.FindResource("SendCommand").ToString() + 
                    " " + m_nCheckedItemsCount.ToString() + 
                    " " + this.FindResource("Devices").ToString(); 
            } 
        }

        /// <summary>
        /// True once at least one unit is ticked; the check handlers raise a change for it after
        /// every count change so bound menu items can follow.
        /// </summary>
        public bool HasCheckedItems
        {
            get { return m_nCheckedItemsCount > 0; }
        }

        /// <summary>
        /// Running number of ticked unit check boxes, kept by h_chkCheck_Checked and
        /// h_chkCheck_Unchecked; above zero it sends typed commands to all ticked units.
        /// </summary>
        private int m_nCheckedItemsCount;

        /// <summary>
        /// Assigning here replaces the count directly and raises no PropertyChanged, unlike the
        /// check handlers.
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
        /// Controls that live inside the context menus; each is stored by its Loaded handler and
        /// stays null until that control has loaded.
        /// </summary>
        private TextBox txtSendCmd;
        private Button btnSndCmd;
        private CheckBox chkSendGprsCmd;
        private TextBox txtGroupSendCmd;
        private Button btnGroupSndCmd;

        private string sCommand = string.Empty;

        public TMTreePelvotraUnassigned()
        {
            InitializeComponent();
        }

        public object NewSelectedObject
        {
            get
            {
                return objNewSelectedObject;
            }
        }

        public object OldSelectedObject
        {
            get
            {
                return objOldSelectedObject;
            }
        }

        public System.Windows.Controls.TreeView TVObject
        {
            get
            {
                return tvMain;
            }
        }

        /// <summary>
        /// Passing true shows the tree and hides the progress bar; false does the reverse. Hidden
        /// keeps each element's layout space, so the panel does not resize when they swap.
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
        /// Replaces the tree's whole item source with the given groups and then shows the tree in
        /// place of the loading indicator.
        /// </summary>
        public void BindTree(DeviceGroupDisplay[] devgroups)
        {
            tvMain.ItemsSource = devgroups;
            ShowHideLoading(true);
        }

        private void TextBlock_SourceUpdated(object sender, DataTransferEventArgs e)
        {

        }

        /// <summary>
        /// Last selection change, stored before SelectedDeviceAssetChanged is raised so that
        /// subscribers can read both values through NewSelectedObject and OldSelectedObject.
        /// </summary>
        private object objNewSelectedObject;
        private object objOldSelectedObject;

        private void h_tvMain_SelectedItemsChange(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            objNewSelectedObject = e.NewValue;
            objOldSelectedObject = e.OldValue;

            if (SelectedDeviceAssetChanged != null)
                SelectedDeviceAssetChanged(this, e);
        }

        /// <summary>
        /// Each tick adds one to the count and refreshes the three dependent properties before
        /// ItemChecked is forwarded, so subscribers already see the new count.
        /// </summary>
        private void h_chkCheck_Checked(object sender, RoutedEventArgs e)
        {
            m_nCheckedItemsCount++;
            NotifyPropertyChanged("HasCheckedItems");
            NotifyPropertyChanged("MultipleFindString");
            NotifyPropertyChanged("MultipleSendCommandString");

            if (ItemChecked != null)
            {
                ItemChecked(sender, e);
            }
        }

        /// <summary>
        /// The count stops at zero: an untick while it is already zero changes nothing and raises
        /// no property change, but ItemUnchecked is still forwarded. For example, two ticks and
        /// then three unticks leave it at 0, not -1.
        /// </summary>
        private void h_chkCheck_Unchecked(object sender, RoutedEventArgs e)
        {
            if (m_nCheckedItemsCount != 0)
            {
                m_nCheckedItemsCount--;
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
        /// The check box's Tag is passed as the sender instead of the check box, so subscribers
        /// receive whatever the template binds to Tag.
        /// </summary>
        private void h_chkCheckGroup_Checked(object sender, RoutedEventArgs e)
        {
            if (ItemGroupChecked != null)
            {
                ItemGroupChecked(((CheckBox)sender).Tag, e);
            }
        }

        private void h_chkCheckGroup_Unchecked(object sender, RoutedEventArgs e)
        {
            if (ItemGroupUnchecked != null)
            {
                ItemGroupUnchecked(((CheckBox)sender).Tag, e);
            }
        }

        /// <summary>
        /// Walks up the visual tree from source until an element whose exact runtime type is T.
        /// Subclasses of T do not match. Returns null when no ancestor matches or when source is
        /// null.
        /// </summary>
        private static DependencyObject SearchTreeView<T>(DependencyObject source)
        {
            while (source != null && source.GetType() != typeof(T))
                source = VisualTreeHelper.GetParent(source);

            return source;
        }


        /// <summary>
        /// Selects the tree item under a right-click before the context menu opens, so the menu's
        /// actions work on that item. If the click is not inside a TreeViewItem, nothing is
        /// selected and the event continues.
        /// </summary>
        private void TV1_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // select the item under the mouse pointer
            TreeViewItem treeViewItem =
                SearchTreeView<TreeViewItem>(e.OriginalSource as DependencyObject) as TreeViewItem;
            if (treeViewItem != null)
            {
                treeViewItem.IsSelected = true;
                e.Handled = true;
            }
        }

        private void h_mnuControlCenter_Click(object sender, RoutedEventArgs e)
        {
            if (ControlCenterClick != null)
                ControlCenterClick(sender, e);
        }

        private void h_mnuFind_Click(object sender, RoutedEventArgs e)
        {
            if (FindClick != null)
                FindClick(sender, e);
        }

        private void h_mnuFindMultiple_Click(object sender, RoutedEventArgs e)
        {
            if (MultipleFindClick != null)
                MultipleFindClick(sender, e);
        }

        /// <summary>
        /// Scratch reference shared by the send handlers while they climb from a menu resource to
        /// its ContextMenu.
        /// </summary>
        FrameworkElement fe;

        /// <summary>
        /// Chooses one of three paths. With no ticked units, a visible and ticked GPRS box raises
        /// SendGPRSClick; otherwise SendCommandClick is raised. With ticked units,
        /// SendMultipleCommandClick is raised with the button as sender instead of this control. In
        /// each case the text is cleared only when the event has a subscriber, but the menu is
        /// closed either way.
        /// </summary>
        private void h_btnSend_Click(object sender, RoutedEventArgs e)
        {
            if (m_nCheckedItemsCount <= 0)
            {
                // When GPRS is disabled the check box is Hidden, so IsVisible is false and the
                // plain command path is taken even if the box is ticked.
                if (chkSendGprsCmd.IsVisible && (bool)chkSendGprsCmd.IsChecked)
                {
                    if (SendGPRSClick != null)
                    {
                        SendCommandEventArgs args = new SendCommandEventArgs();
                        args.Message = txtSendCmd.Text;
                        SendGPRSClick(this, args);
                        txtSendCmd.Text = string.Empty;
                    }

                    // FindResource returns the shared menu resource; the loop climbs its Parent
                    // chain until it reaches a ContextMenu and closes it, and it ends without
                    // effect if no ContextMenu is found.
                    fe = (FrameworkElement)this.FindResource("DeviceContextMenu");
                    while (fe != null)
                    {
                        if (fe is ContextMenu)
                        {
                            (fe as ContextMenu).IsOpen = false;
                            break;
                        }
                        fe = fe.Parent as FrameworkElement;
                    }
                }
                else
                {
                    if (SendCommandClick != null)
                    {
                        SendCommandEventArgs args = new SendCommandEventArgs();
                        args.Message = txtSendCmd.Text;
                        SendCommandClick(this, args);
                        txtSendCmd.Text = string.Empty;
                    }

                    fe = (FrameworkElement)this.FindResource("DeviceContextMenu");
                    while (fe != null)
                    {
                        if (fe is ContextMenu)
                        {
                            (fe as ContextMenu).IsOpen = false;
                            break;
                        }
                        fe = fe.Parent as FrameworkElement;
                    }
                }
            }
            else
            {
                // Reached only when the count is above zero, so the first half of this test always
                // holds here.
                if (m_nCheckedItemsCount > 0 && SendMultipleCommandClick != null)
                {
                    SendCommandEventArgs args = new SendCommandEventArgs();
                    args.Message = txtSendCmd.Text;
                    SendMultipleCommandClick(sender, args);
                    txtSendCmd.Text = string.Empty;
                }

                fe = (FrameworkElement)this.FindResource("DeviceContextMenu");
                while (fe != null)
                {
                    if (fe is ContextMenu)
                    {
                        (fe as ContextMenu).IsOpen = false;
                        break;
                    }
                    fe = fe.Parent as FrameworkElement;
                }
            }
        }

        /// <summary>
        /// Enables the send button only while the box holds at least one character. Nothing happens
        /// until both the box and the button have loaded and been stored.
        /// </summary>
        private void h_txtSendCommand_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtSendCmd != null && btnSndCmd != null)
            {
                if (txtSendCmd.Text.Length > 0)
                {
                    btnSndCmd.IsEnabled = true;
                }
                else
                {
                    btnSndCmd.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Whether the box can be edited comes from the security token's HasAccess check for this
        /// code. It is checked again each time the box loads.
        /// </summary>
        private void h_txtSendCommand_Loaded(object sender, RoutedEventArgs e)
        {
            txtSendCmd = sender as TextBox;
            txtSendCmd.IsEnabled = StaticFields.SecToken.HasAccess(2001.ToString());
        }

        private void h_btnSend_Loaded(object sender, RoutedEventArgs e)
        {
            btnSndCmd = sender as Button;
        }
        /// <summary>
        /// Selects the container generated for item by calling TreeViewItem's non-public Select
        /// method through reflection. ContainerFromItem on the tree's generator looks only among
        /// top-level items that already have containers. If no container is found or the call
        /// fails, the exception is swallowed and the selection stays as it was.
        /// </summary>
        public void SetSelectedItem(object item)
        {
            try
            {
                DependencyObject o = tvMain.ItemContainerGenerator.ContainerFromItem(item);
                System.Reflection.MethodInfo selectMethod =
                    typeof(TreeViewItem).GetMethod("Select", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                selectMethod.Invoke(o, new object[] { true });
            }
            catch { }
        }

        private void h_mnuAlerts_Click(object sender, RoutedEventArgs e)
        {
            if (AlertsClick != null)
                AlertsClick(sender, e);
        }

        private void h_mnuClearAlerts_Click(object sender, RoutedEventArgs e)
        {
            if (ClearAlertsClick != null)
                ClearAlertsClick(sender, e);
        }        

        /// <summary>
        /// The group send button and text box are stored here, as with the unit controls; the group
        /// TextChanged and send handlers read them through these fields.
        /// </summary>
        private void h_btnGroupSend_Loaded(object sender, RoutedEventArgs e)
        {
            btnGroupSndCmd = sender as Button;
        }

        private void h_txtGroupSendCommand_Loaded(object sender, RoutedEventArgs e)
        {
            txtGroupSendCmd = sender as TextBox;
        }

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
        /// Sends the group box text, clears it and closes the group context menu. All of this
        /// happens only when GroupSendCommandClick has a subscriber; otherwise the click does
        /// nothing.
        /// </summary>
        private void h_btnGroupSend_Click(object sender, RoutedEventArgs e)
        {
            if (GroupSendCommandClick != null)
            {
                SendCommandEventArgs args = new SendCommandEventArgs();
                args.Message = txtGroupSendCmd.Text;
                GroupSendCommandClick(sender, args);
                txtGroupSendCmd.Text = string.Empty;

                fe = (FrameworkElement)this.FindResource("GroupContextMenu");
                while (fe != null)
                {
                    if (fe is ContextMenu)
                    {
                        (fe as ContextMenu).IsOpen = false;
                        break;
                    }
                    fe = fe.Parent as FrameworkElement;
                }
            }
        }

        private void h_mnuGroupFind_Click(object sender, RoutedEventArgs e)
        {
            if (GroupFindClick != null)
                GroupFindClick(sender, e);
        }

        private void h_mnuVersionInfo_Click(object sender, RoutedEventArgs e)
        {
            if (VersionInfoClick != null)
                VersionInfoClick(sender, e);
        }

        private void h_mnuGroupAddNewItem_Click(object sender, RoutedEventArgs e)
        {                        
       
            if (GroupAddNewItemClick != null)
                GroupAddNewItemClick(sender, e);
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (ItemEditClick != null)
                ItemEditClick(sender, e);
        }

        /// <summary>
        /// Return does what the group send button does, but without checking for a subscriber or
        /// for empty text first.
        /// </summary>
        private void h_txtGroupSendCommand_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                SendCommandEventArgs args = new SendCommandEventArgs();
                args.Message = txtGroupSendCmd.Text;
                GroupSendCommandClick(sender, args);
                txtGroupSendCmd.Text = string.Empty;

                fe = (FrameworkElement)this.FindResource("GroupContextMenu");
                while (fe != null)
                {
                    if (fe is ContextMenu)
                    {
                        (fe as ContextMenu).IsOpen = false;
                        break;
                    }
                    fe = fe.Parent as FrameworkElement;
                }
            }

        }

        /// <summary>
        /// Return follows the same three paths as h_btnSend_Click: GPRS, single command, or
        /// multiple command for ticked units. Other keys are ignored. The button's enabled state is
        /// not checked, so empty text can be sent.
        /// </summary>
        private void h_txtSendCommand_KeyDown(object sender, KeyEventArgs e)
        {

            if (e.Key == Key.Return)
            {
                if (m_nCheckedItemsCount <= 0)
                {
                    if (chkSendGprsCmd.IsVisible && (bool)chkSendGprsCmd.IsChecked)
                    {
                        if (SendGPRSClick != null)
                        {
                            SendCommandEventArgs args = new SendCommandEventArgs();
                            args.Message = txtSendCmd.Text;
                            SendGPRSClick(this, args);
                            txtSendCmd.Text = string.Empty;
                        }

                        fe = (FrameworkElement)this.FindResource("DeviceContextMenu");
                        while (fe != null)
                        {
                            if (fe is ContextMenu)
                            {
                                (fe as ContextMenu).IsOpen = false;
                                break;
                            }
                            fe = fe.Parent as FrameworkElement;
                        }
                    }
                    else
                    {
                        if (SendCommandClick != null)
                        {
                            SendCommandEventArgs args = new SendCommandEventArgs();
                            args.Message = txtSendCmd.Text;
                            SendCommandClick(this, args);
                            txtSendCmd.Text = string.Empty;
                        }

                        fe = (FrameworkElement)this.FindResource("DeviceContextMenu");
                        while (fe != null)
                        {
                            if (fe is ContextMenu)
                            {
                                (fe as ContextMenu).IsOpen = false;
                                break;
                            }
                            fe = fe.Parent as FrameworkElement;
                        }
                    }
                }
                else
                {
                    if (m_nCheckedItemsCount > 0 && SendMultipleCommandClick != null)
                    {
                        SendCommandEventArgs args = new SendCommandEventArgs();
                        args.Message = txtSendCmd.Text;
                        SendMultipleCommandClick(sender, args);
                        txtSendCmd.Text = string.Empty;
                    }

                    fe = (FrameworkElement)this.FindResource("DeviceContextMenu");
                    while (fe != null)
                    {
                        if (fe is ContextMenu)
                        {
                            (fe as ContextMenu).IsOpen = false;
                            break;
                        }
                        fe = fe.Parent as FrameworkElement;
                    }
                }
            }
        }

        /// <summary>
        /// Stores the GPRS check box for the send handlers and shows it only when
        /// StaticFields.GPRSEnabled is set at load time. Later changes to that flag are not applied
        /// until the box loads again.
        /// </summary>
        private void h_chkGprs_Loaded(object sender, RoutedEventArgs e)
        {
            chkSendGprsCmd = sender as CheckBox;
            
            if (StaticFields.GPRSEnabled)
                chkSendGprsCmd.Visibility = System.Windows.Visibility.Visible;
            else
                chkSendGprsCmd.Visibility = System.Windows.Visibility.Hidden;

        }
    }
}
