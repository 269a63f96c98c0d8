using System;
using System.Windows;

namespace Pelvotra.M1.DatabaseTools
{
    /// <summary>
    /// Interaction logic for ScheduleDialog.xaml: edits a ScheduleDialogVM and closes when the
    /// view-model ends the dialog (after creating the task, or on cancel).
    /// </summary>
    public partial class ScheduleDialog : Window
    {
        public ScheduleDialog()
        {
            InitializeComponent();
            DataContextChanged += new DependencyPropertyChangedEventHandler(h_DataContextChanged);
        }

        private void h_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ScheduleDialogVM oldVm = e.OldValue as ScheduleDialogVM;
            if (oldVm != null)
            {
                oldVm.OnCancelScheduledTask -= h_vm_OnCancelScheduledTask;
            }
            ScheduleDialogVM vm = e.NewValue as ScheduleDialogVM;
            if (vm != null)
            {
                vm.OnCancelScheduledTask += h_vm_OnCancelScheduledTask;
            }
        }

        private void h_vm_OnCancelScheduledTask(object sender, EventArgs e)
        {
            Close();
        }
    }
}
