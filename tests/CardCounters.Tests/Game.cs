using System;
using System.IO;
using System.Linq;
using CardCounters.Host;
using Xamarin.Forms;
using Xunit;

// One platform and one database per process
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CardCounters.Tests
{
	/// <summary>
	/// Starts the program as the host does (the stand-in phone, new App(), Play) and plays the
	/// shown MainPage with the host's touches, running the phone's main thread while it waits.
	/// </summary>
	public class Game
	{
		public static Phone phone;
		public App app;
		public MainPage page;

		public Game()
		{
			if (phone == null)
			{
				Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "CardCounters.Tests." + Guid.NewGuid()));
				phone = Phone.Install();
			}
			app = new App();
			phone.Start(app);
			Assert.True(phone.Touch(1));   // Play
			phone.RunFor(100);
			page = (MainPage)phone.ShownPage;
		}

		public string Text(string name)
		{
			return page.FindByName<Label>(name).Text;
		}

		public Label Space(int space)
		{
			return (Label)phone.Touchables()[space - 1];
		}

		public bool Shown(string name)
		{
			return page.FindByName<VisualElement>(name).IsVisible;
		}

		public void Click(string name)
		{
			Assert.True(phone.Touch(phone.Touchables().IndexOf(page.FindByName<Button>(name)) + 1), name + " can't be touched");
		}

		public void WaitUntil(Func<bool> condition, int milliseconds = 6000)
		{
			for (int waited = 0; waited < milliseconds && !condition(); waited += 50)
			{
				phone.RunFor(50);
			}
			Assert.True(condition());
		}

		/// <summary>
		/// Puts the cards on the first spaces still in play and taps those spaces.
		/// </summary>
		public int[] Hand(params string[] cards)
		{
			int[] spaces = Enumerable.Range(1, 30).Where(space => page.gameCardsInPlay[space - 1]).Take(cards.Length).ToArray();
			for (int inx = 0; inx < cards.Length; inx++)
			{
				page.gameCards[spaces[inx] - 1] = cards[inx];
				Assert.True(phone.Touch(spaces[inx]), "space " + spaces[inx] + " can't be touched");
			}
			return spaces;
		}

		/// <summary>
		/// Answers the hand's popup with that button and waits until its cards are gone.
		/// </summary>
		public void Answer(string button)
		{
			WaitUntil(() => Shown("layoutValidCount"));
			Click(button);
			WaitUntil(() => page.drawnCards.Count == 0);
		}

		/// <summary>
		/// Waits until the hand's outcome is shown and its cards are back or gone; a scoring hand
		/// is declined.
		/// </summary>
		public void EndHand()
		{
			WaitUntil(() => Shown("layoutValidCount") || Shown("layoutTimedMessage"));
			if (Shown("layoutValidCount"))
			{
				Click("btnNoDontKeepCards");
			}
			WaitUntil(() => page.drawnCards.Count == 0 && !Shown("layoutTimedMessage"));
		}

		/// <summary>
		/// Keeps seven hands; the end-of-round dialog follows.
		/// </summary>
		public void Round(params string[][] hands)
		{
			foreach (string[] cards in hands)
			{
				Hand(cards);
				Answer("btnYesKeepCards");
			}
			WaitUntil(() => Shown("layoutEndRound"));
		}

		public void Continue()
		{
			Click("btnContinue");
			WaitUntil(() => page.gameCardsInPlay.All(inPlay => inPlay) && !Shown("layoutTimedMessage"));
		}
	}
}
