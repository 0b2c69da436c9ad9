// Stands in for the phone platform: starts the App as a phone would, prints the shown page as
// text whenever it changes, and takes a typed number as a touch of that view.
using System;
using System.Threading;

namespace CardCounters.Host
{
	public static class Program
	{
		public static void Main()
		{
			Phone phone = Phone.Install();
			phone.Start(new App());
			bool inputEnded = false;
			Thread touchThread = new Thread(() =>
			{
				string line;
				while ((line = Console.ReadLine()) != null)
				{
					string typed = line.Trim();
					phone.BeginInvokeOnMainThread(() =>
					{
						if (!int.TryParse(typed, out int number) || !phone.Touch(number))
						{
							Console.WriteLine("Type the number shown before a space or a button, as in [7], then Enter.");
						}
					});
				}
				phone.BeginInvokeOnMainThread(() => inputEnded = true);
			});
			touchThread.IsBackground = true;
			touchThread.Start();

			string shownScreen = string.Empty;
			while (!inputEnded)
			{
				phone.RunFor(100);
				string screen = phone.Screen();
				if (screen != shownScreen)
				{
					Console.WriteLine("------------------------------");
					Console.WriteLine(screen);
					shownScreen = screen;
				}
			}
		}
	}
}
