using System;
using System.Drawing;
using System.Windows.Forms;

namespace Pelvotra.M1.Win.UI.Controls
{
    /// <summary>
    /// Scroll buttons shown when the tabs do not fit the strip.
    /// </summary>
    public enum TMScrollButtonStyle
    {
        Both
    }

    /// <summary>
    /// Tab control of the manager window: a TabControl whose tab strip is drawn in the active and
    /// inactive colours with its own font, and which raises TabChanged when another tab is selected.
    /// </summary>
    public class TMTabControl : TabControl
    {
        private Color activeColor = Color.White;
        private Color inactiveColor = SystemColors.Window;
        private Color borderColor = SystemColors.ControlDark;
        private Font tabFont = Control.DefaultFont;
        private DockStyle tabDock = DockStyle.Top;

        public event EventHandler TabChanged;

        public TMTabControl()
        {
            DrawMode = TabDrawMode.OwnerDrawFixed;
        }

        public Color ActiveColor
        {
            get { return activeColor; }
            set { activeColor = value; Invalidate(); }
        }

        public Color InactiveColor
        {
            get { return inactiveColor; }
            set { inactiveColor = value; Invalidate(); }
        }

        public Color BorderColor
        {
            get { return borderColor; }
            set { borderColor = value; Invalidate(); }
        }

        public Font TabFont
        {
            get { return tabFont; }
            set { tabFont = value; Invalidate(); }
        }

        public int ImageIndex { get; set; }

        public TMScrollButtonStyle ScrollButtonStyle { get; set; }

        /// <summary>Draws the tab strip itself when set; null leaves the default drawing.</summary>
        public object TabDrawer { get; set; }

        /// <summary>Side of the control that holds the tab strip.</summary>
        public DockStyle TabDock
        {
            get { return tabDock; }
            set
            {
                tabDock = value;
                switch (value)
                {
                    case DockStyle.Bottom: Alignment = TabAlignment.Bottom; break;
                    case DockStyle.Left: Alignment = TabAlignment.Left; break;
                    case DockStyle.Right: Alignment = TabAlignment.Right; break;
                    default: Alignment = TabAlignment.Top; break;
                }
            }
        }

        /// <summary>
        /// The controls of every page get their window with the tab control, not when their page
        /// is first shown, so that work running on other threads can marshal onto any of them.
        /// </summary>
        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            foreach (TabPage page in TabPages)
            {
                CreateHandles(page);
            }
        }

        private static void CreateHandles(Control ctrl)
        {
            IntPtr hWnd = ctrl.Handle;
            foreach (Control child in ctrl.Controls)
            {
                CreateHandles(child);
            }
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            if (TabChanged != null)
            {
                TabChanged(this, e);
            }
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            bool bActive = e.Index == SelectedIndex;
            using (Brush back = new SolidBrush(bActive ? activeColor : inactiveColor))
            using (Pen border = new Pen(borderColor))
            {
                e.Graphics.FillRectangle(back, e.Bounds);
                e.Graphics.DrawRectangle(border, e.Bounds.X, e.Bounds.Y, e.Bounds.Width - 1, e.Bounds.Height - 1);
            }
            TextRenderer.DrawText(e.Graphics, TabPages[e.Index].Text, tabFont, e.Bounds, bActive ? ForeColor : SystemColors.ControlText,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }
    }

    /// <summary>
    /// Page of a TMTabControl.
    /// </summary>
    public class TMTabPage : TabPage
    {
    }
}
