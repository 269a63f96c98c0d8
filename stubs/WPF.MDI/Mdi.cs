// Stand-in for WPF.MDI: a container of child windows and its layouts; called members only.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace WPF.MDI
{
    public enum ThemeType { Luna, Aero }
    public enum MdiLayout { Cascade, TileHorizontal, TileVertical, ArrangeIcons }

    public class MdiChild : ContentControl
    {
        public string Title { get; set; }
        public Point Position { get; set; }
        public MdiContainer Container { get; internal set; }
        public void Close() { Container?.Children.Remove(this); }
    }

    public class MdiContainer : ContentControl
    {
        readonly Canvas canvas = new Canvas();
        MdiLayout layout;
        public ObservableCollection<MdiChild> Children { get; } = new ObservableCollection<MdiChild>();
        /// <summary>
        /// Theme is only stored in this stub; the WPF.MDI container restyles itself and its child
        /// windows to the chosen Luna or Aero look.
        /// </summary>
        public ThemeType Theme { get; set; }

        public MdiContainer()
        {
            Content = canvas;
            Children.CollectionChanged += (s, e) =>
            {
                if (e.OldItems != null) foreach (MdiChild c in e.OldItems) { canvas.Children.Remove(c); c.Container = null; }
                if (e.NewItems != null) foreach (MdiChild c in e.NewItems) { c.Container = this; canvas.Children.Add(c); Canvas.SetLeft(c, c.Position.X); Canvas.SetTop(c, c.Position.Y); }
            };
        }

        public MdiLayout MdiLayout
        {
            get => layout;
            set
            {
                layout = value;
                int n = Children.Count, i = 0;
                if (n == 0) return;
                double w = ActualWidth > 0 ? ActualWidth : 800, h = ActualHeight > 0 ? ActualHeight : 600;
                foreach (var c in Children.ToList())
                {
                    switch (value)
                    {
                        case MdiLayout.TileHorizontal: c.Position = new Point(0, i * h / n); c.Width = w; c.Height = h / n; break;
                        case MdiLayout.TileVertical: c.Position = new Point(i * w / n, 0); c.Width = w / n; c.Height = h; break;
                        // ArrangeIcons falls to the same 25-pixel cascade in this stub; the
                        // library lines minimized children up along the bottom instead.
                        default: c.Position = new Point(i * 25, i * 25); break;
                    }
                    Canvas.SetLeft(c, c.Position.X); Canvas.SetTop(c, c.Position.Y); i++;
                }
            }
        }
    }
}
