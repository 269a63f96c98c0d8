/*
 * Wraps a list box of location reports with a loading indicator, a no-reports text label and a
 * hover popup, and re-raises the list's selection, double-click, globe-icon and context-menu
 * events to whatever hosts the control. A host calls BindListBox with an array to fill the list,
 * then ShowNoReportsFound if it wants the text label, because binding collapses that label.
 * Context-menu items are enabled as they load, according to the permissions held in
 * StaticFields.SecToken. Handlers pass on the original sender and event args, so subscribers see
 * the inner element rather than this control as the sender.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Pelvotra.M1.Win.Client
{

    public partial class TMReportsListBox : UserControl
    {
        /// <summary>
        /// Each public event is raised from its matching private handler below only when it has at
        /// least one subscriber; with none, the click or selection is dropped.
        /// </summary>
        public event OnReportsListSelectionChanged ReportSelectionChanged;
        public event OnReportMapGlobeClick MapGlobeIconMouseDown;
        public event OnReportDoubleClick ReportDoubleClick;
        public event RoutedEventHandler ViewSMSClick;
        public event RoutedEventHandler DeleteReportClick;
        public event RoutedEventHandler RemoveAlertClick;
        public event RoutedEventHandler MoveAlertClick;
        public event RoutedEventHandler SetAdditionalInfoClick;

        /// <summary>
        /// These are set only by the context-menu Loaded handlers, so they stay null until the menu
        /// has loaded.
        /// </summary>
        private System.Windows.Controls.MenuItem mnuDelRep;
        private System.Windows.Controls.MenuItem mnuMovRep;
        private System.Windows.Controls.MenuItem mnuClearAlert;

        /// <summary>
        /// Pass-throughs to the inner list box, so callers can read the selected report without
        /// reaching into the control's template.
        /// </summary>
        public object SelectedItem
        {
            get { return lbReports.SelectedItem; }
        }
        public object SelectedValue
        {
            get { return lbReports.SelectedValue; }
        }


        public TMReportsListBox()
        {
            InitializeComponent();
            // Starts with the list visible and the loading indicator collapsed.
            this.ShowHideLoading(true);
        }
        /// <summary>
        /// True hides the indicator and shows the list; false shows the indicator and collapses
        /// both the list and the no-reports label. The true branch leaves the label untouched, so a
        /// message shown earlier stays visible.
        /// </summary>
        public void ShowHideLoading(bool bHide)
        {
            if (bHide == true)
            {
                this.pbcLoading.Visibility = Visibility.Collapsed;
                this.lbReports.Visibility = Visibility.Visible;
            }
            else
            {
                lblNoReportsDisplay.Visibility = Visibility.Collapsed;
                this.pbcLoading.Visibility = Visibility.Visible;
                lbReports.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Shows the message over whatever the list holds; it neither hides the list nor changes
        /// the loading state.
        /// </summary>
        public void ShowNoReportsFound(string sValue)
        {
            lblNoReportsDisplay.Visibility = Visibility.Visible;
            lblNoReportsDisplay.Text = sValue;
        }
        public void BindListBox(LocationReportDisplay[] lrReports)
        {
            // Clearing the source first makes the list rebuild its items even when the same array
            // instance is passed again, since assigning an unchanged value raises no change.
            this.lbReports.ItemsSource = null;
            this.ShowHideLoading(false);
            this.lblNoReportsDisplay.Visibility = Visibility.Collapsed;
            this.lbReports.ItemsSource = lrReports;
            // Ends in the loaded state with the label collapsed, so an empty array shows an empty
            // list until ShowNoReportsFound is called.
            this.ShowHideLoading(true);
        }

        // events
        private void h_lbReports_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.ReportSelectionChanged != null)
            {
                this.ReportSelectionChanged(sender, e);
            }
        }
        private void h_imgMapGlobe_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.MapGlobeIconMouseDown != null)
            {
                this.MapGlobeIconMouseDown(sender, e);
            }
        }
        private void h_lbReports_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (this.ReportDoubleClick != null)
            {
                this.ReportDoubleClick(sender, e);
            }
        }
        private void h_ViewSMSMenu_Click(object sender, RoutedEventArgs e)
        {
            if (this.ViewSMSClick != null)
            {
                this.ViewSMSClick(sender, e);
            }
        }
        private void h_DeleteReport_Click(object sender, RoutedEventArgs e)
        {
            if (this.DeleteReportClick != null)
            {
                this.DeleteReportClick(sender, e);
            }
        }
        private void h_mnuRemoveAlert_Click(object sender, RoutedEventArgs e)
        {
            if (RemoveAlertClick != null)
            {
                this.RemoveAlertClick(sender, e);
            }
        }
        private void h_MoveAlertMenu_Click(object sender, RoutedEventArgs e)
        {
            if (this.MoveAlertClick != null)
            {
                this.MoveAlertClick(sender, e);
            }
        }
        private void h_mnuMoveRep_Loaded(object sender, RoutedEventArgs e)
        {
            mnuDelRep = sender as MenuItem;
            // The item is enabled only if the security token grants the feature, which is passed
            // as the enum member's name string.
            mnuDelRep.IsEnabled = StaticFields.SecToken.HasAccess(Features.DelAlertReport.ToString());
        }

        private void h_mnuClearAlert_Loaded(object sender, RoutedEventArgs e)
        {
            mnuClearAlert = sender as MenuItem;
            // Checks ClearAlertReport, a separate permission from the DelAlertReport check used by
            // the other two menu items.
            mnuClearAlert.IsEnabled = StaticFields.SecToken.HasAccess(Features.ClearAlertReport.ToString());
        }

        private void h_mnuDeleteRep_Loaded(object sender, RoutedEventArgs e)
        {
            mnuMovRep = sender as MenuItem;
            mnuMovRep.IsEnabled = StaticFields.SecToken.HasAccess(Features.DelAlertReport.ToString());
        }
        private void h_SetAddInfo_Click(object sender, RoutedEventArgs e)
        {
            if (this.SetAdditionalInfoClick != null)
            {
                this.SetAdditionalInfoClick(sender, e);
            }
        }
        private void h_MainImage_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }
        private void h_MainIcon_MouseEnter(object sender, MouseEventArgs e)
        {
            // The popup takes the hovered element's data context, which is that row's report
            // inside the item template, and anchors to that element until the mouse leaves.
            popsTest.DataContext = (sender as FrameworkElement).DataContext;
            popsTest.PlacementTarget = sender as UIElement;
            popsTest.IsOpen = true;
        }
        private void h_MainIcon_MouseLeave(object sender, MouseEventArgs e)
        {
            popsTest.IsOpen = false;
        }
    }
}
