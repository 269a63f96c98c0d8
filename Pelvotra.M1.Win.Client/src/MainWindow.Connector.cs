namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// The IComponentConnector/IStyleConnector members MainWindow declares. Its layout is built in code
    /// (MainWindow.Layout.cs), which wires its own handlers, so no compiled markup hands connection ids here.
    /// </summary>
    public partial class MainWindow
    {
        void System.Windows.Markup.IComponentConnector.InitializeComponent()
        {
            InitializeComponent();
        }

        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
        }

        void System.Windows.Markup.IStyleConnector.Connect(int connectionId, object target)
        {
        }
    }
}
