using Xamarin.Forms;

namespace CardCounters
{
	/// <summary>
	/// The start: a menu whose Play button shows the game page modally, so that the game's
	/// PopModalAsync returns to the menu.
	/// </summary>
	public class App : Application
	{
		public App()
		{
			Button btnPlay = new Button { Text = "Play" };
			btnPlay.Clicked += async (s, e) => await MainPage.Navigation.PushModalAsync(new MainPage());
			MainPage = new ContentPage { Content = btnPlay };
		}
	}
}
