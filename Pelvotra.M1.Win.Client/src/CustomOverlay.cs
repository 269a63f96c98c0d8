/*
 * A WPF user control that shows an image; the parameterless constructor keeps the XAML defaults,
 * while the other constructor puts the given image source into mainSrc.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Timers;
using System.Windows.Threading;
using GMap.NET.WindowsPresentation;
using GMap.NET;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Interaction logic for CustomOverlay.xaml
    /// </summary>
    public partial class CustomOverlay : UserControl
    {


         public CustomOverlay()
        {
           
            InitializeComponent();
        }

         public CustomOverlay(Window win, ImageSource imgsrc,GMapMarker marker)
        {
           
            InitializeComponent();
         
            // This must follow InitializeComponent, because mainSrc is only assigned once the XAML
            // has been loaded.
            mainSrc.Source = imgsrc;

        }
    }
}
