using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SQLite;
using Xamarin.Forms;
using Xunit;

namespace CardCounters.Tests
{
	public class GameTests
	{
		static readonly string[] Hand21 = { "Ac", "Kd", "Qh" };

		/// <summary>
		/// Repeats the same array reference; this is harmless because Hand only reads the card
		/// codes.
		/// </summary>
		static string[][] Repeat(string[] cards, int count)
		{
			return Enumerable.Repeat(cards, count).ToArray();
		}

		[Fact]
		public void Start_ShowsTheDealtBoardAndTheStatus()
		{
			Game game = new Game();

			IEnumerable<int> spaces = Enumerable.Range(1, 30);
			Assert.Equal(spaces.Select(space => space.ToString()), spaces.Select(space => game.Space(space).Text));
			// The 30 dealt codes are all different, and each counter label starts at its rank's
			// count on the board, so the counters sum to 30.
			Assert.Equal(30, game.page.gameCards.Distinct().Count());
			Assert.Equal(new[] { 4, 4, 4 }, new[] { "A", "J", "T" }.Select(rank => game.page.gameCards.Count(card => card.StartsWith(rank))));
			string[] counters = { "txtA", "txtK", "txtQ", "txtJ", "txtT", "txt9", "txt8", "txt7", "txt6", "txt5", "txt4", "txt3", "txt2", "txtJkr" };
			Assert.Equal(30, counters.Sum(name => int.Parse(game.Text(name))));
			Assert.Equal(new[] { "0", "0", "1", "1X" }, new[] { "txtScore", "txtTurns", "txtRound", "txtMult" }.Select(game.Text));
			// Each deal is random
			Assert.NotEqual(game.page.gameCards.OrderBy(card => card), new Game().page.gameCards.OrderBy(card => card));
		}

		[Fact]
		public void TurnCardOver_ShowsTheCardAndItsValueOnce()
		{
			Game game = new Game();

			// Hand taps the space once, and the second touch below taps the turned card again,
			// which must not add it to drawnCards twice.
			int space = game.Hand("9d")[0];
			Assert.True(Game.phone.Touch(space));

			Assert.Equal("9d", game.Space(space).Text);
			Assert.Equal("9", game.Text("txtHandTotal"));
			Assert.Single(game.page.drawnCards);
		}

		[Theory]
		[InlineData("Kc", "Qd", "2h", "Bust: 22")]
		[InlineData("9c", "5d", "2h", "Too Low: 16")]
		public void BustAndTooLow_TurnTheCardsBackAndCountATurn(string card1, string card2, string card3, string title)
		{
			Game game = new Game();

			// With 22 the hand is over 21, and with 16 it is under the lowest paying count in
			// round 1 (17 pays $10), so both end without a popup.
			int[] spaces = game.Hand(card1, card2, card3);
			game.WaitUntil(() => game.Shown("layoutTimedMessage"));
			Assert.Equal(title, game.Text("lblPromptTitle"));
			game.EndHand();

			Assert.Equal(spaces.Select(space => space.ToString()), spaces.Select(space => game.Space(space).Text));
			Assert.Equal("1", game.Text("txtTurns"));
			Assert.Equal(-1, game.page.handHistoryInx);
		}

		[Fact]
		public void KeepHand_AddsItsPayAndTakesItsCardsOutOfPlay()
		{
			Game game = new Game();
			// Takes the first A, J and T from the board; the start test shows four of each are
			// dealt, so each counter drops from 4 to 3.
			string[] cards = new[] { "A", "J", "T" }.Select(rank => game.page.gameCards.First(card => card.StartsWith(rank))).ToArray();
			int[] spaces = cards.Select(card => game.page.gameCards.IndexOf(card) + 1).ToArray();

			foreach (int space in spaces)
			{
				Assert.True(Game.phone.Touch(space));
			}
			game.WaitUntil(() => game.Shown("layoutValidCount"));
			Assert.Equal(new[] { "21", "$100" }, new[] { "txtHandCount", "txtHandValue" }.Select(game.Text));
			Assert.True(game.Shown("btnNoDontKeepCards"));
			game.Answer("btnYesKeepCards");

			Assert.Equal("100", game.Text("txtScore"));
			Assert.Equal("1X - $100", game.Text("lblLine1"));
			Assert.All(spaces, space => Assert.False(game.page.gameCardsInPlay[space - 1] || game.Space(space).IsVisible));
			Assert.Equal(new[] { "3", "3", "3" }, new[] { "txtA", "txtJ", "txtT" }.Select(game.Text));
		}

		[Fact]
		public void DeclineHand_KeepsScoreAndHistoryAndTurnsTheCardsBack()
		{
			Game game = new Game();

			int[] spaces = game.Hand(Hand21);
			game.WaitUntil(() => game.Shown("layoutValidCount"));
			game.Click("btnNoDontKeepCards");
			// A tap before the cards are back draws no fourth card
			Assert.True(Game.phone.Touch(4));
			game.WaitUntil(() => game.page.drawnCards.Count == 0);

			Assert.Equal("4", game.Space(4).Text);
			Assert.Equal("0", game.Text("txtScore"));
			Assert.Equal(-1, game.page.handHistoryInx);
			Assert.Equal("1X - next payout", game.Text("lblLine1"));
			Assert.Equal(spaces.Select(space => space.ToString()), spaces.Select(space => game.Space(space).Text));
			Assert.True(game.page.gameCardsInPlay.All(inPlay => inPlay));
		}

		[Fact]
		public void HandHistory_ShowsTheRoundsPayLinesWithDismissOnly()
		{
			Game game = new Game();

			// Ac and Kd land on spaces 1 and 2, so gameCards[2] below is the next space in play.
			game.Hand("Ac", "Kd");
			game.Click("btnShowHandHistory");

			Assert.True(game.Shown("layoutValidCount"));
			// Round 1 pays only counts 17 to 21; the sixth and seventh pay lines stay empty until
			// later rounds.
			Assert.Equal(new[] { "21 - $100", "20 - $50", "19 - $30", "18 - $20", "17 - $10", "", "" }, Enumerable.Range(1, 7).Select(line => game.Text("lblPay" + line)));
			Assert.False(game.Shown("btnYesKeepCards") || game.Shown("btnNoDontKeepCards"));
			game.Click("btnDismissValidCountDialog");
			Assert.False(game.Shown("layoutValidCount"));
			// A third card drawn right after it stays in the hand and in play
			game.page.gameCards[2] = "Qh";
			Assert.True(Game.phone.Touch(3));
			game.WaitUntil(() => game.Shown("layoutValidCount"));
			Assert.Equal("21", game.Text("txtHandCount"));
			Assert.True(game.page.gameCardsInPlay[2]);
		}

		[Fact]
		public void TurnLimit_WarnsThenRecordsEveryHand()
		{
			Game game = new Game();
			Label txtTurns = game.page.FindByName<Label>("txtTurns");

			// Each declined 21 counts as a turn: turns 1 to 16 leave the counter white, 17 to 21
			// turn it orange, and the 21st also shows the warning.
			for (int hand = 1; hand <= 21; hand++)
			{
				game.Hand(Hand21);
				game.Answer("btnNoDontKeepCards");
				Assert.Equal(hand <= 16 ? Color.White : Color.Orange, txtTurns.TextColor);
				Assert.Equal(hand >= 21, game.Shown("lblSpecialWngMsg"));
			}
			// The 22nd hand busts at 22, yet past the turn limit it is still recorded: history
			// index 0, with a $0 pay line and only a dismiss button.
			game.Hand("Kc", "Qd", "2h");
			game.WaitUntil(() => game.Shown("layoutValidCount"));

			Assert.False(game.Shown("btnYesKeepCards") || game.Shown("btnNoDontKeepCards"));
			Assert.Equal("You get nothing for this hand.", game.Text("lblValidCountPrompt"));
			Assert.Equal(0, game.page.handHistoryInx);
			Assert.Equal("1X - $0", game.Text("lblLine1"));
			game.Answer("btnDismissValidCountDialog");
		}

		[Fact]
		public void EndOfRound_ShowsTheRoundScoreAndContinueDealsRoundTwo()
		{
			Game game = new Game();

			game.Round(Repeat(Hand21, 7));

			// 100 + 100 + 200 + 100 + 100 + 200 + 300 = 1100, from the multipliers of the seven
			// pay lines below.
			Assert.Equal("1100", game.Text("txtRound1Score"));
			Assert.Equal(new[] { "1X - $100", "1X - $100", "2X - $200", "1X - $100", "1X - $100", "2X - $200", "3X - $300" }, Enumerable.Range(1, 7).Select(line => game.Text("lblLine" + line)));
			game.Continue();
			Assert.Equal("2", game.Text("txtRound"));
			// Round 2 deals exactly one card whose code starts with "0", namely "0b", and adds a
			// pay line for 16.
			Assert.Equal(new[] { "0b" }, game.page.gameCards.Where(card => card.StartsWith("0")));
			Assert.Equal("16 - $10", game.Text("lblPay6"));
			game.Hand("9c", "5d", "2h");
			game.WaitUntil(() => game.Shown("layoutValidCount"));
			Assert.Equal("$10", game.Text("txtHandValue"));
			game.Answer("btnNoDontKeepCards");
		}

		/// <summary>
		/// Rounds 1 and 2 of 21s, round 3 a 15 then 21s: 1100 + 1375 + 1510 of 4125. Beforehand the
		/// score history holds 15 rows.
		/// </summary>
		static Game PlayGame()
		{
			Game game = new Game();
			SQLiteConnection db = game.page.dbconn;
			// Fifteen old rows fill the history, so saving this game must drop the oldest, "old
			// 1", and keep the count at 15.
			db.DeleteAll<ScoreHistory>();
			for (int row = 1; row <= 15; row++)
			{
				db.Insert(new ScoreHistory { GameDate = "old " + row });
			}

			game.Round(Repeat(Hand21, 7));
			game.Continue();
			game.Round(Repeat(Hand21, 7));
			game.Continue();
			// The first hand of round 3 is 9 + 6 + 0b, kept for 15. The rounds score 1100 + 1375 +
			// 1510 = 3985 of 4125, about 96.6 percent, which the message shows as 97 and the
			// history row stores as 96.
			game.Round(new[] { new[] { "9c", "6d", "0b" } }.Concat(Repeat(Hand21, 6)).ToArray());

			Assert.Equal("That's game!\nHere's your final score!", game.Text("lblMsg"));
			Assert.StartsWith("You earned 97% of the possible chips.", game.Text("lblMsg2"));
			Assert.Equal("3985", game.Text("txtTotalScore"));
			List<ScoreHistory> rows = db.Table<ScoreHistory>().ToList();
			Assert.Equal(15, rows.Count);
			Assert.DoesNotContain(rows, row => row.GameDate == "old 1");
			Assert.Equal(new[] { 3985, 96 }, new[] { rows.Last().FinalScore, rows.Last().Percent });
			return game;
		}

		[Fact]
		public void EndOfGame_PlayAgainStartsRoundOneAtZero()
		{
			Game game = PlayGame();

			Assert.Equal("Play Again", game.page.FindByName<Button>("btnContinue").Text);
			game.Continue();

			Assert.Equal(new[] { "0", "1" }, new[] { "txtScore", "txtRound" }.Select(game.Text));
			Assert.Equal("", game.Text("lblPay6"));
		}

		[Fact]
		public void EndOfGame_BackToMenuShowsTheMenuAndPlaysTheTheme()
		{
			Game game = PlayGame();
			// The host AudioPlayer prints each sound to the console, so capturing Console.Out
			// shows which sounds were played. The finally block restores the console for the tests
			// that follow.
			TextWriter console = Console.Out;
			StringWriter sounds = new StringWriter();

			Console.SetOut(sounds);
			try
			{
				game.Click("btnBackToMenu");
				// Runs the queue long enough for the modal pop and the menu's Appearing to take
				// effect before the shown page is compared.
				Game.phone.RunFor(200);
			}
			finally
			{
				Console.SetOut(console);
			}

			Assert.Same(game.app.MainPage, Game.phone.ShownPage);
			Assert.Contains("sound: maintheme.mp3", sounds.ToString());
		}

		[Fact]
		public void SavedState_HoldsScoreTurnsAndHandAfterAKeptHand()
		{
			Game game = new Game();

			game.Hand(Hand21);
			game.Answer("btnYesKeepCards");

			TableQuery<LocalData> localData = game.page.dbconn.Table<LocalData>();
			// One kept 21 gives score 100, one turn, and history index 0 in the LocalData rows,
			// each key stored once.
			Assert.Equal(new[] { "100", "1", "0" }, new[] { "score", "turns", "handHistoryInx" }.Select(key => localData.Where(row => row.Key == key).Single().Value));
		}

		[Theory]
		[InlineData("Ac", "Ad", "9h", "21")]
		[InlineData("Ac", "Ad", "Ah", "13")]
		[InlineData("Ac", "Kd", "Qh", "21")]
		[InlineData("Ac", "5d", "5h", "21")]
		[InlineData("Ac", "5d", "9h", "15")]
		[InlineData("0b", "Kd", "Qh", "20")]
		public void HandCount_AcesAndJokers(string card1, string card2, string card3, string count)
		{
			Game game = new Game();

			game.Hand(card1, card2, card3);

			Assert.Equal(count, game.Text("txtHandTotal"));
			// EndHand declines or waits out whatever outcome the count led to, so the page is left
			// without a pending popup.
			game.EndHand();
		}
	}
}
