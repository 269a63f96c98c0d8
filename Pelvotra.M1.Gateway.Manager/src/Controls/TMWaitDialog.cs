using System.Drawing;
using System.Windows.Forms;

namespace Pelvotra.M1.Win.UI.Controls
{
    /// <summary>
    /// Modal "please wait" box shown while a background job runs; the job closes it when done.
    /// </summary>
    public class TMWaitDialog : Form
    {
        private Label lblMessage;
        private ProgressBar pbProgress;

        public TMWaitDialog()
        {
            lblMessage = new Label();
            lblMessage.Location = new Point(12, 12);
            lblMessage.Size = new Size(276, 20);
            lblMessage.TextAlign = ContentAlignment.MiddleCenter;
            lblMessage.Text = "Please wait...";

            pbProgress = new ProgressBar();
            pbProgress.Location = new Point(12, 40);
            pbProgress.Size = new Size(276, 16);
            pbProgress.Style = ProgressBarStyle.Marquee;

            Controls.Add(lblMessage);
            Controls.Add(pbProgress);
            ClientSize = new Size(300, 68);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = string.Empty;
            // The window exists from the start, so that the job's thread can close the dialog
            // through Invoke whether or not it is on screen yet.
            CreateHandle();
        }

        /// <summary>Text shown above the progress bar.</summary>
        public string LabelString
        {
            get { return lblMessage.Text; }
            set { lblMessage.Text = value; }
        }
    }
}
