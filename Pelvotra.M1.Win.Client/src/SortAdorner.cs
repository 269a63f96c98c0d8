/*
 * Draws a black triangle near the right edge of the adorned element, pointing up for ascending and
 * down for descending. Direction is set only in the constructor, so showing the other direction
 * needs a new adorner.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>The arrow drawn on a list view's column header to show the sort direction.</summary>
    public class SortAdorner : Adorner
    {
        /// <summary>
        /// A triangle 7 wide and 4 high with its apex at the top; descGeometry is the same shape
        /// with the apex at the bottom.
        /// </summary>
        private static readonly Geometry ascGeometry = Geometry.Parse("M 0 4 L 3.5 0 L 7 4 Z");
        private static readonly Geometry descGeometry = Geometry.Parse("M 0 0 L 3.5 4 L 7 0 Z");

        public ListSortDirection Direction { get; private set; }

        public SortAdorner(UIElement element, ListSortDirection dir)
            : base(element)
        {
            this.Direction = dir;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (AdornedElement.RenderSize.Width < 20)
                return;
            // Example: a 100 by 24 header puts the arrow's origin at (85, 9.5), 15 in from the
            // right edge and centred vertically.
            TranslateTransform transform = new TranslateTransform(AdornedElement.RenderSize.Width - 15, (AdornedElement.RenderSize.Height - 5) / 2);
            drawingContext.PushTransform(transform);
            drawingContext.DrawGeometry(Brushes.Black, null, Direction == ListSortDirection.Ascending ? ascGeometry : descGeometry);
            // Removes the pushed transform so that anything drawn after this is not shifted.
            drawingContext.Pop();
        }
    }
}
