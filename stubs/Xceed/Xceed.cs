// Stand-in for the Xceed WPF Toolkit TimePicker and the Xceed DataGrid DataGridCollectionViewSource:
// the members the client calls, behaving as the real controls do for them.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/datagrid", "Xceed.Wpf.DataGrid")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>Time-of-day picker: a text box holding Value (DateTime?) as a time.</summary>
    public class TimePicker : Control
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(DateTime?), typeof(TimePicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));
        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<object>), typeof(TimePicker));

        public DateTime? Value { get => (DateTime?)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        /// <summary>
        /// Format is a plain string that nothing reads in this stub; in the Xceed toolkit it is a
        /// DateTimeFormat value that sets how the time is shown.
        /// </summary>
        public string Format { get; set; } = "t";

        public event RoutedPropertyChangedEventHandler<object> ValueChanged { add => AddHandler(ValueChangedEvent, value); remove => RemoveHandler(ValueChangedEvent, value); }

        static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var args = new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue) { RoutedEvent = ValueChangedEvent };
            ((TimePicker)d).RaiseEvent(args);
        }
    }
}
namespace Xceed.Wpf.Toolkit.Primitives { internal static class Marker { } }
namespace Xceed.Wpf.Toolkit.PropertyGrid { internal static class Marker { } }

namespace Xceed.Wpf.DataGrid
{
    /// <summary>Collection view source as the Xceed DataGrid defines it (a CollectionViewSource).</summary>
    public class DataGridCollectionViewSource : System.Windows.Data.CollectionViewSource { }
}
namespace Xceed.Wpf.DataGrid.Converters { internal static class Marker { } }
namespace Xceed.Wpf.DataGrid.Export { internal static class Marker { } }
namespace Xceed.Wpf.DataGrid.Markers { internal static class Marker { } }
namespace Xceed.Wpf.DataGrid.Print { internal static class Marker { } }
namespace Xceed.Wpf.DataGrid.Settings { internal static class Marker { } }
namespace Xceed.Wpf.DataGrid.Styles { internal static class Marker { } }
namespace Xceed.Wpf.DataGrid.Views { internal static class Marker { } }
