/*
 * Dialog for three map settings: a local tiles folder, a base map provider and whether to show the
 * base map. The caller sets the properties before showing it. Loaded copies them into the controls
 * and fills the combo box. OK copies the control values back, storing the chosen provider as its
 * Id string, and closes with a true result for the caller to read.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Pelvotra.M1.Win.Client
{
	/// <summary>
	/// Interaction logic for CustomLocalMapTilesSettings.xaml
	/// </summary>
	public partial class CustomLocalMapTilesSettings : Window
	{
		private string sMapFolder = string.Empty;
		private string sBaseMap = string.Empty;
		private bool bShowBaseMap = true;

		public CustomLocalMapTilesSettings()
		{
			InitializeComponent();
		}

		public string MapTilesFolder
		{
			get { return sMapFolder; }
			set { sMapFolder = value; }
		}

		public string BaseMap
		{
			get { return sBaseMap; }
			set { sBaseMap = value; }
		}

		public bool ShowBaseMap
		{
			get { return bShowBaseMap; }
			set { bShowBaseMap = value; }
		}
		private void h_CustomLocalMapTilesSettings_Loaded(object sender, RoutedEventArgs e)
		{
			txtMapTilesFolder.Text = sMapFolder;

			// Only providers whose exact runtime type is one of these five are offered, because
			// GetType compares exact types and excludes subclasses.
			cboBaseMap.ItemsSource = GMap.NET.MapProviders.GMapProviders.List.Where(t =>
				t.GetType() == typeof(GMap.NET.MapProviders.OpenStreetMapProvider) ||
				t.GetType() == typeof(GMap.NET.MapProviders.GoogleMapProvider) ||
				t.GetType() == typeof(GMap.NET.MapProviders.OviMapProvider) ||
				t.GetType() == typeof(GMap.NET.MapProviders.GoogleSatelliteMapProvider) ||
				t.GetType() == typeof(GMap.NET.MapProviders.GoogleHybridMapProvider));

			// Preselects the configured base provider, or the current map provider when none is
			// set.
			if (StaticFields.MapBaseProvider != null)
				cboBaseMap.SelectedItem = StaticFields.MapBaseProvider;
			else
				cboBaseMap.SelectedItem = StaticFields.MapProvider;

			chkShowBaseMap.IsChecked = bShowBaseMap;

		}

		private void h_btnOk_Click(object sender, RoutedEventArgs e)
		{
			sMapFolder = txtMapTilesFolder.Text;
			// SelectedItem is cast to GMapProvider, so a selection is expected when OK is pressed.
			sBaseMap = ((GMap.NET.MapProviders.GMapProvider)cboBaseMap.SelectedItem).Id.ToString();
			bShowBaseMap = chkShowBaseMap.IsChecked.Value;
			DialogResult = true;
			Close();
		}

		private void h_btnBrowseFolder_Click(object sender, RoutedEventArgs e)
		{
			System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();

			// The browser opens at the current folder only when the text box is not empty.
			if (txtMapTilesFolder.Text.Length > 0)
				fbd.SelectedPath = txtMapTilesFolder.Text.ToString();

			// Cancelling the browser leaves the folder text unchanged.
			if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				txtMapTilesFolder.Text = fbd.SelectedPath;
			}
		}
	}
}
