/*
 * Shows an archive view-model in a window and opens a modal schedule dialog, owned by this window,
 * each time the current view-model asks for one. The subscription follows the DataContext as it is
 * replaced.
 */
using System.Windows;

namespace Pelvotra.M1.DatabaseTools
{
    /// <summary>
    /// Interaction logic for ArchiveWindow.xaml: shows an ArchiveVM and opens the schedule dialog
    /// when it asks for one.
    /// </summary>
    public partial class ArchiveWindow : Window
    {
        public ArchiveWindow()
        {
            InitializeComponent();
            DataContextChanged += new DependencyPropertyChangedEventHandler(h_DataContextChanged);
        }

        private void h_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ArchiveVM oldVm = e.OldValue as ArchiveVM;
            if (oldVm != null)
            {
                // Unhooks the replaced view-model so it can no longer open dialogs over this
                // window.
                oldVm.OnScheduleTaskWindowOpen -= h_vm_OnScheduleTaskWindowOpen;
            }
            ArchiveVM vm = e.NewValue as ArchiveVM;
            if (vm != null)
            {
                vm.OnScheduleTaskWindowOpen += h_vm_OnScheduleTaskWindowOpen;
            }
        }

        private void h_vm_OnScheduleTaskWindowOpen(object sender, ScheduleDialogVM vm)
        {
            ScheduleDialog dlg = new ScheduleDialog();
            dlg.DataContext = vm;
            dlg.Owner = this;
            // Blocks until the dialog closes.
            dlg.ShowDialog();
        }
    }
}
