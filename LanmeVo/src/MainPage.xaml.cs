/*
 * A XAML-loaded main page whose code only sets its background to the list-header colour.
 */
using Xamarin.Forms;

namespace LanmeVo
{
	public partial class MainPage : ContentPage
	{
		public MainPage()
		{
			InitializeComponent();

            BackgroundColor = cl_globals.cp_c_list_header;


        }

    }
}
