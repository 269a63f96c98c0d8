// Stand-in for the WPF Toolkit: AutoCompleteBox (assembly System.Windows.Controls.Input.Toolkit) and the
// DataVisualization Chart/ColumnSeries the client builds in code; called members only.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace System.Windows.Controls
{
    public class PopulatingEventArgs : RoutedEventArgs
    {
        public PopulatingEventArgs(string parameter) { Parameter = parameter; }
        public string Parameter { get; private set; }
        public bool Cancel { get; set; }
    }
    public delegate void PopulatingEventHandler(object sender, PopulatingEventArgs e);

    /// <summary>Text box with a suggestion list: raises Populating as the text changes.</summary>
    public class AutoCompleteBox : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(AutoCompleteBox),
            new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((AutoCompleteBox)d).OnTextChanged()));
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(AutoCompleteBox),
            new PropertyMetadata(null, (d, e) => ((AutoCompleteBox)d).SelectionChanged?.Invoke(d, new SelectionChangedEventArgs(System.Windows.Controls.Primitives.Selector.SelectionChangedEvent,
                e.OldValue == null ? new object[0] : new[] { e.OldValue }, e.NewValue == null ? new object[0] : new[] { e.NewValue }))));

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public IEnumerable ItemsSource { get; set; }
        public string ValueMemberPath { get; set; }
        public int MinimumPrefixLength { get; set; } = 1;
        public bool IsDropDownOpen { get; set; }

        public event PopulatingEventHandler Populating;
        public event SelectionChangedEventHandler SelectionChanged;

        void OnTextChanged()
        {
            string t = Text ?? "";
            if (t.Length < MinimumPrefixLength) return;
            var e = new PopulatingEventArgs(t);
            Populating?.Invoke(this, e);
            if (!e.Cancel) PopulateComplete();
        }

        /// <summary>
        /// This stub opens the drop-down whenever ItemsSource has any item, with no popup shown and
        /// no filtering; the toolkit's box filters the items against Text before it shows them.
        /// </summary>
        public void PopulateComplete() { IsDropDownOpen = ItemsSource != null && ItemsSource.GetEnumerator().MoveNext(); }
    }
}

namespace System.Windows.Controls.DataVisualization.Charting
{
    public class ColumnSeries : Control
    {
        public IEnumerable ItemsSource { get; set; }
        public ObservableCollection<object> LegendItems { get; } = new ObservableCollection<object>();
        public string IndependentValuePath { get; set; }
        public string DependentValuePath { get; set; }
        public object Title { get; set; }
    }

    public class Chart : Control
    {
        public object Title { get; set; }
        /// <summary>
        /// Series holds only ColumnSeries in this stub and nothing is drawn; the toolkit's Chart
        /// takes any ISeries and renders it.
        /// </summary>
        public Collection<ColumnSeries> Series { get; } = new Collection<ColumnSeries>();
    }
}
namespace System.Windows.Controls.DataVisualization { internal static class Marker { } }
namespace System.Windows.Controls.DataVisualization.Charting.Primitives { internal static class Marker { } }
namespace System.Windows.Controls.DataVisualization.Charting.Themes { internal static class Marker { } }
namespace System.Windows.Controls.DataVisualization.Toolkit { internal static class Marker { } }
