using System.Windows;

namespace Pelvotra.M1.DatabaseTools
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
	}
}
