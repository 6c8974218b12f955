/*
 * Code-behind for a Xamarin.Forms content page whose constructor only loads its XAML-defined
 * layout.
 */
using Xamarin.Forms;

namespace dranonix
{
	public partial class MainPage : ContentPage
	{
		public MainPage()
		{
			InitializeComponent();
		}
	}
}
