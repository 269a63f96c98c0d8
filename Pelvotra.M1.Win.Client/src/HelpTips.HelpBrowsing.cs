/*
 * Lists the help folders that sit beside the running assembly as roots of two tree views, one for
 * tips and one for help contents. When a page node is selected in either tree, the page opens in
 * the embedded web view.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Interaction logic for HelpTips.xaml
    /// </summary>
    public partial class HelpTips : Window
    {
        public HelpTips()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Only the immediate subfolders of helps\tips and helps\helpcontents are read here, and
        /// each becomes a root HelpNodeFolder that keeps its DirectoryInfo. GetDirectories throws
        /// if either folder is missing.
        /// </summary>
        private void h_HelpTips_Loaded(object sender, RoutedEventArgs e)
        {
            string _currAssemblyLocation=Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            DirectoryInfo _tipsDI = new DirectoryInfo(_currAssemblyLocation + @"\helps\tips\");

            var _newTipsRoot = new ObservableCollection<HelpNodeFolder>();
            HelpNodeFolder _item;
            foreach (var _dirInfo in _tipsDI.GetDirectories())
            {
                _item = new HelpNodeFolder();
                _item.Name = _dirInfo.Name;
                _item.Info = _dirInfo;
                _newTipsRoot.Add(_item);
            }

            tvTips.ItemsSource = _newTipsRoot;



            DirectoryInfo _HelpDI = new DirectoryInfo(_currAssemblyLocation + @"\helps\helpcontents\");

            var _newHelpRoot = new ObservableCollection<HelpNodeFolder>();
            HelpNodeFolder _node;
            foreach (var _dirInfo in _HelpDI.GetDirectories())
            {
                _node = new HelpNodeFolder();
                _node.Name = _dirInfo.Name;
                _node.Info = _dirInfo;
                _newHelpRoot.Add(_node);
            }

            tvHelp.ItemsSource = _newHelpRoot;
            // The help tree's selection handler is attached here, after its items are set.
            tvHelp.SelectedItemChanged += new RoutedPropertyChangedEventHandler<object>(h_tvHelp_SelectedItemChanged);
        }

        void h_tvHelp_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The exact type match means folder nodes and any subclass of TipsHelpNode do not
            // navigate.
            if (e.NewValue.GetType() == typeof(TipsHelpNode) ) {
                // PhysicalPath must be absolute, because the Uri constructor rejects relative
                // strings.
                Uri _localPath = new Uri(((TipsHelpNode)e.NewValue).PhysicalPath);
                webView.Navigate(_localPath);
            }
        }

        /// <summary>
        /// Uses the same page-navigation logic as the help-tree handler, applied to the tips tree.
        /// </summary>
        void h_tvTips_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (e.NewValue.GetType() == typeof(TipsHelpNode))
            {
                Uri _localPath = new Uri(((TipsHelpNode)e.NewValue).PhysicalPath);
                webView.Navigate(_localPath);
            }
        }

    }
}
