/*
 * Shows a window that lists the *.log files of one folder and displays the text of the file the
 * user picks. The folder is read from ArchiveDirectory only when the form loads, so it must be set
 * after construction and before the form is shown. Load fills the list and stores each file's full
 * path in the item's Tag, and the selection handler reads that path back to fill the text box.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Pelvotra.M1.Gateway.Manager
{
    /// <summary>
    /// Lists the archived log files of the archive directory, newest first, and shows the content
    /// of the selected one.
    /// </summary>
    public class TMViewArchive : Form
    {
        private ListView lvArchives;
        private TextBox txtContent;

        public TMViewArchive()
        {
            lvArchives = new ListView();
            lvArchives.Dock = DockStyle.Top;
            lvArchives.Height = 200;
            lvArchives.View = View.Details;
            lvArchives.FullRowSelect = true;
            lvArchives.MultiSelect = false;
            lvArchives.Columns.Add("File", 300);
            lvArchives.Columns.Add("Size (KB)", 80, HorizontalAlignment.Right);
            lvArchives.Columns.Add("Modified", 150);
            lvArchives.SelectedIndexChanged += new EventHandler(lvArchives_SelectedIndexChanged);

            txtContent = new TextBox();
            txtContent.Dock = DockStyle.Fill;
            txtContent.Multiline = true;
            txtContent.ReadOnly = true;
            txtContent.ScrollBars = ScrollBars.Both;
            txtContent.WordWrap = false;

            // The Fill-docked text box is added before the Top-docked list, so the layout docks
            // the list first and the text box takes only the space left below it.
            Controls.Add(txtContent);
            Controls.Add(lvArchives);
            ClientSize = new Size(600, 450);
            StartPosition = FormStartPosition.CenterParent;
            Text = "Archived logs";
            Load += new EventHandler(TMViewArchive_Load);
        }

        /// <summary>Folder whose archived logs are listed.</summary>
        public string ArchiveDirectory { get; set; }

        private void TMViewArchive_Load(object sender, EventArgs e)
        {
            // The title is set before the checks, so an unset or missing folder still shows in it,
            // and the list then stays empty.
            Text = "Archived logs - " + ArchiveDirectory;
            if (string.IsNullOrEmpty(ArchiveDirectory) || !Directory.Exists(ArchiveDirectory))
            {
                return;
            }
            FileInfo[] fiArchives = new DirectoryInfo(ArchiveDirectory).GetFiles("*.log");
            // b is compared with a, which sorts by write time, latest first: a file written at
            // 10:05 comes before one written at 09:40.
            Array.Sort(fiArchives, (a, b) => b.LastWriteTime.CompareTo(a.LastWriteTime));
            foreach (FileInfo fi in fiArchives)
            {
                ListViewItem lvi = new ListViewItem(fi.Name);
                // Rounds up to whole kilobytes: 0 bytes gives 0, 1 byte gives 1, 1024 gives 1 and
                // 1025 gives 2.
                lvi.SubItems.Add(((fi.Length + 1023) / 1024).ToString());
                lvi.SubItems.Add(fi.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss"));
                lvi.Tag = fi.FullName;
                lvArchives.Items.Add(lvi);
            }
        }

        private void lvArchives_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The event also fires when the old item is deselected before a new one is selected.
            // With nothing selected, the previous text is left in place.
            if (lvArchives.SelectedItems.Count == 0)
            {
                return;
            }
            // The service may still hold the file open, so it is read with sharing allowed.
            using (FileStream fs = new FileStream((string)lvArchives.SelectedItems[0].Tag, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader sr = new StreamReader(fs))
            {
                txtContent.Text = sr.ReadToEnd();
            }
        }
    }
}
