using System.Linq;
using System.Text;
using System.Windows;
using Pelvotra.M1.Core;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// The release notes the about window opens: each release of the release file (read at start-up into
    /// StaticFields.FullRelease), newest first, with its versions, date and notes.
    /// </summary>
    public partial class ReleaseNotes : Window
    {
        public ReleaseNotes()
        {
            InitializeComponent();
        }

        private void h_ReleaseNotes_Loaded(object sender, RoutedEventArgs e)
        {
            StringBuilder sb = new StringBuilder();
            if (StaticFields.FullRelease != null)
            {
                foreach (AppRelease rel in StaticFields.FullRelease.OrderByDescending(r => r.ReleaseDate))
                {
                    sb.AppendLine(rel.ClientVersion + "  (" + rel.ReleaseDate.ToShortDateString() + ")");
                    if (rel.ReleaseInfo != null)
                    {
                        foreach (string sInfo in rel.ReleaseInfo)
                        {
                            sb.AppendLine("  - " + sInfo);
                        }
                    }
                    sb.AppendLine();
                }
            }
            txtReleaseNotes.Text = sb.ToString();
        }
    }
}
