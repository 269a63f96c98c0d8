/*
 * A WPF user control that draws one GMap.NET map marker: an image, a name label, a details text
 * block and a pointer triangle, tied to the GMapMarker that hosts it. The constructors load the
 * image, wire the load, unload, size and mouse events, and set the info panel's starting
 * visibility. Hovering shows or hides the info panel when EnableMouseOverInfo is set, and raises
 * the host marker's ZIndex. Size changes shift the host marker's Offset so the control is anchored
 * by its bottom centre. The selection and blink flags together start or stop the "ImageAnimation"
 * storyboard, and SwapImage rebuilds the image from stored path strings.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Media.Effects;
using GMap.NET.WindowsPresentation;


namespace Pelvotra.M1.Win.Client
{
	/// <summary>
	/// Interaction logic for CustomMarker.xaml
	/// </summary>
	public partial class CustomMarker : UserControl
	{
		/// <summary>
		/// Created by every constructor and set to null by the Unloaded handler.
		/// </summary>
		private System.Windows.Controls.Primitives.Popup ctrlPopup;
		private System.Windows.Controls.Label lblInPopup;
		/// <summary>
		/// Host marker whose ZIndex and Offset the mouse-enter and size handlers change; after
		/// unload it is null and those handlers skip it.
		/// </summary>
		private GMapMarker objGMapMarker;
		private Window objWindow;

		private bool bIsSelected;
		private bool bIsReportSelectedHighlight;
		private bool bEnableMouseOverInfo = true;

		private int nIdOwner;
		private bool bIsStartMarker;
		private bool bIsEndMarker;

		private bool bIsAnAsset;

		/// <summary>
		/// Defaults to true, so the constructors' IsDeviceSelected = true makes a new marker blink
		/// if the storyboard resource exists.
		/// </summary>
		private bool bBlinkSelected = true;

		private Color crayBackgroundlabel = Colors.Red;
		private Color crayForegroundlabel = Colors.White;

		private ImageSource imgSrcPrimary;
		private ImageSource imgSrcSecondary;
		/// <summary>
		/// Path strings used by SwapImage; they may hold a bare absolute path or an already
		/// prefixed pack URI.
		/// </summary>
		private string sSrcSecondary;
		private string sSrcPrimary;
		/// <summary>
		/// While true, the Loaded handler leaves the visibility chosen by the constructor.
		/// </summary>
		private bool bShowInfoOnLoad = true;
		
		public int DeviceIdOwner
		{
			get
			{
				return nIdOwner;
			}
			set
			{
				nIdOwner = value;
			}
		}

		public bool ShowInfoOnLoad
		{
			get
			{
				return bShowInfoOnLoad;
			}
			set
			{
				bShowInfoOnLoad = value;
			}
		}

		public bool BlinkSelected
		{
			get
			{
				return bBlinkSelected;
			}
			set
			{
				bBlinkSelected = value;
				
				// TryFindResource returns null when the resource is missing, so each branch checks
				// sb; the animation runs only when the marker is selected and blinking is on,
				// otherwise it stops.
				Storyboard sb = (Storyboard) this.TryFindResource("ImageAnimation");
				
				if (bIsSelected && bBlinkSelected)
				{
					if (sb != null)
					{
						sb.Begin();
					}
				}
				else
				{
					if (sb != null)
					{
						sb.Stop();
					}
				}
			}
		}

		public bool IsDeviceSelected
		{
			get
			{
				return bIsSelected;
			}
			set
			{
				bIsSelected = value;

				// Same rule as BlinkSelected: selected with blinking off, or unselected, both stop
				// the storyboard.
				Storyboard sb = (Storyboard) this.TryFindResource("ImageAnimation");

				if (value)
				{
					if (bBlinkSelected)
					{
						if (sb != null)
						{
							sb.Begin();
						}
					}
					else
					{
						if (sb != null)
						{
							sb.Stop();
						}
					}
				}
				else
				{
					if (sb != null)
					{
						sb.Stop();
					}
				}
			}
		}

		public bool IsAsset
		{
			get
			{
				return bIsAnAsset;
			}
			set
			{
				bIsAnAsset = value;	
			}
		}

		public bool ReportSelectedHighlight
		{
			get
			{
				return bIsReportSelectedHighlight;
			}
			set
			{
				bIsReportSelectedHighlight = value;

				// A one-unit border marks the highlighted marker; zero removes it.
				if (bIsReportSelectedHighlight)
				{
					imgBorder.BorderThickness = new Thickness(1);
				}
				else
				{
					imgBorder.BorderThickness = new Thickness(0);
				}
			}
		}

		public bool IsStartMarker
		{
			get
			{
				return bIsStartMarker;
			}
			set
			{
				bIsStartMarker = value;
			}
		}

		public bool IsEndMarker
		{
			get
			{
				return bIsEndMarker;
			}
			set
			{
				bIsEndMarker = value;
			}
		}

		public bool EnableMouseOverInfo
		{
			get
			{
				return bEnableMouseOverInfo;
			}
			set
			{
				bEnableMouseOverInfo = value;
			}
		}

		public ImageSource PrimaryImageSource
		{
			get
			{
				return imgSrcPrimary;
			}
			set
			{
				imgSrcPrimary = value;
			}
		}

		public ImageSource SecondaryImageSource
		{
			get
			{
				return imgSrcSecondary;
			}
			set
			{
				imgSrcSecondary = value;
				// The value must be a BitmapImage with a UriSource; its absolute path is what
				// SwapImage(false) later reloads.
				sSrcSecondary = ((BitmapImage) value).UriSource.AbsolutePath;
			}
		}

		public string SecondaryImageSourcePath
		{
			get
			{
				return sSrcSecondary;
			}
			set
			{
				sSrcSecondary = value;
			}
		}	
	
		/// <summary>
		/// Reads the label's state directly, so it reflects any change made to lblName elsewhere.
		/// </summary>
		public bool ShowName
		{
			get
			{
				if (lblName.Visibility == Visibility.Visible)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			set
			{
				if (value)
				{
					lblName.Visibility = Visibility.Visible;
				}
				else
				{
					// Hidden keeps the label's layout space, so the control's size and the marker
					// offset stay the same.
					lblName.Visibility = Visibility.Hidden;
				}
			}
		}			
		
		#region Constructors

		/// <summary>
		/// src must be a full URI string; it is also kept as sSrcPrimary for SwapImage(true).
		/// </summary>
		public CustomMarker(string src, GMapMarker marker, string sName, string sText, bool bShowInfo, bool bIsAsset)
		{
			sSrcPrimary = src;
			ImageSource source = new BitmapImage(new System.Uri(src));
			InitializeComponent();
			this.objGMapMarker = marker;
			this.ctrlPopup = new System.Windows.Controls.Primitives.Popup();
			this.lblInPopup = new System.Windows.Controls.Label();
			// Set after InitializeComponent so the storyboard lookup can find the control's
			// resources.
			IsDeviceSelected = true;
			this.bIsAnAsset = bIsAsset;
			this.Unloaded += new RoutedEventHandler(h_CustomMarker_Unloaded);
			this.Loaded += new RoutedEventHandler(h_CustomMarker_Loaded);
			this.SizeChanged += new SizeChangedEventHandler(h_CustomMarker_SizeChanged);
			this.MouseEnter += new MouseEventHandler(h_CustomMarker_MouseEnter);
			this.MouseLeave += new MouseEventHandler(h_CustomMarker_MouseLeave);
			// The pointer is wired too, so moving over it keeps the info shown.
			this.triPointer.MouseEnter +=new MouseEventHandler(h_CustomMarker_MouseEnter);
			this.triPointer.MouseLeave +=new MouseEventHandler(h_CustomMarker_MouseLeave);

			this.lblName.Text = sName;
			this.txtDetails1.Text = sText;
			this.imgSource.Source = source;
			this.imgSrcPrimary = source;

			if (bShowInfo)
			{
				this.ShowInfo();
			}
			else
			{
				this.HideInfo();
			}
		}

		public CustomMarker(Window win, System.Windows.Media.ImageSource imgsrc, GMapMarker marker, string sName, string sText, bool bShowInfo, bool bIsAsset)
		{
			InitializeComponent();

			// Only the path part is stored; SwapImage puts the site-of-origin prefix back before
			// reloading.
			sSrcPrimary = ((BitmapImage) imgsrc).UriSource.AbsolutePath;
			this.objGMapMarker = marker;
			this.objWindow = win;
			this.ctrlPopup = new System.Windows.Controls.Primitives.Popup();
			this.lblInPopup = new System.Windows.Controls.Label();
			IsDeviceSelected = true;
			this.bIsAnAsset = bIsAsset;
			this.Unloaded += new RoutedEventHandler(h_CustomMarker_Unloaded);

			this.Loaded += new RoutedEventHandler(h_CustomMarker_Loaded);
			this.SizeChanged += new SizeChangedEventHandler(h_CustomMarker_SizeChanged);
			this.MouseEnter += new MouseEventHandler(h_CustomMarker_MouseEnter);
			this.MouseLeave += new MouseEventHandler(h_CustomMarker_MouseLeave);
			this.triPointer.MouseEnter +=new MouseEventHandler(h_CustomMarker_MouseEnter);
			this.triPointer.MouseLeave +=new MouseEventHandler(h_CustomMarker_MouseLeave);

			this.lblName.Text = sName;
			this.txtDetails1.Text = sText;
			this.imgSource.Source = imgsrc;
			this.imgSrcPrimary = imgsrc;

			if (bShowInfo)
			{
				this.ShowInfo();
			}
			else
			{
				this.HideInfo();
			}
		}

		public void SetSize(int height, int width)
		{
			this.imgSource.Height = height;
			this.imgSource.Width = width;
		}


		/// <summary>
		/// Start/end variant: it shows extra label text and does not set the asset flag; only the
		/// control's own mouse events are wired here.
		/// </summary>
		public CustomMarker(Window win, System.Windows.Media.ImageSource imgsrc, GMapMarker marker, string sName, string sText, string sStartEndText, bool bIsStart, bool bIsEnd, bool bShowInfo)
		{
			InitializeComponent();
			this.objGMapMarker = marker;
			this.objWindow = win;
			this.ctrlPopup = new System.Windows.Controls.Primitives.Popup();
			this.lblInPopup = new System.Windows.Controls.Label();
			IsDeviceSelected = true;
			this.Unloaded += new RoutedEventHandler(h_CustomMarker_Unloaded);
			this.Loaded += new RoutedEventHandler(h_CustomMarker_Loaded);
			this.SizeChanged += new SizeChangedEventHandler(h_CustomMarker_SizeChanged);
			this.MouseEnter += new MouseEventHandler(h_CustomMarker_MouseEnter);
			this.MouseLeave += new MouseEventHandler(h_CustomMarker_MouseLeave);

			this.lblName.Text = sName;
			this.txtDetails1.Text = sText;
			this.imgSource.Source = imgsrc;
			this.imgSrcPrimary = imgsrc;
			this.sSrcPrimary = ((BitmapImage)imgsrc).UriSource.AbsolutePath;

			this.bIsEndMarker = bIsEnd;
			this.bIsStartMarker = bIsStart;

			this.lblStartEnd.Content = sStartEndText;

			// End markers get red label text; any other marker, start included, gets green.
			if (bIsEndMarker)
			{
				lblStartEnd.Foreground = new SolidColorBrush(Colors.Red);
			}
			else
			{
				lblStartEnd.Foreground = new SolidColorBrush(Colors.Green);
			}

			if (bShowInfo)
			{
				this.ShowInfo();
			}
			else
			{
				this.HideInfo();
			}
		}
		#endregion

		#region Event Handlers

		/// <summary>
		/// With mouse-over info disabled, leaving the marker keeps the panel as it is.
		/// </summary>
		private void h_CustomMarker_MouseLeave(object sender, MouseEventArgs e)
		{
			if (bEnableMouseOverInfo)
			{
				this.HideInfo();
			}
		}

		private void h_CustomMarker_MouseEnter(object sender, MouseEventArgs e)
		{
			if (bEnableMouseOverInfo)
			{
				this.ShowInfo();
			}

			// The ZIndex is raised whether or not the info is shown, and MouseLeave does not lower
			// it.
			if (this.objGMapMarker != null)
			{
				this.objGMapMarker.ZIndex = 1;
			}
		}

		/// <summary>
		/// Returns early when the host marker is gone after unload or no arguments are given.
		/// </summary>
		private void h_CustomMarker_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (this.objGMapMarker != null && e != null)
			{
				Size size = e.NewSize;
			}
			else
			{
				return;
			}

			// For example a 40 by 60 control gets Offset (-20, -60), so its bottom centre sits on
			// the marker's position.
			this.objGMapMarker.Offset = new Point(-e.NewSize.Width / 2, -e.NewSize.Height);
		}

		/// <summary>
		/// Hides the info once loaded when ShowInfoOnLoad is false, overriding a constructor's
		/// bShowInfo = true.
		/// </summary>
		private void h_CustomMarker_Loaded(object sender, RoutedEventArgs e)
		{
			if (bShowInfoOnLoad)
			{
				return;
			}
			else
			{
				HideInfo();
			}
		}

		private void h_CustomMarker_Unloaded(object sender, RoutedEventArgs e)
		{
			// Detaches itself and drops references so later events see a null marker and skip
			// marker updates.
			this.Unloaded -= new RoutedEventHandler(h_CustomMarker_Unloaded);
			this.ctrlPopup = null;
			this.lblInPopup = null;
			this.objGMapMarker = null;
			this.objWindow = null;
		}
		#endregion

		public void ShowInfo()
		{
			// Turning clipping off lets the panel draw outside the container's bounds.
			this.popcontainer.ClipToBounds = false;
			this.triPointer.Visibility = Visibility.Visible;
			this.popcontainer.Visibility = Visibility.Visible;
		}

		public void HideInfo()
		{
			this.triPointer.Visibility = Visibility.Hidden;
			this.popcontainer.Visibility = Visibility.Hidden;
		}

		/// <summary>
		/// Requires the chosen path to be set; for the secondary image that means
		/// SecondaryImageSource or SecondaryImageSourcePath.
		/// </summary>
		public void SwapImage(bool bPrimary)
		{
			if (bPrimary)
			{
				if (!sSrcPrimary.ToLower().StartsWith("pack://siteoforigin:,,,"))
				{
					sSrcPrimary = "pack://siteoforigin:,,," + sSrcPrimary;
				}
				this.imgSource.Source = new BitmapImage(new System.Uri(sSrcPrimary));
			}
			else
			{
				if (!sSrcSecondary.ToLower().StartsWith("pack://siteoforigin:,,,"))
				{
					sSrcSecondary = "pack://siteoforigin:,,," + sSrcSecondary;
				}
				this.imgSource.Source = new BitmapImage(new System.Uri(sSrcSecondary));
			}
		}
	}
}
