/*
 * Runs one card game page: 30 face-down cards on a 6x5 board, from which the player reveals three
 * at a time, aiming for a total the round's pay schedule rewards, over three rounds of seven
 * scored hands. Taps fill drawnCards; after the third, EvaluateDraw scores the hand and starts a
 * one-shot timer. Its tick, posted to the UI thread, shows a bust, too-low or keep popup, and
 * another timer then turns the cards back or removes them. Fields such as turns, handHistoryInx,
 * score and round are shared by all these steps, while a SQLite key/value table carries round,
 * turn and score values between rounds and page appearances.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Xamarin.Forms;
using SQLite;

namespace CardCounters
{
	public partial class MainPage : ContentPage
	{
		// values for round 1
		// 21 = $100
		// 20 = $50
		// 19 = $30
		// 18 = $20
		// 17 = $10

		public List<string> gameCards = new List<string>(30);
		/// <summary>
		/// Parallel to gameCards by index: true while that board space still holds a card.
		/// RemoveSpaceFromPlay sets it false, and taps on a false space return early.
		/// </summary>
		public List<bool> gameCardsInPlay = new List<bool>(30);
		public List<bool> gameCardShowing = new List<bool>(30);
		/// <summary>
		/// Fourteen rank tallies in the order A, K, Q, J, T, 9 down to 2, then 0 for jokers.
		/// CountCardsLeft indexes it by position in the string "AKQJT987654320", so the two orders
		/// must match.
		/// </summary>
		public List<CardCounterInfo> listCardCounter = new List<CardCounterInfo>(14);
		/// <summary>
		/// Rebuilt by CountCardsLeft with every rank and its count, e.g. "A [4]   K [2]   ",
		/// alongside the per-rank labels.
		/// </summary>
		public string strCardCounterInfo = string.Empty;
		/// <summary>
		/// The cards of the hand being drawn, in tap order, holding at most three. Each entry's
		/// index is its board space index, so the card can later be turned back or removed.
		/// </summary>
		public List<CardValueInfo> drawnCards = new List<CardValueInfo>(3);
		/// <summary>
		/// Total-to-dollar rows for the current round, rebuilt by CreatePaySchedule and used to
		/// fill the pay labels in the valid-count popup.
		/// </summary>
		public List<PayScheduleInfo> paySchedule = new List<PayScheduleInfo>();
		/// <summary>
		/// Seven scoring slots per round with fixed multipliers; amounts are filled in as hands are
		/// kept, busted or forced.
		/// </summary>
		public List<HandHistoryInfo> handHistory = new List<HandHistoryInfo>();
		/// <summary>
		/// Index of the last recorded slot: -1 before any hand, and maxHandHistoryInx (6) once all
		/// seven are recorded, which is when the end-of-round action is queued.
		/// </summary>
		public int handHistoryInx = -1;
		/// <summary>
		/// Opened by SetupSqlite; GetData, SetData, RemoveData and AddScoreToHistory all go through
		/// it.
		/// </summary>
		public SQLiteConnection dbconn;
		/// <summary>
		/// Shuffled source of the random cards that fill the board beyond the fixed aces, jacks,
		/// tens and jokers.
		/// </summary>
		public PlayingCards deck1;

		//===========================================================
		// SETTINGS: Game Rules and Settings
		//===========================================================

		private int minValuePerRound = 17;
		/// <summary>
		/// Current round, 1 to 3. It selects the pay schedule, how many jokers are dealt, and which
		/// stored round score is written at round end.
		/// </summary>
		private int round = 1;
		/// <summary>
		/// Regular turns per round. Once turns reaches this, each further hand is scored
		/// automatically and taken, until all seven slots are filled.
		/// </summary>
		private int turnsPerRound = 21;
		/// <summary>
		/// Last valid handHistory index, so a round has seven slots (0 to 6).
		/// </summary>
		private int maxHandHistoryInx = 6;
		/// <summary>
		/// Height given to stkTimedMessage on the turn that reaches the limit, to fit the longer
		/// warning; ResetForNewRound puts it back to 130.
		/// </summary>
		private int overLimitMsgHeight = 190;
		private string outOfRegTurnsMsg = string.Empty;
		private int handMultiplier = 1;
		/// <summary>
		/// Font size for a revealed card; faceDownFontSize is used for the space number shown while
		/// a card is hidden.
		/// </summary>
		private int cardFontSize = 32;
		private int faceDownFontSize = 24;

		private string chatterText = string.Empty;
		/// <summary>
		/// Font family names passed to SetCustomFont, which turns each into the font id its
		/// platform expects.
		/// </summary>
		private string GlobalTitleFontName = "Antonio";
		private string GlobalTextFontName = "Life Savers";
		private string GlobalNumbersFontName = "Matrix3x5";
		private string GlobalCardFontName = "CardCountersVert";

		// deferred actions
		private int _deferredActionIndex;
		/// <summary>
		/// _deferredActionIndex holds the code the next DeferredActionTick runs; the handle only
		/// keeps the timer so it can be disposed. Each handle below pairs with one of the one-shot
		/// timers started in this class.
		/// </summary>
		DeferredActionHandle deferredActionHandle;
		private int _turnCardsBackOverIndex;
		TurnCardsBackOverHandle turnCardsBackOverHandle;
		TimedMsgHandle timedMsgHandle;
		ValidCountHandle validCountHandle;
		WaitMsgHandle waitMsgHandle;

		/// <summary>
		/// Last page size seen by MainPage_SizeChanged; the popups are centered from these values.
		/// </summary>
		double dblPageWidth;
		double dblPageHeight;

		// designer variables
		int gRow;
		/// <summary>
		/// Row and column written by SpaceNumToRC.
		/// </summary>
		int gColumn;

		/// <summary>
		/// Zero-based space index of the last tapped card (space number minus 1), together with its
		/// row and column.
		/// </summary>
		int gTappedSpaceInx;
		int gTappedRow;
		int gTappedColumn;

		/// <summary>
		/// True while the valid-count popup shows the hand-history recap instead of a drawn hand.
		/// btnDismissValidCountDialog_Clicked reads it to decide whether cards are removed.
		/// </summary>
		bool gRecapOnly  = false;
		/// <summary>
		/// score accumulates over the whole game. scoreForThisRound restarts each round and is what
		/// case 4 of DeferredActionTick stores as that round's score.
		/// </summary>
		int score = 0;
		int scoreForThisRound = 0;
		/// <summary>
		/// Hands drawn this round. EvaluateDraw increments it after each third card, whether or not
		/// the hand is kept.
		/// </summary>
		int turns = 0;
		/// <summary>
		/// total is computed once by EvaluateDraw from all three cards, with an ace counted high
		/// where that does not pass 21. runningTotal is the live sum shown while tapping, with aces
		/// as 1, and is overwritten with total after the third card.
		/// </summary>
		int total = 0;			// current hand total
		int runningTotal = 0;   // current hand total
		/// <summary>
		/// Pay-schedule amount times the slot multiplier, e.g. a 20 in round 1 on the third hand
		/// gives 50 x 2 = 100.
		/// </summary>
		int actualValue = 0;	// current hand actual value (e.g. worth $ angle)
		int numCardsSelected = 0;

		/// <summary>
		/// Platform audio player from DependencyService; PlaySfx may replace it with a newly
		/// fetched one.
		/// </summary>
		IAudioPlayer sfxPlayer = DependencyService.Get<IAudioPlayer>();


		/// <summary>
		/// Initializes in a required order. SetupSqlite comes first because ResetHandHistory and
		/// ClearAllRoundTotals write through dbconn. CreatePaySchedule must run before the popup
		/// labels are filled from it. SetUpGameBoard shuffles gameCards before
		/// SetUpCardCounterBoard tallies them. ClearAllRoundTotals runs last, storing round 1 and
		/// turn 0 for a fresh game.
		/// </summary>
		public MainPage()
		{
			InitializeComponent();
			SetupSqlite();
			GeneralInit();
			AdjustForPlatform();
			ResetHandHistory();
			CreatePaySchedule(round);
			UpdatePayScheduleInValidCountPopup();
			UpdateHandHistoryInValidCountPopup();
			SetUpGameBoard();
			SetCustomFonts();
			SetUpCardCounterBoard();
			UpdateStatus();
			ClearAllRoundTotals();
		}

		void btnTest_Clicked(object sender, EventArgs e)
		{

		}

		/// <summary>
		/// Plays a sound through the shared player. When PlaySound returns true, the player is
		/// fetched again from DependencyService, so the next sound goes through the returned
		/// instance. Any exception is swallowed, so a failing sound never stops play.
		/// </summary>
		public void PlaySfx(string wavfile)
		{
			try
			{
				sfxPlayer.SetAudioFilePath(wavfile);
				bool overlapSfx = sfxPlayer.PlaySound(wavfile);
				if (overlapSfx)
				{
					sfxPlayer = DependencyService.Get<IAudioPlayer>();
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Starts the theme track through the same player, swallowing errors like PlaySfx; the
		/// PlaySound result is not checked.
		/// </summary>
		public void PlayTheme()
		{
			try
			{
				sfxPlayer.SetAudioFilePath("maintheme.mp3");
				sfxPlayer.PlaySound("maintheme.mp3");
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Opens LocalData.db3 at the path the platform file helper gives and creates the key/value
		/// and score-history tables; the null check makes a second call do nothing. On failure the
		/// stack trace goes into an alert and dbconn stays null, after which GetData returns an
		/// empty string for every key.
		/// </summary>
		private void SetupSqlite()
		{
			try
			{
				if (dbconn == null)
				{
					dbconn = new SQLiteConnection(DependencyService.Get<IFileHelper>().GetLocalFilePath("LocalData.db3"), true);
					dbconn.CreateTable<LocalData>();
					dbconn.CreateTable<ScoreHistory>();
				}
			}
			catch (Exception e)
			{
				DisplayAlert("Exception", e.StackTrace, "OK");
			}
		}

		/// <summary>
		/// Restores the per-round UI defaults: the round number, keep/discard buttons in place of
		/// the dismiss button, a 1X multiplier and no turn-limit warning. The warning text is built
		/// from turnsPerRound, e.g. "the 21-turn limit".
		/// </summary>
		private async void GeneralInit()
		{
			txtRound.Text = round.ToString();
			btnYesKeepCards.IsVisible = true;
			btnNoDontKeepCards.IsVisible = true;
			btnDismissValidCountDialog.IsVisible = false;
			txtMult.Text = "1X";
			outOfRegTurnsMsg = "You've now passed the " + turnsPerRound.ToString() + "-turn limit. Every hand you draw now, you will keep, until you have 7 hands.";
			HideRedWngMsg();
		}

		/// <summary>
		/// Clears the end-of-round score labels and the stored round totals, then runs the
		/// per-round reset. SetData contains no await, so ClearAllRoundTotals finishes its writes
		/// before returning, and round "1" is stored before ResetForNewRound reads it back.
		/// </summary>
		private async void ResetForNewGame()
		{
			btnContinue.Text = "Continue";
			txtRound1Score.Text = string.Empty;
			txtRound2Score.Text = string.Empty;
			txtRound3Score.Text = string.Empty;
			txtTotalScore.Text = "0";
			ClearAllRoundTotals();
			ResetForNewRound();
			// Runs after the CreatePaySchedule call inside ResetForNewRound, which also completes
			// synchronously; for a new game the round is 1, so both set 17.
			minValuePerRound = 17;
		}

		/// <summary>
		/// Refreshes the header from stored values rather than fields, so callers must store round,
		/// turns, multiplier and round score first, as btnContinue_Clicked does. The board itself
		/// is rebuilt later by deferred action 10, which reshuffles and recounts.
		/// </summary>
		private async void ResetForNewRound()
		{
			string tempRound = await GetData("round");
			txtRound.Text = tempRound;

			String tempTurns = await GetData("turns");
			txtTurns.Text = tempTurns;

			string tempHandMultiplier = await GetData("handMultiplier");
			txtMult.Text = tempHandMultiplier + "X";

			// A missing or empty stored value fails to parse, and TryParse then sets
			// scoreForThisRound to 0.
			int.TryParse(await GetData("scoreForThisRound"), out scoreForThisRound);

			// Special adjustment for the stkTimedMessage which can be modified anytime
			// by the Hanging game mechanism. Always need to reset.
			stkTimedMessage.HeightRequest = 130;

			GeneralInit();
			ResetHandHistory();
			CreatePaySchedule(round);
			UpdatePayScheduleInValidCountPopup();
			UpdateHandHistoryInValidCountPopup();
			// Call a deferred action to let the 'shuffling' popup have a chance to be displayed
			DeferredAction(10, 500);
		}

		/// <summary>
		/// Stores the values for the start of a game: round 1, no turns, empty round scores and no
		/// pending next action. It leaves the stored "score" and "scoreForThisRound" as they are.
		/// </summary>
		private async void ClearAllRoundTotals()
		{
			await SetData("round", "1");
			await SetData("turns", "0");
			await SetData("round1score", "");
			await SetData("round2score", "");
			await SetData("round3score", "");
			await SetData("nextAction", "");
		}


		/// <summary>
		/// Builds the pay rows for a round and sets minValuePerRound to its lowest paying total:
		/// 17, 16 or 15 for rounds 1, 2 and 3. Any other round leaves the list empty and the
		/// minimum unchanged. The amounts match GetValueFromPaySchedule, which does the scoring, so
		/// both must change together.
		/// </summary>
		private void CreatePaySchedule(int round)
		{
			paySchedule = new List<PayScheduleInfo>();
			if (round == 1)    // values for round 1
			{
				paySchedule.Add(new PayScheduleInfo { count = 21, value = 100 });
				paySchedule.Add(new PayScheduleInfo { count = 20, value = 50 });
				paySchedule.Add(new PayScheduleInfo { count = 19, value = 30 });
				paySchedule.Add(new PayScheduleInfo { count = 18, value = 20 });
				paySchedule.Add(new PayScheduleInfo { count = 17, value = 10 });
				minValuePerRound = 17;

			}
			if (round == 2)  // values for Round 2
			{
				paySchedule.Add(new PayScheduleInfo { count = 21, value = 125 });
				paySchedule.Add(new PayScheduleInfo { count = 20, value = 75 });
				paySchedule.Add(new PayScheduleInfo { count = 19, value = 40 });
				paySchedule.Add(new PayScheduleInfo { count = 18, value = 30 });
				paySchedule.Add(new PayScheduleInfo { count = 17, value = 20 });
				paySchedule.Add(new PayScheduleInfo { count = 16, value = 10 });
				minValuePerRound = 16;
			}
			if (round == 3)  // values for round 3
			{
				paySchedule.Add(new PayScheduleInfo { count = 21, value = 150 });
				paySchedule.Add(new PayScheduleInfo { count = 20, value = 100 });
				paySchedule.Add(new PayScheduleInfo { count = 19, value = 50 });
				paySchedule.Add(new PayScheduleInfo { count = 18, value = 40 });
				paySchedule.Add(new PayScheduleInfo { count = 17, value = 30 });
				paySchedule.Add(new PayScheduleInfo { count = 16, value = 20 });
				paySchedule.Add(new PayScheduleInfo { count = 15, value = 10 });
				minValuePerRound = 15;
			}
		}

		/// <summary>
		/// Rebuilds the fourteen rank tallies in the order CountCardsLeft expects and fills them
		/// from the current board, so gameCards and gameCardsInPlay must already be populated.
		/// </summary>
		private void SetUpCardCounterBoard()
		{
			listCardCounter = new List<CardCounterInfo>(14);
			listCardCounter.Add(new CardCounterInfo() { rank = "A", cardsLeft = 0 });
			listCardCounter.Add(new CardCounterInfo() { rank = "K", cardsLeft = 0 });
			listCardCounter.Add(new CardCounterInfo() { rank = "Q", cardsLeft = 0 });
			listCardCounter.Add(new CardCounterInfo() { rank = "J", cardsLeft = 0 });
			listCardCounter.Add(new CardCounterInfo() { rank = "T", cardsLeft = 0 });
			listCardCounter.Add(new CardCounterInfo() { rank = "9", cardsLeft = 0 });
			listCardCounter.Add(new CardCounterInfo() { rank = "8", cardsLeft = 0 });
			listCardCounter.Add(new CardCounterInfo() { rank = "7", cardsLeft = 0 });
			listCardCounter.Add(new CardCounterInfo() { rank = "6", cardsLeft = 0 });
			listCardCounter.Add(new CardCounterInfo() { rank = "5", cardsLeft = 0 });
			listCardCounter.Add(new CardCounterInfo() { rank = "4", cardsLeft = 0 });
			listCardCounter.Add(new CardCounterInfo() { rank = "3", cardsLeft = 0 });
			listCardCounter.Add(new CardCounterInfo() { rank = "2", cardsLeft = 0 });
			listCardCounter.Add(new CardCounterInfo() { rank = "0", cardsLeft = 0 });
			CountCardsLeft();
		}

		/// <summary>
		/// Creates the seven slots with multipliers 1, 1, 2, 1, 1, 2, 3, which sum to 11, so a
		/// round of seven 21s pays 11 times the 21 amount. The slot index goes back to -1 and is
		/// stored.
		/// </summary>
		private async void ResetHandHistory()
		{
			handHistory = new List<HandHistoryInfo>();
			handHistory.Add(new HandHistoryInfo() { multiplier = 1, amount = 0 });    // 1st hand
			handHistory.Add(new HandHistoryInfo() { multiplier = 1, amount = 0 });    // 2nd hand
			handHistory.Add(new HandHistoryInfo() { multiplier = 2, amount = 0 });    // 3rd hand
			handHistory.Add(new HandHistoryInfo() { multiplier = 1, amount = 0 });    // 4th hand
			handHistory.Add(new HandHistoryInfo() { multiplier = 1, amount = 0 });    // 5th hand
			handHistory.Add(new HandHistoryInfo() { multiplier = 2, amount = 0 });    // 6th hand
			handHistory.Add(new HandHistoryInfo() { multiplier = 3, amount = 0 });    // 7th and final hand
			handHistoryInx = -1;
			await SetData("handHistoryInx", handHistoryInx.ToString());

		}

		/// <summary>
		/// Shows score and turns, coloring the turn counter orange in the last five turns. With 21
		/// turns the warning value is 16, so turns 0 to 16 are white and 17 on are orange. A limit
		/// below 5 would give a negative warning value, so the whole limit is used instead.
		/// </summary>
		public async void UpdateStatus()
		{
			txtScore.Text = score.ToString();
			txtTurns.Text = turns.ToString();
			int turnsWarning = turnsPerRound - 5;
			if (turnsWarning < 0)
			{
				turnsWarning = turnsPerRound;
			}
			if (turns <= turnsWarning)
			{
				lblTurns.TextColor = Color.White;
				txtTurns.TextColor = Color.White;
			}
			else
			{
				lblTurns.TextColor = Color.Orange;
				txtTurns.TextColor = Color.Orange;
			}
		}

		/// <summary>
		/// Writes the counters that ResetForNewRound and the appearing handler read back. It is
		/// called from UpdateHandTotal, so it runs on each tap and each time a hand is cleared.
		/// </summary>
		public async void SaveGameState()
		{
			await SetData("score", score.ToString());
			await SetData("scoreForThisRound", scoreForThisRound.ToString());
			await SetData("turns", turns.ToString());
			await SetData("handMultiplier", handMultiplier.ToString());
			await SetData("round", round.ToString());
			await SetData("total", total.ToString());
			await SetData("handHistoryInx", handHistoryInx.ToString());
		}

		/// <summary>
		/// Shows the live hand total and colors it. It is green when the total pays this round
		/// (minValuePerRound to 21), blue at exactly 11 since a ten-count card would make 21, and
		/// red otherwise. Since the minimum is at least 15, the 11 branch is reached below it. It
		/// ends by saving game state.
		/// </summary>
		public void UpdateHandTotal()
		{
			txtHandTotal.Text = runningTotal.ToString();
			if (runningTotal >= minValuePerRound && runningTotal <= 21)
			{
				lblHandTotal.TextColor = Color.YellowGreen;
				txtHandTotal.TextColor = Color.YellowGreen;
			}
			else if (runningTotal == 11)
			{
				lblHandTotal.TextColor = Color.DeepSkyBlue;
				txtHandTotal.TextColor = Color.DeepSkyBlue;
			}
			else
			{
				lblHandTotal.TextColor = Color.Red;
				txtHandTotal.TextColor = Color.Red;
			}

			SaveGameState();
		}

		/// <summary>
		/// Counts, for each rank, the cards on spaces still in play, including any face-up in the
		/// current hand. A card's first character gives its position in rankCodes, which is also
		/// its row in listCardCounter: "Td" gives 'T' at 4, so listCardCounter[4] and txtT rise.
		/// Ranks not in the string are skipped. It then rebuilds strCardCounterInfo and the
		/// fourteen board labels.
		/// </summary>
		public void CountCardsLeft()
		{
			string rankCodes = "AKQJT987654320";
			for (int rnkInx = 0; rnkInx < listCardCounter.Count; rnkInx++)
			{
				listCardCounter[rnkInx].cardsLeft = 0;
			}

			for (int cardInx = 0; cardInx < gameCards.Count; cardInx++)
			{
				string cardRank = gameCards[cardInx].Substring(0, 1);
				int indexInArray = rankCodes.IndexOf(cardRank);
				if (indexInArray > -1)
				{
					if (gameCardsInPlay[cardInx] == true)
					{
						listCardCounter[indexInArray].cardsLeft += 1;
					}
				}
			}
			strCardCounterInfo = string.Empty;
			for (int rnkInx = 0; rnkInx < listCardCounter.Count; rnkInx++)
			{
				strCardCounterInfo = strCardCounterInfo + listCardCounter[rnkInx].rank + " [" + listCardCounter[rnkInx].cardsLeft + "]   ";
				// Each list position maps to one fixed label; positions past 13 have none.
				switch (rnkInx)
				{
					case 0:
						txtA.Text = listCardCounter[rnkInx].cardsLeft.ToString();
						break;
					case 1:
						txtK.Text = listCardCounter[rnkInx].cardsLeft.ToString();
						break;
					case 2:
						txtQ.Text = listCardCounter[rnkInx].cardsLeft.ToString();
						break;
					case 3:
						txtJ.Text = listCardCounter[rnkInx].cardsLeft.ToString();
						break;
					case 4:
						txtT.Text = listCardCounter[rnkInx].cardsLeft.ToString();
						break;
					case 5:
						txt9.Text = listCardCounter[rnkInx].cardsLeft.ToString();
						break;
					case 6:
						txt8.Text = listCardCounter[rnkInx].cardsLeft.ToString();
						break;
					case 7:
						txt7.Text = listCardCounter[rnkInx].cardsLeft.ToString();
						break;
					case 8:
						txt6.Text = listCardCounter[rnkInx].cardsLeft.ToString();
						break;
					case 9:
						txt5.Text = listCardCounter[rnkInx].cardsLeft.ToString();
						break;
					case 10:
						txt4.Text = listCardCounter[rnkInx].cardsLeft.ToString();
						break;
					case 11:
						txt3.Text = listCardCounter[rnkInx].cardsLeft.ToString();
						break;
					case 12:
						txt2.Text = listCardCounter[rnkInx].cardsLeft.ToString();
						break;
					case 13:
						txtJkr.Text = listCardCounter[rnkInx].cardsLeft.ToString();
						break;

				}
			}
		}

		// This method creates the card spaces (6x5 environment), which is placed on top of a background
		// grid of 6x5. SetupCardSpace actually creates the face-UP spaces.
        private async void SetUpGameBoard()
        {
			// Adjust the Entire Layout grid on Windows devices other than desktops
			if (Device.OS == TargetPlatform.Windows && Device.Idiom != TargetIdiom.Desktop)
			{
				layoutEntirePage.Margin = new Thickness(0, 20, 0, 0);
				lblGameScoreText.Margin = new Thickness(0, -10, 0, 0);
				txtChatter.WidthRequest = 200;
			}

			// The 6x5 box is narrower on iOS
			if (Device.OS == TargetPlatform.iOS)
			{
				var sizeOfBox = 300; // device 344;
				// The card grid, its card-back grid and the counter board get the same width, so
				// the 6x5 columns stay aligned over each other.
				grid6x5.WidthRequest = sizeOfBox;
				grid6x5bkgr.WidthRequest = sizeOfBox;
				gridCardCounter.WidthRequest = sizeOfBox;
				layoutCardCounter.WidthRequest = sizeOfBox;
			}
			else
			{
				var sizeOfBox = 340; // device 344;
				grid6x5.WidthRequest = sizeOfBox;
				grid6x5bkgr.WidthRequest = sizeOfBox;
				gridCardCounter.WidthRequest = sizeOfBox;
				layoutCardCounter.WidthRequest = sizeOfBox;
			}

			// On Android tablets let the cards slide down under the bottom border
			if (Device.Idiom == TargetIdiom.Tablet && Device.OS == TargetPlatform.Android)
			{
				layoutDecoration.Margin = new Thickness(-100, 530, 0, 0);
			}

			grid6x5bkgr.BackgroundColor = Color.DarkGreen;
			txtChatter.Text = "Shuffling...game board is being setup.";
			txtChatter.TextColor = Color.White;

			// The shuffle must run before the spaces are built, since their tap handlers read
			// gameCards. It also marks every space in play.
			ShuffleGameCards();
			 
			// Add the face up card spaces
			for (int r = 0; r < 5; r++) // rows
			{
				for (int c = 0; c < 6; c++) // columns
				{
					// Space numbers run row by row from 1: row 2, column 3 is (6 x 2) + 3 + 1 =
					// 16. Adding in this order makes each label's index in grid6x5.Children equal
					// its space number minus 1, which ReturnSpace, RemoveSpaceFromPlay and the tap
					// handler rely on.
					int spaceNum = (6 * r) + c + 1;
					SetupCardSpace(r, c, spaceNum.ToString());
				}
			}

			// Add only the card back graphic, showing the face-down space
			for (int r = 0; r < 5; r++) // rows
			{
				for (int c = 0; c < 6; c++) // columns
				{
					int spaceNum = (6 * r) + c + 1;

					// The backs go into grid6x5bkgr in the same order, so a back image shares its
					// index with the label above it.
					SetupCardBack(r, c, spaceNum.ToString());
				}
			}
			HideShufflePopup(-1);
			PrintGameBoard();
		}

		/// <summary>
		/// Puts all 30 spaces back face-down and visible, marks them in play and reshuffles the
		/// cards behind them.
		/// </summary>
		private void ResetGameBoard()
		{
			for (int inx = 0; inx < 30; inx++)
			{
				ReturnSpace(inx + 1);
			}

			gameCardsInPlay = new List<bool>(30);
			for (int inx = 0; inx < 30; inx++)
			{
				gameCardsInPlay.Add(true);
			}
			// scamble the gameCards
			ShuffleGameCards();

			PrintGameBoard();
		}

		/// <summary>
		/// Builds the 30 board cards and scrambles their order. Twelve are fixed (every ace, jack
		/// and ten), jokers are added in rounds 2 and 3, and the rest come from a shuffled 52-card
		/// deck, skipping any that match the fixed twelve. The counts always sum to 30: 12 + 18, 12
		/// + 1 + 17, or 12 + 2 + 16. It also marks every space in play, sets the opening chatter
		/// and hides the shuffle popup.
		/// </summary>
		private async void ShuffleGameCards()
		{
			// iOS uses a less rigorous shuffle
			int maxScrambleLoops = 600;
			if (Device.OS == TargetPlatform.iOS)
			{
				// iOS uses 300 swaps instead of 600.
				maxScrambleLoops = 300;
			}

			gameCardsInPlay = new List<bool>(30);
			for (int inx = 0; inx < 30; inx++)
			{
				gameCardsInPlay.Add(true);
			}

			gameCards = new List<string>(30);
			gameCards.Add("Ac");
			gameCards.Add("Ad");
			gameCards.Add("Ah");
			gameCards.Add("As");
			gameCards.Add("Jc");
			gameCards.Add("Jd");
			gameCards.Add("Jh");
			gameCards.Add("Js");
			gameCards.Add("Tc");   // use 'T' for 10's because it doesn't affect the sort order
			gameCards.Add("Td");
			gameCards.Add("Th");
			gameCards.Add("Ts");

			// Round 2 adds the first joker
			int uniqueCardMax = 18;
			// Jokers are "0b" and "0r": rank 0 is worth nothing, and the suit letter r makes the
			// second one draw in red.
			if (round == 2)
			{
				uniqueCardMax = 17;
				gameCards.Add("0b");
			}

			// Round 3 adds both jokers
			if(round == 3)
			{
				uniqueCardMax = 16;
				gameCards.Add("0b");
				gameCards.Add("0r");
			}



			// Get a random set of cards by doing a separate random scramble task
			deck1 = new PlayingCards(52);
			deck1.ShuffleDeck();

			// Choose card randomly from the deck but ignore the first 12 cards that are now explicitly defined
			int uniqueCardInx = 0;
			// Walks the shuffled deck from the top, taking each card that is not among the first
			// 12 entries of gameCards, until uniqueCardMax cards are added.
			int deckInx = 0;
			while (uniqueCardInx < uniqueCardMax)
			{
				string candidate = deck1._playingCards[deckInx];
				bool candidateExists = false;
				for (int inx = 0; inx < 12; inx++)
				{
					if (candidate == gameCards[inx])
					{
						candidateExists = true;
					}
				}
				if (candidateExists == false)
				{
					gameCards.Add(candidate);
					uniqueCardInx += 1;
				}
				deckInx += 1;
			}
			int sleepLoop;   // slows down the loop on platforms other than iOS
			Random rnd = new Random();
			// Each pass swaps two random positions from 0 to 29 (Next's upper bound is exclusive);
			// a pass that picks the same position twice changes nothing.
			for (int counter = 0; counter < maxScrambleLoops; counter++)
			{
				if (Device.OS != TargetPlatform.iOS)
					{
						for (sleepLoop = 0; sleepLoop < 10000; sleepLoop++) { }
					}
					int index1 = rnd.Next(0, 30);
					int index2 = rnd.Next(0, 30);
					if (index1 != index2)
					{
						string tempVal = gameCards[index1];
						gameCards[index1] = gameCards[index2];
						gameCards[index2] = tempVal;
					}
			}
			if (round == 1)
			{
				txtChatter.Text = "Good luck! Try to pick three cards that total 21. Pick your first now.";
			}
			else
			{
				txtChatter.Text = "Remember, pick three cards that total 21. Pick your first now.";
			}
			txtChatter.TextColor = Color.White;
			HideShufflePopup(-1);
		}

		/// <summary>
		/// Adds one face-down space label to grid6x5 showing its number, with a tap handler that
		/// captures its row and column. A tap reveals the card, adds it to drawnCards and adds its
		/// rank value to the live total. After the third card it saves state and calls
		/// EvaluateDraw.
		/// </summary>
		private void SetupCardSpace(int row, int column, string text)
        {
            Label cardSpace = new Label();
            cardSpace.Text = text;
            cardSpace.HorizontalOptions = LayoutOptions.CenterAndExpand;
            cardSpace.VerticalOptions = LayoutOptions.CenterAndExpand;
            cardSpace.FontSize = faceDownFontSize;
            cardSpace.TextColor = Color.White;
            cardSpace.Style = (Style)Resources["StyleCardFaceDown"];
			cardSpace.TextColor = Color.White;
			SetCustomFont("Antonio", cardSpace);

            var tapGestureRecognizer = new TapGestureRecognizer();
            // Each tap reveals one card. Tapping a space that is out of play, any space while three
            // cards are drawn, or a card already in the hand, returns early. Note that
            // numCardsSelected is counted before those checks.
            tapGestureRecognizer.Tapped += (s, e) => {
                
                numCardsSelected++;
                // handle the tap
                gTappedRow = row;
                gTappedColumn = column;
                // RCToSpaceNum is 1-based, so subtract 1 to index grid6x5.Children, gameCards and
                // gameCardsInPlay, which all share the row-major space order.
                gTappedSpaceInx = RCToSpaceNum(row,column) - 1;
				if (gameCardsInPlay[gTappedSpaceInx] == false)
					{
						return;
					}
				// A full hand stays drawn until its cards are turned back or removed, so a tap
				// before then draws no fourth card.
				if (drawnCards.Count >= 3)
				{
					return;
				}

				// The card is drawn onto the label before the duplicate check below, so re-tapping
				// a card already in the hand shows the same face again and then returns.
				Label myLabel = (Label)grid6x5.Children[gTappedSpaceInx];
				myLabel.Text = gameCards[gTappedSpaceInx];
				myLabel.FontSize = cardFontSize;
				myLabel.FontAttributes = FontAttributes.None;
				// Make the font look like a card
				if (Device.OS == TargetPlatform.iOS)
				{
					// Device.OnPlatform picks the argument for the running platform; only the iOS
					// slot is set here.
					myLabel.FontFamily = Device.OnPlatform(
						"CardCountersVert",   // platform type for iOS
						null, // platform type for Android
						null); // platform type for WinPhone
				}
				else
				{
					SetCustomFont(GlobalCardFontName, myLabel);
				}

                string tappedCard = gameCards[gTappedSpaceInx];
                string tappedRank = tappedCard.Substring(0, 1);
                string tappedSuit = tappedCard.Substring(1, 1);

				// Do nothing if this card is already sleceted
                for (int c=0; c<drawnCards.Count; c++)
                {
                    // Rank plus suit letter identifies a card, so the two jokers "0b" and "0r"
                    // count as different cards.
                    string candRank = drawnCards[c].rank;
                    string candSuit = drawnCards[c].card.Substring(1, 1);
                    if (tappedRank == candRank && tappedSuit == candSuit)
                    {
						return;
                    }
                }
                // Now we have a new card to pick up
                drawnCards.Add(new CardValueInfo { card = myLabel.Text, rank = tappedRank, value = 0, index = gTappedSpaceInx });

                // Handle red cards vs. back cards
                if (tappedSuit == "d" || tappedSuit == "h" || tappedSuit == "r")
                {
                    // Diamonds, hearts and the red joker use the red style; clubs, spades and the
                    // black joker use the black one.
                    myLabel.Style = (Style)Resources["StyleRedCardShowing"];
                    myLabel.TextColor = Color.Red;
                }
                else
                {
                    myLabel.Style = (Style)Resources["StyleBlackCardShowing"];
					myLabel.TextColor = Color.Black;
                }
                // Increment the hand total
                runningTotal = runningTotal + ValueOfRank(tappedRank);
                // Aces count 1 and jokers 0 here; EvaluateDraw later recomputes the total with an
                // ace high where allowed. E.g. an Ace then a King shows 1, then 11.
                UpdateHandTotal();

				PlaySfx("nff-blip.wav");

				// Uses the count after adding the card, so it is 1 to 3 here; each message is
				// prefixed with any ExtraChatter hint for that count.
				switch (drawnCards.Count)
				{
					case 0:
						txtChatter.Text = (ExtraChatter() + " " + txtChatter.Text).Trim();
						break;
					case 1:
                        txtChatter.Text = (ExtraChatter() + " Choose your second card of three.").Trim();
						txtChatter.TextColor = Color.White;
						break;
					case 2:
                        txtChatter.Text = (ExtraChatter() + " Now, choose a third card.").Trim();
						txtChatter.TextColor = Color.White;
						break;
					case 3:
                        txtChatter.Text = (ExtraChatter() + " Checking your cards, just a moment...").Trim();
						txtChatter.TextColor = Color.Yellow;
						// Blocks further taps on the page until DeferredActionTick calls
						// UnlockScreen.
						layoutClearScreenLock.IsVisible = true;
						break;
					default:
                        txtChatter.Text = (ExtraChatter() + " Checking your cards, just a moment...").Trim();
						txtChatter.TextColor = Color.Orange;
						break;
				}

                if (drawnCards.Count >= 3) // we've got 3 cards (or more...but there shouldn't be more)
                {
                    // This updating of score, etc. will prevent them from losing points if the app crashes
                    SaveGameState();

					// EvaluateDraw replaces runningTotal and schedules the result popup;
					// drawnCards keeps the three cards until TurnCardsBackOverTick clears it.
					EvaluateDraw();
                }
			};
            cardSpace.GestureRecognizers.Add(tapGestureRecognizer);

			Grid.SetRow(cardSpace, row);
            Grid.SetColumn(cardSpace, column);
            // Labels are added in the same row-major order as the backs, so a child's index maps
            // to its space number.
            grid6x5.Children.Add(cardSpace);         
        }

		/// <summary>
		/// Chooses an optional hint for the chatter line from the hand size, the total shown in
		/// txtHandTotal, the aces left, turns and the slot index. It returns an empty string when
		/// none applies. For an empty hand the checks run in sequence and the last match wins, e.g.
		/// at turn 8 with handHistoryInx 2 the DOUBLE chips line replaces the card counter tip.
		/// </summary>
		private string ExtraChatter()
		{
			string txtExtraChatter = string.Empty;
			int valueOfHand = 0;
			int.TryParse(txtHandTotal.Text, out valueOfHand);
			int payValue = 0;
			// payValue is the score after four perfect hands: the first four multipliers sum to 5,
			// giving 5 x 100, 5 x 125 or 5 x 150.
			switch (round)
			{
				case 1:
					payValue = 500;
					break;
					case 2:
					payValue = 625;
					break;
					case 3:
					payValue = 750;
					break;
			}
			switch (drawnCards.Count)
			{
				case 0:
					if (listCardCounter[0].cardsLeft == 0)
					{
						txtExtraChatter = "All the Aces are gone now.";
					}
					if (handHistoryInx == 3 && score >= payValue)
					{
						txtExtraChatter = "You're on your way to a perfect round!";
					}
					if (turns == 8)
					{
						txtExtraChatter = "Keep an eye on the Card Counters board to see what cards remain!";
					}
					if (turns == 13)
					{
						txtExtraChatter = "Keep an eye on the Card Counters board to see what cards remain!";
					}
					if (turns == 17 && handHistoryInx < maxHandHistoryInx)
					{
						txtExtraChatter = "Just a few more turns to get your 7 hands!";
					}
					if (handHistoryInx == 2 || handHistoryInx == 5)
					{
						txtExtraChatter = "Going for DOUBLE chips now!";
					} 
					if (handHistoryInx == maxHandHistoryInx)
					{
						txtExtraChatter = "Last hand you're trying for, for TRIPLE chips!";
					}
					break;
				case 1:
					if (valueOfHand == 11)
					{
						txtExtraChatter = "An Ace! Good card. Now find two cards with a count of 10 each.";
					}
					else if(valueOfHand == 0)
					{
						txtExtraChatter = "A Joker! Good pull. Now, find an Ace and another card worth 10!";
					}
					break;
				case 2:
					if (valueOfHand == 21)
					{
						if (round >= 2)
						{
							txtExtraChatter = "You got 21! Can you find a Joker to keep it?";
						}
					}
					else if(valueOfHand == 20)
					{
						if (listCardCounter[0].cardsLeft > 0)
						{
							txtExtraChatter = "That's 20! Can you find an Ace? There's at least one!";
						}
					}
					else if(valueOfHand == 11)
					{
						if (listCardCounter[0].cardsLeft > 0)
						{
							txtExtraChatter = "An 11 is good! Look for something worth 10!";
						}
					}
					else
					{
						// The value still needed to reach 21, e.g. 7 + 5 = 12 needs 9. Totals
						// below 11 would need more than one card can give, so they get no hint.
						int cardGoingFor = 21 - valueOfHand;
						if (cardGoingFor <= 10)
						{
							txtExtraChatter = "Looking for something worth " + cardGoingFor.ToString() + " now...";
						}
					}
					break;
				case 3:
					if (valueOfHand >= 17 && valueOfHand <= 21)
					{
						txtExtraChatter = "Well done! That will be worth something....";
					}
					break;
			}
			return txtExtraChatter;
		}

        /// <summary>
        /// Adds the card-back image under a space in grid6x5bkgr; the text argument is not used.
        /// </summary>
        private void SetupCardBack(int row, int column, string text)
        {
            Image image = new Image();
			image.Source = "Images/cardback.png";
            image.HorizontalOptions = LayoutOptions.CenterAndExpand;
            image.VerticalOptions = LayoutOptions.CenterAndExpand;
  
            Grid.SetRow(image, row);
            Grid.SetColumn(image, column);
            grid6x5bkgr.Children.Add(image);
        }

        private void ResetCardSpace(int row, int column, string text)
        {
        }

		/// <summary>
		/// Turns a 1-based space face-down again: restores its number, face-down font and style,
		/// and shows both label and back image. The card stays in play and keeps its place in
		/// gameCards.
		/// </summary>
		private void ReturnSpace(int spaceNum)
		{
			int spaceIndex = spaceNum - 1;

            Label cardSpace = (Label)grid6x5.Children[spaceIndex];
            cardSpace.Text = spaceNum.ToString();
			cardSpace.FontSize = faceDownFontSize;
			SetCustomFont("Antonio", cardSpace);
			cardSpace.IsVisible = true;
            cardSpace.Style = (Style)Resources["StyleCardFaceDown"];
            cardSpace.TextColor = Color.White;
			Image back1 = (Image)grid6x5bkgr.Children[spaceIndex];
			back1.IsVisible = true;

		}

		/// <summary>
		/// Takes a 1-based space out of the game. It hides the label and back image, marks the
		/// space not in play so taps return early, and recounts the ranks left. The gameCards entry
		/// is kept but no longer counted.
		/// </summary>
		private void RemoveSpaceFromPlay(int spaceNum)
		{
			int spaceIndex = spaceNum - 1;

            Label cardSpace = (Label)grid6x5.Children[spaceIndex];
            cardSpace.Text = "--";
            cardSpace.FontSize = faceDownFontSize;
            SetCustomFont("Antonio", cardSpace);
            cardSpace.IsVisible = false;
			gameCardsInPlay[spaceIndex] = false;
            cardSpace.Style = (Style)Resources["StyleCardFaceDown"];
            cardSpace.TextColor = Color.White;
			Image back1 = (Image)grid6x5bkgr.Children[spaceIndex];
			back1.IsVisible = false;

			CountCardsLeft();
		}

		private void ShowSpace(int spaceNum)
		{
            int spaceIndex = spaceNum - 1;

            Label cardSpace = (Label)grid6x5.Children[spaceIndex];
            cardSpace.Text = gameCards[spaceNum];
            cardSpace.FontSize = cardFontSize;
			SetCustomFont(GlobalCardFontName, cardSpace);
            cardSpace.Style.Class = "StyleRedCardShowing";
		}

        /// <summary>
        /// Inverse of SpaceNumToRC: row 1, column 1 gives 8.
        /// </summary>
        private int RCToSpaceNum(int r, int c)
        {
            return (r * 6) + c + 1;
        }

        /// <summary>
        /// Scores the three drawn cards and queues the result through DeferredAction with a
        /// 2-second delay, so the third card stays visible. Before the turn limit it chooses action
        /// 3 for a paying total, 1 for a bust and 2 for too low, then counts the turn. At or past
        /// the limit every hand goes to action 3, which scores it without asking. It needs at least
        /// three entries in drawnCards.
        /// </summary>
        private async void EvaluateDraw()
        {
			total = 0;
			int cntAces = 0;
			// Cards start with value 0 from the tap handler, so a joker (rank 0) stays 0; aces
			// start at 1.
			for (int i = 0; i < 3; i++)
            {
                string rank = drawnCards[i].rank;
                if (rank == "A") { drawnCards[i].value = 1; cntAces++;}
                if (rank == "K") { drawnCards[i].value = 10; }
                if (rank == "Q") { drawnCards[i].value = 10; }
                if (rank == "J") { drawnCards[i].value = 10; }
                if (rank == "T") { drawnCards[i].value = 10; }
                if (rank == "9") { drawnCards[i].value = 9; }
                if (rank == "8") { drawnCards[i].value = 8; }
                if (rank == "7") { drawnCards[i].value = 7; }
                if (rank == "6") { drawnCards[i].value = 6; }
                if (rank == "5") { drawnCards[i].value = 5; }
                if (rank == "4") { drawnCards[i].value = 4; }
                if (rank == "3") { drawnCards[i].value = 3; }
                if (rank == "2") { drawnCards[i].value = 2; }
            }

			for (int i = 0; i < 3; i++)
			{
                total = total + drawnCards[i].value;
            }
            // Deal with the aces
            if (cntAces == 1 && (total + 9) < 21)
            {
                // One ace becomes 11 when the rest is at most 10: A + 5 + 5 = 11 becomes 21, while
                // A + K + Q = 21 stays 21.
                total = total + 10;
            }
            if (cntAces == 2 && (total + 9) < 21)
            {
                // With two aces only one can go high: A + A + 9 = 11 becomes 21, but A + A + T =
                // 12 stays 12.
                total = total + 10;
            }
            if (cntAces == 3)
            {
                // Three aces: 1 + 1 + 1 = 3 becomes 13.
                total = total + 10;
            }

            // The evaluated total replaces the live sum, so an ace hand changes on screen, e.g.
            // from 11 to 21. The coloring repeats UpdateHandTotal without saving state.
            runningTotal = total;
            txtHandTotal.Text = runningTotal.ToString();
			if (runningTotal >= minValuePerRound && runningTotal <= 21)
			{
				lblHandTotal.TextColor = Color.YellowGreen;
				txtHandTotal.TextColor = Color.YellowGreen;
			}
			else if (runningTotal == 11)
			{
				lblHandTotal.TextColor = Color.DeepSkyBlue;
				txtHandTotal.TextColor = Color.DeepSkyBlue;
			}
			else
			{
				lblHandTotal.TextColor = Color.Red;
				txtHandTotal.TextColor = Color.Red;
			}

			// turns is counted after the choice, so the tick for this hand sees at most
			// turnsPerRound and takes each action's regular branch.
			if(turns < turnsPerRound)
			{
				if (total <= 21 && total >= minValuePerRound)
				{
					DeferredAction(3, 2000);
				}
				else if (total > 21)
				{
					DeferredAction(1, 2000);
				}
				else
				{
					DeferredAction(2, 2000);
				}
				turns++;

				// if this turn results in being over the turn limit...
				if (turns == turnsPerRound)
				{
					// This turn reaches the limit, so the next timed popup gets the taller message
					// height.
					stkTimedMessage.HeightRequest = overLimitMsgHeight;
				}
				UpdateStatus();
			}
			else
			{
				// If turns are over the turn limit, there is still a final, automatic evaluation, even if
				// there is nothing to validate.
				DeferredAction(3, 2000);
				// turns then exceeds turnsPerRound, which sends the tick into its
				// scored-without-asking branch.
				turns++;
			}
		}

		/// <summary>
		/// Face value with aces as 1 and tens as 10; any other rank, including the joker 0, gives
		/// 0.
		/// </summary>
		private int ValueOfRank(string testRank)
		{
			int val = 0;
			if (testRank == "A") {  val = 1; }
			if (testRank == "K") {  val = 10;}
			if (testRank == "Q") {  val = 10;}
			if (testRank == "J") {  val = 10; }
			if (testRank == "T") {  val = 10; }
			if (testRank == "9") {  val = 9; }
			if (testRank == "8") {  val = 8; }
			if (testRank == "7") {  val = 7; }
			if (testRank == "6") {  val = 6; }
			if (testRank == "5") {  val = 5; }
			if (testRank == "4") {  val = 4; }
			if (testRank == "3") {  val = 3; }
			if (testRank == "2") {  val = 2; }
			return val;
		}

		/// <summary>
		/// Dollar value of a total in a round. Totals outside the table, or rounds other than 1 to
		/// 3, give 0. E.g. a 16 gives 10 in round 2 but 0 in round 1.
		/// </summary>
		private int GetValueFromPaySchedule(int round, int total)
		{
			int value = 0;
			if (round == 1)
			{
				switch (total)            // values for round 1
				{
					case 21: value = 100; break;
					case 20: value = 50; break;
					case 19: value = 30; break;
					case 18: value = 20; break;
					case 17: value = 10; break;
					default: value = 0; break;
				}
			}
			if (round == 2)
			{
				switch (total)            // values for round 2
				{
					case 21: value = 125; break;
					case 20: value = 75; break;
					case 19: value = 40; break;
					case 18: value = 30; break;
					case 17: value = 20; break;
					case 16: value = 10; break;
					default: value = 0; break;
				}
			}
			if (round == 3)
			{
                switch (total)            // values for round 3
                {
                    case 21: value = 150; break;
                    case 20: value = 100; break;
                    case 19: value = 50; break;
                    case 18: value = 40; break;
                    case 17: value = 30; break;
					case 16: value = 20; break;
					case 15: value = 10; break;
                    default: value = 0; break;
                }
			}
			return value;
		}

		/// <summary>
		/// Clears all seven pay labels, then fills one per schedule row, highest total first, as
		/// "21 - $100". Round 1 has five rows, so the last two labels stay blank.
		/// </summary>
		private void UpdatePayScheduleInValidCountPopup()
		{
			string text = "";
			lblPay1.Text = text;
			lblPay2.Text = text;
			lblPay3.Text = text;
			lblPay4.Text = text;
			lblPay5.Text = text;
			lblPay6.Text = text;
			lblPay7.Text = text;

			for (int inx = 0; inx < paySchedule.Count; inx++)
			{
				switch (inx)
				{
					case 0: lblPay1.Text = paySchedule[inx].count.ToString() + " - $" + paySchedule[inx].value.ToString(); break;
					case 1: lblPay2.Text = paySchedule[inx].count.ToString() + " - $" + paySchedule[inx].value.ToString(); break;
					case 2: lblPay3.Text = paySchedule[inx].count.ToString() + " - $" + paySchedule[inx].value.ToString(); break;
					case 3: lblPay4.Text = paySchedule[inx].count.ToString() + " - $" + paySchedule[inx].value.ToString(); break;
					case 4: lblPay5.Text = paySchedule[inx].count.ToString() + " - $" + paySchedule[inx].value.ToString(); break;
					case 5: lblPay6.Text = paySchedule[inx].count.ToString() + " - $" + paySchedule[inx].value.ToString(); break;
					case 6: lblPay7.Text = paySchedule[inx].count.ToString() + " - $" + paySchedule[inx].value.ToString(); break;
				}
			}
		}

		private void UpdateHandHistoryInValidCountPopup()
		{
			int leftMargin = 30;
			lblLine1.Margin = new Thickness(leftMargin, 0, 0, 0);
			lblLine2.Margin = new Thickness(leftMargin, 0, 0, 0);
			lblLine3.Margin = new Thickness(leftMargin, 0, 0, 0);
			lblLine4.Margin = new Thickness(leftMargin, 0, 0, 0);
			lblLine5.Margin = new Thickness(leftMargin, 0, 0, 0);
			lblLine6.Margin = new Thickness(leftMargin, 0, 0, 0);
			lblLine7.Margin = new Thickness(leftMargin, 0, 0, 0);

			lblPay1.Margin = new Thickness(leftMargin, 0, 0, 0);
			lblPay2.Margin = new Thickness(leftMargin, 0, 0, 0);
			lblPay3.Margin = new Thickness(leftMargin, 0, 0, 0);
			lblPay4.Margin = new Thickness(leftMargin, 0, 0, 0);
			lblPay5.Margin = new Thickness(leftMargin, 0, 0, 0);
			lblPay6.Margin = new Thickness(leftMargin, 0, 0, 0);
			lblPay7.Margin = new Thickness(leftMargin, 0, 0, 0);

			string extraText = " - yet to play";
			for (int inx = 0; inx < maxHandHistoryInx + 1; inx++)
			{
				switch (inx)
				{
					case 0:                  
						lblLine1.Text = handHistory[inx].multiplier.ToString() + "X" + extraText;
						lblLine1.TextColor = Color.White;
						break;
					case 1:
						lblLine2.Text = handHistory[inx].multiplier.ToString() + "X" + extraText;
						lblLine2.TextColor = Color.White;
						break;
					case 2:
						lblLine3.Text = handHistory[inx].multiplier.ToString() + "X" + extraText;
						lblLine3.TextColor = Color.White;
						break;
					case 3:
						lblLine4.Text = handHistory[inx].multiplier.ToString() + "X" + extraText;
						lblLine4.TextColor = Color.White;
						break;
					case 4:
						lblLine5.Text = handHistory[inx].multiplier.ToString() + "X" + extraText;
						lblLine5.TextColor = Color.White;
						break;
					case 5:
						lblLine6.Text = handHistory[inx].multiplier.ToString() + "X" + extraText;
						lblLine6.TextColor = Color.White;
						break;
					case 6:
						lblLine7.Text = handHistory[inx].multiplier.ToString() + "X" + extraText;
						lblLine7.TextColor = Color.White;
						break;
				}
			}

			// Set the 'next payout' for the most current hand
			int tempHandHistoryInx = handHistoryInx + 1;
			// When all seven slots are recorded, the next index is 7, which matches no case, so no
			// line is green.
			switch (tempHandHistoryInx)
			{
				case 0:
					lblLine1.Text = handHistory[tempHandHistoryInx].multiplier.ToString() + "X - next payout";
					lblLine1.TextColor = Color.YellowGreen;
					break;
				case 1:
					lblLine2.Text = handHistory[tempHandHistoryInx].multiplier.ToString() + "X - next payout";
					lblLine2.TextColor = Color.YellowGreen;
					break;
				case 2:
					lblLine3.Text = handHistory[tempHandHistoryInx].multiplier.ToString() + "X - next payout";
					lblLine3.TextColor = Color.YellowGreen;
					break;
				case 3:
					lblLine4.Text = handHistory[tempHandHistoryInx].multiplier.ToString() + "X - next payout";
					lblLine4.TextColor = Color.YellowGreen;
					break;
				case 4:
					lblLine5.Text = handHistory[tempHandHistoryInx].multiplier.ToString() + "X - next payout";
					lblLine5.TextColor = Color.YellowGreen;
					break;
				case 5:
					lblLine6.Text = handHistory[tempHandHistoryInx].multiplier.ToString() + "X - next payout";
					lblLine6.TextColor = Color.YellowGreen;
					break;
				case 6:
					lblLine7.Text = handHistory[tempHandHistoryInx].multiplier.ToString() + "X - next payout";
					lblLine7.TextColor = Color.YellowGreen;
					break;
			}

			// Show already played hands results
			int historyChangeTo = handHistoryInx + 1;

            // Recorded lines keep the white color from the first pass.
            for (int inx = 0; inx < historyChangeTo; inx++)
            {
                switch (inx)
                {
					case 0:
						lblLine1.Text = handHistory[inx].multiplier.ToString() + "X" + " - $" + handHistory[inx].amount.ToString();
                        break;
					case 1:
						lblLine2.Text = handHistory[inx].multiplier.ToString() + "X" + " - $" + handHistory[inx].amount.ToString();
						break;
					case 2:
						lblLine3.Text = handHistory[inx].multiplier.ToString() + "X" + " - $" + handHistory[inx].amount.ToString();
						break;
					case 3:
						lblLine4.Text = handHistory[inx].multiplier.ToString() + "X" + " - $" + handHistory[inx].amount.ToString();
						break;
					case 4:
						lblLine5.Text = handHistory[inx].multiplier.ToString() + "X" + " - $" + handHistory[inx].amount.ToString();
						break;
					case 5:
						lblLine6.Text = handHistory[inx].multiplier.ToString() + "X" + " - $" + handHistory[inx].amount.ToString();
						break;
					case 6:
						lblLine7.Text = handHistory[inx].multiplier.ToString() + "X" + " - $" + handHistory[inx].amount.ToString();
						break;
                }
            }
		}

		/// <summary>
		/// Splits a 1-based space number into gRow and gColumn: 8 gives row 1, column 1.
		/// </summary>
		private void SpaceNumToRC(int num)
		{
			gRow = (num - 1) / 6;
			gColumn = (num - 1) % 6;
		}

		// This handles a restarted screen.  Keeps track of where we were...
		private async void MainPage_Appearing(object sender, EventArgs e)
		{
			// Acts on the "nextAction" value left by the end-of-round buttons. NextRound reloads
			// round and turns and resets for the next round, NewGame also reloads the score, and
			// BackToMenu leaves the page. The value is cleared afterwards, so the same action does
			// not repeat on the next appearance.
			string tempNextAction = await GetData("nextAction");
			if (tempNextAction == "NextRound")
			{
				string tempRound = await GetData("round");
				int.TryParse(tempRound, out round);
				string tempTurns = await GetData("turns");
				int.TryParse(tempTurns, out turns);

				ShowShufflePopup(-1, "Shuffling...", "Game board is being reset...just a moment...");
				ResetForNewRound();
			}
			if (tempNextAction == "NewGame")
			{
				string tempScore = await GetData("score");
				int.TryParse(tempScore, out score);
				string tempRound = await GetData("round");
				int.TryParse(tempRound, out round);
				string tempTurns = await GetData("turns");
				int.TryParse(tempTurns, out turns);

				ShowShufflePopup(-1, "Shuffling...", "Getting ready for a new game\n...just a moment...");
				ResetForNewGame();
			}
			if (tempNextAction == "BackToMenu")
			{
				await Navigation.PopModalAsync();
			}

			await SetData("nextAction", "");
		}

		/// <summary>
		/// Same dispatch on "nextAction" as MainPage_Appearing, called directly by
		/// btnContinue_Clicked after it stores the next values.
		/// </summary>
		private async void PrepareForNextRound()
		{
			string tempNextAction = await GetData("nextAction");
			if (tempNextAction == "NextRound")
			{
				string tempRound = await GetData("round");
				int.TryParse(tempRound, out round);
				string tempTurns = await GetData("turns");
				int.TryParse(tempTurns, out turns);

				ShowShufflePopup(-1, "Shuffling...", "Game board is being reset...just a moment...");
				ResetForNewRound();
			}
			if (tempNextAction == "NewGame")
			{
				string tempScore = await GetData("score");
				int.TryParse(tempScore, out score);
				string tempRound = await GetData("round");
				int.TryParse(tempRound, out round);
				string tempTurns = await GetData("turns");
				int.TryParse(tempTurns, out turns);

				ShowShufflePopup(-1, "Shuffling...", "Getting ready for a new game...just a moment...");
				ResetForNewGame();
			}
			if (tempNextAction == "BackToMenu")
			{
				await Navigation.PopModalAsync();
			}

			await SetData("nextAction", "");
		}

		/// <summary>
		/// Keeps the page-size fields current and sizes the layouts from them. The main layout is
		/// 20 narrower and 10 shorter than the page. Each popup shade is made 1.5 times the page
		/// and pulled up-left by a negative margin, so it covers the whole screen behind its popup.
		/// </summary>
		private void MainPage_SizeChanged(object sender, EventArgs e)
		{
			ContentPage cp = (ContentPage)sender;
			double margin = 20;
			dblPageWidth = cp.Width;
			dblPageHeight = cp.Height;
			layoutEntirePage.WidthRequest = cp.Width - margin;
			layoutEntirePage.HeightRequest = cp.Height - (0.5 * margin);  // allows for iPhone notch
			gridEntirePage.WidthRequest = cp.Width - margin;
			gridEntirePage.HeightRequest = cp.Height - (0.5 * margin);  // allows for iPhon notch

			layoutTimedMessage.HeightRequest = dblPageHeight;
			layoutValidCountShade.HeightRequest = dblPageHeight;

			// I'm centering because I don't know the width of the control until afrter I pop it up but what I do have
			// is still off becasue the panel is visibleafter the button is pressed, so compensate by adding to the rigt
			// twice the adjustment on the left, so it is centered with the layout's rectangualr area

			layoutTimedMessageShade.Margin = new Thickness(-150, -250, 0, 0);
			layoutTimedMessageShade.WidthRequest = dblPageWidth * 1.50;
			layoutTimedMessageShade.HeightRequest = dblPageHeight * 1.50;
			layoutTimedMessageShade.TranslationY = -5;

			layoutValidCountShade.Margin = new Thickness(-150, -250, 0, 0);
			layoutValidCountShade.WidthRequest = dblPageWidth * 1.50;
			layoutValidCountShade.HeightRequest = dblPageHeight * 1.50;
			layoutValidCountShade.TranslationY = -5;

			layoutEndRoundShade.Margin = new Thickness(-150, -250, 0, 0);
			layoutEndRoundShade.WidthRequest = dblPageWidth * 1.50;
			layoutEndRoundShade.HeightRequest = dblPageHeight * 1.50;
			layoutEndRoundShade.TranslationY = -5;

			layoutWaitMessageShadeMain.Margin = new Thickness(-150, -250, 0, 0);
			layoutWaitMessageShadeMain.WidthRequest = dblPageWidth * 1.50;
			layoutWaitMessageShadeMain.HeightRequest = dblPageHeight * 1.50;
			layoutWaitMessageShadeMain.TranslationY = -5;

			layoutClearScreenLock.Margin = new Thickness(-150, -250, 0, 0);
			layoutClearScreenLock.WidthRequest = dblPageWidth * 1.50;
			layoutClearScreenLock.HeightRequest = dblPageHeight * 1.50;
			layoutClearScreenLock.TranslationY = -5;

			// Try to center the entire layout grid on Android Tablets
			if (Device.OS == TargetPlatform.Android && Device.Idiom == TargetIdiom.Tablet)
			{
				// On Android tablets the layout is scaled 1.65 times and pushed down by a share of
				// the page height, e.g. 760 / 3.8 = 200.
				double divisor = dblPageHeight / 3.8f;
				layoutEntirePage.Margin = new Thickness(0, divisor, 0, 0);
				layoutEntirePage.Scale = 1.65f;
			}


			// Centers the wait message from its current width.
			double centerLeft = (dblPageWidth - layoutWaitMessageMain.Width) * 0.50;
			layoutWaitMessageMain.Margin = new Thickness(centerLeft, 0, 0, 0);
		}

		/// <summary>
		/// Shows a title and text in the shared message panel and starts a one-shot timer that
		/// hides it after interval ms. The shuffle popup uses the same panel and labels, so one
		/// replaces the other.
		/// </summary>
		private void ShowTimedPopup(int action, string promptTitle, string promptText, int interval)
		{
			lblPromptTitle.Text = promptTitle;
			lblPrompt.Text = promptText;

			// I'm centering because I don't know the width of the control until afrter I pop it up but what I do have
			// is still off becasue the panel is visibleafter the button is pressed, so compensate by adding to the rigt
			// twice the adjustment on the left, so it is centered with the layout's rectangualr area
			double centerLeft = (dblPageWidth - layoutTimedMessage.Width) * 0.50;
			layoutTimedMessage.Margin = new Thickness(centerLeft, 0, 0, 0);
			layoutTimedMessageShade.Margin = new Thickness(-150, -250, 0, 0);

			layoutTimedMessage.IsVisible = true;
			layoutTimedMessageShade.IsVisible = true;
			StartTimedMsgTimerToHide(interval);
		}

		private void HideTimedPopup(int action)
		{
			layoutTimedMessage.IsVisible = false;
			layoutTimedMessageShade.IsVisible = false;
		}

		/// <summary>
		/// Same panel as ShowTimedPopup but with no timer; it stays up until HideShufflePopup,
		/// which ShuffleGameCards calls at its end.
		/// </summary>
		private void ShowShufflePopup(int action, string promptTitle, string promptText)
		{
			lblPromptTitle.Text = promptTitle;
			lblPrompt.Text = promptText;

			// I'm centering because I don't know the width of the control until afrter I pop it up but what I do have
			// is still off becasue the panel is visibleafter the button is pressed, so compensate by adding to the rigt
			// twice the adjustment on the left, so it is centered with the layout's rectangualr area
			double centerLeft = (dblPageWidth - layoutTimedMessage.Width) * 0.50;
			layoutTimedMessage.Margin = new Thickness(centerLeft, 0, 0, 0);
			layoutTimedMessageShade.Margin = new Thickness(-150, -250, 0, 0);

			layoutTimedMessage.IsVisible = true;
			layoutTimedMessageShade.IsVisible = true;
		}

		private void HideShufflePopup(int action)
		{
			layoutTimedMessage.IsVisible = false;
			layoutTimedMessageShade.IsVisible = false;
		}

		/// <summary>
		/// Runs an action code once after a delay: 1 bust, 2 too low, 3 score a hand, 4 end of
		/// round, 9 reload the round, 10 rebuild the board. The code is kept in a field, not in the
		/// timer state, so the tick runs whatever code was stored last. A new call also replaces
		/// the handle, and only that timer stays reachable for disposal.
		/// </summary>
		public void DeferredAction(int action, int milliseconds)
		{
			_deferredActionIndex = action;
			deferredActionHandle = new DeferredActionHandle();
			// A period of 0 makes the timer fire once, on a thread-pool thread.
			System.Threading.Timer timer = new System.Threading.Timer(DeferredActionTick, deferredActionHandle, milliseconds, 0);
			deferredActionHandle.tmr = timer;
		}

		/// <summary>
		/// Timer callback that posts all its work to the UI thread, since it changes controls. It
		/// first refreshes the turn-limit warning and releases the tap lock set on the third card,
		/// then runs the stored action.
		/// </summary>
		public async void DeferredActionTick(System.Object state)
		{
			Device.BeginInvokeOnMainThread(async () =>
			{
				CheckForTurnsOverLimit();
				UnlockScreen();
				switch (_deferredActionIndex)
				{
					// Bust
					case 1:
						// On a regular turn the cards go back face-down and stay in play, and no
						// slot is used.
						if (turns <= turnsPerRound)
						{
							string busted = "Bust: " + total.ToString();
							string YouBusted = "You drew a " + total.ToString() + ", which is a bust.\nThe cards go back.";
							int msgHide = 1500;
							// The turn that reaches the limit keeps its message up for 4 seconds
							// instead of 1.5.
							if (turns == turnsPerRound) { msgHide = 4000; }
							PlaySfx("nff-wrong.wav");
							ShowTimedPopup(-1, busted, YouBusted, msgHide);
							// Turn the cards face-down after giving user time
							TurnCardsBackOver(1000, 1);
							IssueFirstCardOrPleaseWaitMsg();
						}
						else
						{
							// Past the limit, a bust is recorded as a $0 slot and its cards are
							// removed from play.
							string busted = "Bust: " + total.ToString();
							string YouBusted = "You drew a " + total.ToString() + ", which is a bust.  You get 0 for this hand.";
							int msgHide = 1500;
							if (turns == turnsPerRound) { msgHide = 4000; }
							PlaySfx("nff-prompt.wav");
							ShowTimedPopup(-1, busted, YouBusted, msgHide);
							// Turn the cards face-down after giving user time
							TurnCardsBackOver(1000, 2);
							IssueFirstCardOrPleaseWaitMsg();
							handHistoryInx++;
							await SetData("handHistoryInx", handHistoryInx.ToString());
							handHistory[handHistoryInx].amount = 0;
							UpdateHandHistoryInValidCountPopup();
							UpdateStatus();
							CountCardsLeft();
							// Filling the seventh slot ends the round after the delay.
							if (handHistoryInx == maxHandHistoryInx)
							{
								DeferredAction(4, 2500);
							}
							if (handHistoryInx + 1 > maxHandHistoryInx)
							{
								txtMult.Text = "--";
							}
						}
						break;
					// Too Low
					case 2:
						if (turns <= turnsPerRound)
						{
							string tooLow = "Too Low: " + total.ToString();
							string YouDrewTooLow = "You drew a " + total.ToString() + ", which has no value.\nThe cards go back.";
							int msgHide = 1500;
							if (turns == turnsPerRound) { msgHide = 4000; }
							PlaySfx("nff-prompt.wav");
							ShowTimedPopup(-1, tooLow, YouDrewTooLow, msgHide);
							// Turn the cards face-down after giving user time
							TurnCardsBackOver(1000, 1);
							IssueFirstCardOrPleaseWaitMsg();
						}
						else
						{
							string tooLow = "Too Low: " + total.ToString();
							string YouDrewTooLow = "You drew a " + total.ToString() + ", which has no value. You get 0 for this hand.";
							int msgHide = 1500;
							if (turns == turnsPerRound) { msgHide = 4000; }
							PlaySfx("nff-prompt.wav");
							ShowTimedPopup(-1, tooLow, YouDrewTooLow, msgHide);
							// Turn the cards face-down after giving user time
							TurnCardsBackOver(1000, 2);
							IssueFirstCardOrPleaseWaitMsg();

							handHistoryInx++;
							await SetData("handHistoryInx", handHistoryInx.ToString());
							handHistory[handHistoryInx].amount = 0;
							UpdateHandHistoryInValidCountPopup();
							UpdateStatus();
							CountCardsLeft();
							if (handHistoryInx == maxHandHistoryInx)
							{
								DeferredAction(4, 1000);
							}
							if (handHistoryInx + 1 > maxHandHistoryInx)
							{
								txtMult.Text = "--";
							}
						}
						break;
					// validate cards (3 good cards!)
					case 3:

						// mutiplier is for updating the handHistory arrat so can pass multiplier until we've used all 6 hand multipliers
						int val = GetValueFromPaySchedule(round, total);
						// handNumber is the 1-based number of the slot this hand would fill: with
						// handHistoryInx -1 it is hand 1. Hands 3 and 6 pay double and hand 7
						// triple, matching the multipliers set in ResetHandHistory. E.g. a 20 in
						// round 1 on hand 7 pays 50 x 3 = 150.
						int multiplier = 1;
						int handNumber = handHistoryInx + 2;
						switch (handNumber)
						{
							case 3:
								multiplier = 2;
								break;
							case 6:
								multiplier = 2;
								break;
							case 7:
								multiplier = 3;
								break;
							default:
								multiplier = 1;
								break;
                        }
						String strMultiplier = string.Empty;
						if (multiplier == 2)
						{
							strMultiplier = "This hand is worth DOUBLE. ";
						}
						if (multiplier == 3)
						{
							strMultiplier = "This hand is worth TRIPLE. ";
						}
						actualValue = val * multiplier;

						string promptTitle = "Total: " + total.ToString() + ", Value: $" + val.ToString();
						string promptText = "You drew " + total.ToString() + ".  " + strMultiplier + "This combination has a value of $" + actualValue.ToString() + ".  Do you want to keep these cards?";  // with multiplier shown too
						// Regular turn: the player decides with the keep buttons, and the slot is
						// filled in btnYesKeepCards_Clicked.
						if (turns <= turnsPerRound)
						{
							gRecapOnly = false;
							ShowValidCountPopup(-1, promptTitle, promptText, gRecapOnly, 1000);
							// If all seven slots are already recorded, the end-of-round action is
							// queued as well.
							if (handHistoryInx == maxHandHistoryInx)
							{
								IssueFirstCardOrPleaseWaitMsg();
								DeferredAction(4, 1000);
							}
						}
						else
						{
							// Past the limit the hand is taken as is. A zero-value hand scores
							// nothing, and only a Dismiss button is shown.
							if (actualValue > 0)
							{
								string handValueText = "This combination has a value of $" + actualValue.ToString() + ".  This will be added to your score.";
								promptText = "You drew " + total.ToString() + ".  " + strMultiplier + handValueText;
							}
							else
							{
								promptText = "You get nothing for this hand.";
							}
							IssueFirstCardOrPleaseWaitMsg();
							btnYesKeepCards.IsVisible = false;
							btnNoDontKeepCards.IsVisible = false;
							btnDismissValidCountDialog.IsVisible = true;
							gRecapOnly = false;
							ShowValidCountPopup(-1, promptTitle, promptText, gRecapOnly, 1000);
							// Need to give the user a single confirm-click to continue
							score += actualValue;
							scoreForThisRound += actualValue;
							// The slot is recorded before the player dismisses, so
							// btnDismissValidCountDialog_Clicked finds the index already advanced.
							handHistoryInx++;
							await SetData("handHistoryInx", handHistoryInx.ToString());
							handHistory[handHistoryInx].amount = actualValue;
							UpdateHandHistoryInValidCountPopup();
							UpdateStatus();
							CountCardsLeft();
							if (handHistoryInx + 1 > maxHandHistoryInx)
							{
								txtMult.Text = "--";
							}
						}
						break;
					case 4:
						// Stores this round's score under round1score, round2score or round3score
						// for the end dialog to total.
						switch (round)
						{
							case 1:
								await SetData("round1score", scoreForThisRound.ToString());
								break;
							case 2:
								await SetData("round2score", scoreForThisRound.ToString());
								break;
							case 3:
								await SetData("round3score", scoreForThisRound.ToString());
								break;
						}
						PlaySfx("nff-got-news-a.wav");
						ShowEndOfRoundDialog();
						break;
					// Call routine through dalayed method, to allow Popup to show Shuffle first...
					case 9:
						string tempRound = await GetData("round");
						int.TryParse(tempRound, out round);
						IssueFirstCardOrPleaseWaitMsg();
						ResetForNewRound();
						break;
					// Call routine through dalayed method, to allow Popup to show Shuffle first...
					case 10:
						// Rebuilds the board after ResetForNewRound's 500 ms delay, then retallies
						// the counts and the header.
						IssueFirstCardOrPleaseWaitMsg();
						ResetGameBoard();
						SetUpCardCounterBoard();
						UpdateStatus();
						break;
				}


			});
		}

		/// <summary>
		/// Posts the idle chatter to the UI thread. It shows a wait message once the last slot
		/// index is reached, otherwise the prompt for a first card.
		/// </summary>
		public void IssueFirstCardOrPleaseWaitMsg()
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				if (handHistoryInx >= maxHandHistoryInx)
				{
					txtChatter.Text = "Just a moment...";
					txtChatter.TextColor = Color.Orange;
					return;
				}
				txtChatter.Text = "Choose a first card.";
				txtChatter.TextColor = Color.White;
				return;
			});
		}

		/// <summary>
		/// Disposes the timer of the most recent DeferredAction; earlier timers are no longer
		/// referenced here.
		/// </summary>
		public void DeferredActionDiscardTimer()
		{
			if (deferredActionHandle.tmr != null)
			{
				deferredActionHandle.tmr.Dispose();
				deferredActionHandle.tmr = null;
			}
		}

		//****************Popup Round/Game End Dialog ********************
		public void ShowEndOfRoundDialog()
		{
			// Fills the score table and end message first, then centers and shows the end panel,
			// hiding the wait overlay the last hand may have shown.
			EndOfRoundProcessing();
			// I'm centering because I don't know the width of the control until afrter I pop it up but what I do have
			// is still off becasue the panel is visibleafter the button is pressed, so compensate by adding to the rigt
			// twice the adjustment on the left, so it is centered with the layout's rectangualr area
			double centerLeft = (dblPageWidth - layoutEndRound.Width) * 0.50;
			layoutEndRound.Margin = new Thickness(centerLeft, 0, 0, 0);

			layoutWaitMessageMain.IsVisible = false;
			layoutWaitMessageShadeMain.IsVisible = false;
			layoutEndRound.IsVisible = true;
			layoutEndRoundShade.IsVisible = true;
		}

		/// <summary>
		/// Reads the three stored round scores and shows them and their sum; empty or missing
		/// scores count as 0. It then sets the message for the round just ended. After round 3 it
		/// also rates the game and saves it to the score history.
		/// </summary>
		private async void EndOfRoundProcessing()
		{
			txtRound1Score.Text = await GetData("round1score");
			txtRound2Score.Text = await GetData("round2score");
			txtRound3Score.Text = await GetData("round3score");
			int.TryParse(txtRound1Score.Text, out int score1);
			int.TryParse(txtRound2Score.Text, out int score2);
			int.TryParse(txtRound3Score.Text, out int score3);
			int totalScoreAllRounds = score1 + score2 + score3;
			txtTotalScore.Text = totalScoreAllRounds.ToString();

		 
                switch (round)
                {
					// pre-Round 2
					case 1:
						lblMsg.Text = "That's the end of Round 1!";
						lblMsg2.Text = "In Round 2 there will be a Joker.  You can use the Joker to make 20's or 21's easily since it's worth 0. In Round 2, you can score with a 16!";
						btnBackToMenu.IsVisible = false;
						break;
					// pre-Round 3
					case 2:
						lblMsg.Text = "That's the end of Round 2!";
						lblMsg2.Text = "In Round 3 there will be TWO Jokers! Use Jokers to make 20's or 21's with two other cards. In Round 3, you can score with a 15!";
						btnBackToMenu.IsVisible = false;
						break;
					// Game End
					case 3:
						lblMsg.Text = "That's game!\nHere's your final score!";
						// Best possible game: every hand is 21 and the multipliers sum to 11 per
						// round, giving 11 x (100 + 125 + 150) = 4125.
						int perfectScore = 4125;
						float myScore = score;
						float possibleScore = perfectScore;
						// Uses the running score, not the stored round sums. E.g. 3300 gives 80%,
						// which does not earn "Great job", since that needs more than 80.
						float percentScore = 100.00f * (myScore / possibleScore);
                        lblMsg2.Text = "You earned " + percentScore.ToString("##0") + "% of the possible chips.\nA perfect game is $" + perfectScore.ToString("#,##0") + " in chips.";
						string remarks = string.Empty;
						if (percentScore > 80.00f)
						{
							remarks = remarks + " Great job!!!";
						}
                        if (percentScore >= 100.000000f)
                        {
                            remarks = remarks + " PERFECT GAME!!!";
                        }
						if (remarks != string.Empty)
						{
							lblMsg2.Text = lblMsg2.Text + remarks;
						}

						// The game time is stored as text with minute precision.
						AddScoreToHistory(DateTime.Now.ToString("yyyy-MM-dd @ HH:mm"), myScore, percentScore, string.Empty, string.Empty);
						btnContinue.Text = "Play Again";
						btnBackToMenu.IsVisible = true;
						break;
				}
		}

		/// <summary>
		/// Inserts one finished game, with score and percent truncated to whole numbers. Once there
		/// are more than 15 rows, it deletes the first row the table query returns, so a table
		/// holding at most 15 rows stays at 15. Database errors are swallowed.
		/// </summary>
		private void AddScoreToHistory(string date, float score, float percent, string rmk1, string rmk2)
		{
			try
			{
				ScoreHistory scoreRow = new ScoreHistory
				{
					GameDate = date,
					FinalScore = (int)score,
					Percent = (int)percent,
					Remarks1 = rmk1,
					Remarks2 = rmk2
				};
				dbconn.Insert(scoreRow);

				var table = new TableQuery<ScoreHistory>(dbconn);
				if (table.Count() > 15)
				{
					var scoreItem = table.ElementAt(0);
					dbconn.Delete(scoreItem);
				}
			}
			catch (Exception)
			{
			}
		}
		//************ Popup ********************/

		public void StartTimedMsgTimerToHide(int milliseconds)
		{
            // One-shot timer that hides the message panel; the handle lets the tick dispose it.
            timedMsgHandle = new TimedMsgHandle();
			System.Threading.Timer timer = new System.Threading.Timer(TimedMsgTick, timedMsgHandle, milliseconds, 0);
			timedMsgHandle.tmr = timer;
		}

		public void TimedMsgTick(System.Object state)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				layoutTimedMessage.IsVisible = false;
				layoutTimedMessageShade.IsVisible = false;
				return;
			});
			// Disposed right after posting the hide, since the timer only fires once.
			TimedMsgDiscardTimer();
		}

		public void TimedMsgDiscardTimer()
		{
			if (timedMsgHandle.tmr != null)
			{
				timedMsgHandle.tmr.Dispose();
				timedMsgHandle.tmr = null;
			}
		}

		//************ WaitMain Popup ********************/

		public void StartWaitMsgTimerToHide(int milliseconds)
		{
			// Same one-shot pattern as the timed message, for the wait overlay.
			waitMsgHandle = new WaitMsgHandle();
			System.Threading.Timer timer = new System.Threading.Timer(WaitMsgTick, waitMsgHandle, milliseconds, 0);
			waitMsgHandle.tmr = timer;
		}

		public void WaitMsgTick(System.Object state)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				layoutWaitMessageMain.IsVisible = false;
				layoutWaitMessageShadeMain.IsVisible = false;
				return;
			});
			WaitMsgDiscardTimer();
		}

		public void WaitMsgDiscardTimer()
		{
			if (waitMsgHandle.tmr != null)
			{
				waitMsgHandle.tmr.Dispose();
				waitMsgHandle.tmr = null;
			}
		}



		//************ Valid Count Popup ********************/

        private void ShowValidCountPopup(int action, string promptTitle, string promptText, bool recapOnly, int interval)
        {
			// Shows the hand popup in one of two modes. Recap mode hides the card rows and shows
			// only the history, the pay list and a Dismiss button. The other mode shows the three
			// drawn cards, their total and round value. It offers keep/discard buttons within the
			// turn limit or Dismiss past it, and needs three entries in drawnCards. The interval
			// argument is not used here.
			txtHandCard1.FontSize = cardFontSize;
			txtHandCard2.FontSize = cardFontSize;
			txtHandCard3.FontSize = cardFontSize;
			txtHandCard1.FontAttributes = FontAttributes.None;
			txtHandCard2.FontAttributes = FontAttributes.None;
			txtHandCard3.FontAttributes = FontAttributes.None;
			// Make the font look like a card
			SetCustomFont(GlobalCardFontName, txtHandCard1);
			SetCustomFont(GlobalCardFontName, txtHandCard2);
			SetCustomFont(GlobalCardFontName, txtHandCard3);

			// Shows the red turn-limit warning inside the popup as well, once turns has reached
			// the limit.
			CheckForTurnsOverLimit();
			if (recapOnly == true)
			{
				stkValidCount.HeightRequest = 380;
				stkValidCountHeader.IsVisible = false;
				lblHandCard1.IsVisible = false;
				lblHandCard2.IsVisible = false;
				lblHandCard3.IsVisible = false;
				btnYesKeepCards.IsVisible = false;
				btnNoDontKeepCards.IsVisible = false;
				btnDismissValidCountDialog.IsVisible = true;

				txtHandCount.IsVisible = false;
				txtHandValue.IsVisible = false;
				txtHandCard1.IsVisible = false;
				txtHandCard2.IsVisible = false;
				txtHandCard3.IsVisible = false;

				lblValidCountPrompt.Text = promptText;
			}
			else
			{
				stkValidCount.HeightRequest = 480;
				// Special adjustments for iOS only
				if (Device.OS == TargetPlatform.iOS)
				{
					// iOS gets a slightly shorter panel, 460 instead of 480.
					stkValidCount.HeightRequest = 460;
				}
				stkValidCountHeader.IsVisible = true;
				lblHandCard1.IsVisible = true;
				lblHandCard2.IsVisible = true;
				lblHandCard3.IsVisible = true;
				if (turns <= turnsPerRound)
				{
					btnYesKeepCards.IsVisible = true;
					btnNoDontKeepCards.IsVisible = true;
					btnDismissValidCountDialog.IsVisible = false;
				}
				else
				{
					btnYesKeepCards.IsVisible = false;
					btnNoDontKeepCards.IsVisible = false;
					btnDismissValidCountDialog.IsVisible = true;
				}
				// Show card selected
				txtHandCount.IsVisible = true;
				txtHandValue.IsVisible = true;
				txtHandCard1.IsVisible = true;
				txtHandCard2.IsVisible = true;
				txtHandCard3.IsVisible = true;
				txtHandCount.Text = total.ToString();
				txtHandValue.Text = "$" + GetValueFromPaySchedule(round, total).ToString();
				for (int inx = 0; inx < 3; inx++)
				{
					// Points at the matching fixed label, so the card color can be set below.
					Label myLabel = new Label();
					switch (inx)
					{
						case 0: 
							txtHandCard1.Text = drawnCards[inx].card;
							myLabel = txtHandCard1;
							break;
						case 1: 
							txtHandCard2.Text = drawnCards[inx].card;
							myLabel = txtHandCard2;
							break;
						case 2: 
							txtHandCard3.Text = drawnCards[inx].card;
							myLabel = txtHandCard3;
							break;
					}
					string tappedSuit = drawnCards[inx].card.Substring(1, 1);
					// Handle red cards vs. back cards
					if (tappedSuit == "d" || tappedSuit == "h" || tappedSuit == "r")
					{
						myLabel.Style = (Style)Resources["StyleRedCardShowing"];
						myLabel.TextColor = Color.Red;
					}
					else
					{
						myLabel.Style = (Style)Resources["StyleBlackCardShowing"];
						myLabel.TextColor = Color.Black;
					}

				}
			}
			lblValidCountPrompt.Text = promptText;
			lblGameScore.Text = score.ToString();
			// Centered from the panel's current width.
			double centerLeft = (dblPageWidth - layoutValidCount.Width) * 0.50;
			layoutValidCount.Margin = new Thickness(centerLeft, 0, 0, 0);


			// Special sound of YAY if at 21
			if (recapOnly == false)
			{
				// A 21 gets its own sound; other hands share one.
				if (total == 21)
				{
					PlaySfx("nff-bravo.wav");
				}
				else
				{
					PlaySfx("nff-choice-good.wav");
				}
			}
			layoutValidCount.IsVisible = true;
			layoutValidCountShade.IsVisible = true;
		}

		/// <summary>
		/// One-shot timer that hides the valid-count popup after the delay.
		/// </summary>
		public void StartValidCountPopupTimer(int milliseconds)
		{
            validCountHandle = new ValidCountHandle();
			System.Threading.Timer timer = new System.Threading.Timer(ValidCountTick, validCountHandle, milliseconds, 0);
			validCountHandle.tmr = timer;
		}

		public void ValidCountTick(System.Object state)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				HideValidCountPopup(-1);
				return;
			});
			ValidCountDiscardTimer();
		}

		private void HideValidCountPopup(int action)
		{
			layoutValidCount.IsVisible = false;
			layoutValidCountShade.IsVisible = false;
		}

		public void ValidCountDiscardTimer()
		{
			if (validCountHandle.tmr != null)
			{
				validCountHandle.tmr.Dispose();
				validCountHandle.tmr = null;
			}
		}

		/// <summary>
		/// Hides the full-screen overlay that blocks taps while a hand is evaluated.
		/// </summary>
		public void UnlockScreen()
		{
			layoutClearScreenLock.IsVisible = false;
		}

		/// <summary>
		/// Keeps a paying hand: its cards leave play after 500 ms, actualValue is added to both
		/// scores and recorded in the next slot. The slot amount is recomputed from the slot
		/// multiplier and pay table, which gives the same number as actualValue. When the seventh
		/// slot is filled, the end-of-round action follows in 2.5 s and a wait overlay covers the
		/// page; otherwise the header shows the next slot's multiplier.
		/// </summary>
		private async void btnYesKeepCards_Clicked(object sender, EventArgs e)
		{
			HideValidCountPopup(-1);
			TurnCardsBackOver(500, 2);
			IssueFirstCardOrPleaseWaitMsg();
			score = score + actualValue;
			scoreForThisRound = scoreForThisRound + actualValue;
			handHistoryInx = handHistoryInx + 1;
			await SetData("handHistoryInx", handHistoryInx.ToString());
			handHistory[handHistoryInx].amount = handHistory[handHistoryInx].multiplier * GetValueFromPaySchedule(round, total);
			UpdateHandHistoryInValidCountPopup();
			UpdateStatus();
			CountCardsLeft();
			if (handHistoryInx == maxHandHistoryInx)
			{
				DeferredAction(4, 2500);
			}
			int tempHandHistoryInx = handHistoryInx + 1;
			if (tempHandHistoryInx <= maxHandHistoryInx)
			{
				txtMult.Text = handHistory[tempHandHistoryInx].multiplier.ToString() + "X";
			}
			else
			{
				txtMult.Text = "--";
				// invoke popup
				txtChatter.TextColor = Color.Orange;
				txtChatter.Text = "Just a moment...";
				Device.BeginInvokeOnMainThread(() =>
				{
					layoutWaitMessageMain.IsVisible = true;
					layoutWaitMessageShadeMain.IsVisible = true;
					return;
				});
			}

		}

		/// <summary>
		/// Discards a paying hand: the cards go back face-down and stay in play, and no slot is
		/// used. EvaluateDraw has already counted the turn.
		/// </summary>
		private async void btnNoDontKeepCards_Clicked(object sender, EventArgs e)
		{
			HideValidCountPopup(-1);
			TurnCardsBackOver(500, 1);
			IssueFirstCardOrPleaseWaitMsg();
			UnlockScreen();
		}

		/// <summary>
		/// Dismiss is used for recaps and for forced hands past the limit; the slot was already
		/// recorded by the deferred action. Only a forced hand's cards are removed from play: a
		/// recap has no hand of its own.
		/// </summary>
		private void btnDismissValidCountDialog_Clicked(object sender, EventArgs e)
		{
			// This is used to dismiss the recap screen, it returns differently since we can be 'hung'
			// on an end-of-round turn...
			HideValidCountPopup(-1);
			if (gRecapOnly == false)
			{
				TurnCardsBackOver(500, 2);
			}
			if (handHistoryInx == maxHandHistoryInx)
			{
				DeferredAction(4, 500);
			}
			// With slots still open, the next multiplier is shown and the tap lock released; when
			// none remain, the wait overlay stays up until the end-of-round dialog.
			if (handHistoryInx + 1 <= maxHandHistoryInx)
			{
				txtMult.Text = handHistory[handHistoryInx + 1].multiplier.ToString() + "X";
				UnlockScreen();
			}
			else
			{
				txtMult.Text = "--";
				// Show the waiting dialog...
				Device.BeginInvokeOnMainThread(() =>
				{
					layoutWaitMessageMain.IsVisible = true;
					layoutWaitMessageShadeMain.IsVisible = true;
					return;
				});
			}
		}

		/// <summary>
		/// Opens the popup in recap mode. gRecapOnly stays true until the next scored hand sets it
		/// false, which tells Dismiss not to remove any cards.
		/// </summary>
		private void btnShowHandHistory_Clicked(object sender, EventArgs e)
		{
			gRecapOnly = true;
			ShowValidCountPopup(-1, "", "Here's the hands you've accumulated so far, along with the pay schedule for this round.", gRecapOnly, 0);
		}

		/// <summary>
		/// After the delay, either returns the hand's cards face-down (action 1) or removes them
		/// from play (action 2), then empties the hand. As with DeferredAction, the action code
		/// lives in one field shared by all pending calls.
		/// </summary>
		public void TurnCardsBackOver(int milliseconds, int action)
		{
			_turnCardsBackOverIndex = action;
			turnCardsBackOverHandle = new TurnCardsBackOverHandle();
			System.Threading.Timer timer = new System.Threading.Timer(TurnCardsBackOverTick, turnCardsBackOverHandle, milliseconds, 0);
			turnCardsBackOverHandle.tmr = timer;
		}

		public void TurnCardsBackOverTick(System.Object state)
		{
			// Acts only on a full hand; if drawnCards does not hold exactly three cards, the tick
			// does nothing.
			if (drawnCards.Count == 3)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					switch (_turnCardsBackOverIndex)
					{
						case 1:
							for (int cardInx = 0; cardInx < 3; cardInx++)
							{
								int spaceNum = drawnCards[cardInx].index + 1;
								ReturnSpace(spaceNum);
							}
							break;
						case 2:
							for (int cardInx = 0; cardInx < 3; cardInx++)
							{
								int spaceNum = drawnCards[cardInx].index + 1;
								RemoveSpaceFromPlay(spaceNum);
							}
							break;
					}
					// Emptying the hand and zeroing the live total lets the next tap start a new
					// hand; UpdateHandTotal also saves state.
					drawnCards = new List<CardValueInfo>(3);
					runningTotal = 0;
					UpdateHandTotal();
				});
				TurnCardsBackOverDiscardTimer();
			}
		}

		public void TurnCardsBackOverDiscardTimer()
		{
			if (turnCardsBackOverHandle.tmr != null)
			{
				turnCardsBackOverHandle.tmr.Dispose();
				turnCardsBackOverHandle.tmr = null;
			}
		}

		/// <summary>
		/// Returns the value of the first LocalData row with this key, or an empty string when
		/// there is none or dbconn is null; any other exception leaves the result null. There is no
		/// await, so the task is already complete when returned and callers continue synchronously.
		/// </summary>
		public async Task<string> GetData(string key)
		{
			string dbValue = null;

			try
			{
				var data = dbconn.Query<LocalData>("SELECT * FROM [LocalData] WHERE key = ?", key);
				if (data.Count > 0)
				{
					dbValue = data[0].Value;
				}
				else
				{
					dbValue = string.Empty;
				}
			}
			catch (NullReferenceException)
			{
				dbValue = string.Empty;
			}
			catch (Exception)
			{
			}
			return dbValue;
		}

		/// <summary>
		/// Updates every row with this key, or inserts one when none exists. Errors are swallowed,
		/// so a failed write is silent.
		/// </summary>
		public async Task SetData(string key, string value)
		{
			try
			{
				var data = dbconn.Query<LocalData>("SELECT * FROM [LocalData] WHERE key = ?", key);
				if (data.Count > 0)
				{
					for (int xx = 0; xx < data.Count; xx++)
					{
						data[xx].Value = value;
						dbconn.Update(data[xx]);
					}
				}
				else
				{
					LocalData newData = new LocalData
					{
						Key = key,
						Value = value
					};
					dbconn.Insert(newData);
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Deletes only the first row matching the key.
		/// </summary>
		public async Task RemoveData(string key)
		{
			try
			{
				var data = dbconn.Query<LocalData>("SELECT * FROM [LocalData] WHERE key = ?", key);
				if (data.Count > 0)
				{
					dbconn.Delete(data[0]);
				}

			}
			catch (Exception)
			{
			}
		}

		private void PrintGameBoard()
		{
			for (int outInx = 0; outInx < gameCards.Count; outInx++)
			{
			}
		}

		/// <summary>
		/// Sets a label's font family in the form each platform expects. For "Antonio" that is
		/// "/Assets/Fonts/Antonio.ttf#Antonio" on Windows, "Antonio.ttf#Antonio" on Android and
		/// "Antonio" on iOS. Other platforms leave the font unchanged.
		/// </summary>
		public void SetCustomFont(string fontName, Label labelObj)
		{
			switch (Device.OS)
			{
				case TargetPlatform.Windows:
					string fontId1 = "/Assets/Fonts/" + fontName + ".ttf#" + fontName;
					labelObj.FontFamily = Device.OnPlatform(
						null,   // platform type for iOS
						null, // platform type for Android
						fontId1);  // platform type for WinPhone/UWP
					return;
				case TargetPlatform.Android:
					string fontId2 = fontName + ".ttf#" + fontName;
					labelObj.FontFamily = Device.OnPlatform(
						null,  // platform type for iOS
						fontId2,  // platform type for Android
						null);   // platform type for WinPhone/UWP
					return;
				case TargetPlatform.iOS:
					string fontId3 = fontName;
					labelObj.FontFamily = Device.OnPlatform(
						fontId3,    // platform type for iOS
						null, // platform type for Android
						null);  // platform type for WinPhone/UWP
					return;
			}
		}
		/// <summary>
		/// Same as the label overload, for buttons.
		/// </summary>
		public void SetCustomFont(string fontName, Button buttonObj)
		{
			switch (Device.OS)
			{
				case TargetPlatform.Windows:
					string fontId1 = "/Assets/Fonts/" + fontName + ".ttf#" + fontName;
					buttonObj.FontFamily = Device.OnPlatform(
						null,   // platform type for iOS
						null, // platform type for Android
						fontId1);  // platform type for WinPhone/UWP
					return;
				case TargetPlatform.Android:
					string fontId2 = fontName + ".ttf#" + fontName;
					buttonObj.FontFamily = Device.OnPlatform(
						null,  // platform type for iOS
						fontId2,  // platform type for Android
						null);   // platform type for WinPhone/UWP
					return;
				case TargetPlatform.iOS:
					string fontId3 = fontName;
					buttonObj.FontFamily = Device.OnPlatform(
						fontId3,    // platform type for iOS
						null, // platform type for Android
						null);  // platform type for WinPhone/UWP
					return;
			}
		}

		/// <summary>
		/// Applies the title, text, numbers and card fonts to the fixed controls, with sizes for
		/// the header values and card counter board. AdjustForPlatform runs earlier in the
		/// constructor, so the 48-point header values set here replace the sizes it set for Windows
		/// and iOS.
		/// </summary>
		public void SetCustomFonts()
		{
			// 'Fun' fonts
			SetCustomFont(GlobalTextFontName, lblScore);
			SetCustomFont(GlobalTextFontName, lblTurns);
			SetCustomFont(GlobalTextFontName, lblRound);
			SetCustomFont(GlobalTextFontName, lblMult);
			SetCustomFont(GlobalTextFontName, lblHandTotal);

			SetCustomFont(GlobalNumbersFontName, txtScore);
			SetCustomFont(GlobalNumbersFontName, txtTurns);
			SetCustomFont(GlobalNumbersFontName, txtRound);
			SetCustomFont(GlobalNumbersFontName, txtMult);
			SetCustomFont(GlobalNumbersFontName, txtHandTotal);

			txtScore.FontSize = 48;
			txtTurns.FontSize = 48;
			txtRound.FontSize = 48;
			txtMult.FontSize = 48;
			txtHandTotal.FontSize = 48;
			// Adjust some margins
			int top = 3;
			txtScore.Margin = new Thickness(0, top, 0, 0);
			txtTurns.Margin = new Thickness(0, top, 0, 0);
			txtRound.Margin = new Thickness(0, top, 0, 0);
			txtMult.Margin = new Thickness(0, top, 0, 0);
			txtHandTotal.Margin = new Thickness(0, top, 0, 0);

			SetCustomFont(GlobalTextFontName, btnShowHandHistory);

			// Card Counter Board fonts
			int sizeCounter = 36;
			int sizeLabel = 26;

			SetCustomFont(GlobalCardFontName, lblA);
			SetCustomFont(GlobalNumbersFontName, txtA);
			lblA.FontSize = sizeLabel;
			txtA.FontSize = sizeCounter;

			SetCustomFont(GlobalCardFontName, lblK);
			SetCustomFont(GlobalNumbersFontName, txtK);
			lblK.FontSize = sizeLabel;
			txtK.FontSize = sizeCounter;

			SetCustomFont(GlobalCardFontName, lblQ);
			SetCustomFont(GlobalNumbersFontName, txtQ);
			lblQ.FontSize = sizeLabel;
			txtQ.FontSize = sizeCounter;

			SetCustomFont(GlobalCardFontName, lblJ);
			SetCustomFont(GlobalNumbersFontName, txtJ);
			lblJ.FontSize = sizeLabel;
			txtJ.FontSize = sizeCounter;

			SetCustomFont(GlobalCardFontName, lblT);
			SetCustomFont(GlobalNumbersFontName, txtT);
			lblT.FontSize = sizeLabel;
			txtT.FontSize = sizeCounter;

			SetCustomFont(GlobalCardFontName, lbl9);
			SetCustomFont(GlobalNumbersFontName, txt9);
			lbl9.FontSize = sizeLabel;
			txt9.FontSize = sizeCounter;

			SetCustomFont(GlobalCardFontName, lbl8);
			SetCustomFont(GlobalNumbersFontName, txt8);
			lbl8.FontSize = sizeLabel;
			txt8.FontSize = sizeCounter;

			SetCustomFont(GlobalCardFontName, lbl7);
			SetCustomFont(GlobalNumbersFontName, txt7);
			lbl7.FontSize = sizeLabel;
			txt7.FontSize = sizeCounter;

			SetCustomFont(GlobalCardFontName, lbl6);
			SetCustomFont(GlobalNumbersFontName, txt6);
			lbl6.FontSize = sizeLabel;
			txt6.FontSize = sizeCounter;

			SetCustomFont(GlobalCardFontName, lbl5);
			SetCustomFont(GlobalNumbersFontName, txt5);
			lbl5.FontSize = sizeLabel;
			txt5.FontSize = sizeCounter;

			SetCustomFont(GlobalCardFontName, lbl4);
			SetCustomFont(GlobalNumbersFontName, txt4);
			lbl4.FontSize = sizeLabel;
			txt4.FontSize = sizeCounter;

			SetCustomFont(GlobalCardFontName, lbl3);
			SetCustomFont(GlobalNumbersFontName, txt3);
			lbl3.FontSize = sizeLabel;
			txt3.FontSize = sizeCounter;

			SetCustomFont(GlobalCardFontName, lbl2);
			SetCustomFont(GlobalNumbersFontName, txt2);
			lbl2.FontSize = sizeLabel;
			txt2.FontSize = sizeCounter;

			SetCustomFont(GlobalCardFontName, lblJkr);
			SetCustomFont(GlobalNumbersFontName, txtJkr);
			// The joker label uses 60% of the label size, 15.6.
			lblJkr.FontSize = sizeLabel * 0.6;
			txtJkr.FontSize = sizeCounter;

			// Popup Message fonts
			SetCustomFont(GlobalTitleFontName, lblPromptTitle);
			SetCustomFont(GlobalTextFontName, lblPrompt);
			SetCustomFont(GlobalNumbersFontName, txtHandCount);
			txtHandCount.FontSize = 60;
			SetCustomFont(GlobalTextFontName, txtHandValue);

			// Valid Count Popup fonts
			SetCustomFont(GlobalTitleFontName, lblLinesHeader);
			SetCustomFont(GlobalTitleFontName, lblPayHeader);

			SetCustomFont(GlobalTextFontName, lblLine1);
			SetCustomFont(GlobalTextFontName, lblLine2);
			SetCustomFont(GlobalTextFontName, lblLine3);
			SetCustomFont(GlobalTextFontName, lblLine4);
			SetCustomFont(GlobalTextFontName, lblLine5);
			SetCustomFont(GlobalTextFontName, lblLine6);
			SetCustomFont(GlobalTextFontName, lblLine7);
			SetCustomFont(GlobalTextFontName, lblPay1);
			SetCustomFont(GlobalTextFontName, lblPay2);
			SetCustomFont(GlobalTextFontName, lblPay3);
			SetCustomFont(GlobalTextFontName, lblPay4);
			SetCustomFont(GlobalTextFontName, lblPay5);
			SetCustomFont(GlobalTextFontName, lblPay6);
			SetCustomFont(GlobalTextFontName, lblPay7);
			SetCustomFont(GlobalTextFontName, lblGameScoreText);
			SetCustomFont(GlobalNumbersFontName, lblGameScore);
			lblGameScore.FontSize = 48;
			SetCustomFont(GlobalTextFontName, lblValidCountWng);
			SetCustomFont(GlobalTextFontName, lblValidCountPrompt);
			SetCustomFont(GlobalTextFontName, btnYesKeepCards);
			SetCustomFont(GlobalTextFontName, btnNoDontKeepCards);
			SetCustomFont(GlobalTextFontName, btnDismissValidCountDialog);

			// Cheer up to user on the 'warning of turns overage' labels
			SetCustomFont(GlobalTextFontName, lblSpecialWngMsg);
			SetCustomFont(GlobalTextFontName, txtChatter);
			// The Wait Main label
			SetCustomFont(GlobalTextFontName, lblWaitPromptMain);

			// EndOf Round and EndOf Game fonts
			SetCustomFont(GlobalTextFontName, lblScoreHeading);
			SetCustomFont(GlobalTextFontName, lblRound1Score);
			SetCustomFont(GlobalTextFontName, lblRound2Score);
			SetCustomFont(GlobalTextFontName, lblRound3Score);
			SetCustomFont(GlobalTextFontName, txtRound1Score);
			SetCustomFont(GlobalTextFontName, txtRound2Score);
			SetCustomFont(GlobalTextFontName, txtRound3Score);
			SetCustomFont(GlobalNumbersFontName, txtTotalScore);
			SetCustomFont(GlobalTextFontName, lblMsg);
			SetCustomFont(GlobalTextFontName, lblMsg2);
			SetCustomFont(GlobalTextFontName, btnContinue);
			SetCustomFont(GlobalTextFontName, btnBackToMenu);
		}

		/// <summary>
		/// Per-platform layout tweaks. It centers the controls row on Android and scales and
		/// offsets the layout on Windows tablets, desktops and iPads. It also sets header label and
		/// value sizes on Windows and iOS.
		/// </summary>
		private void AdjustForPlatform()
		{
			// Default header settings
			int smallerHeaderFonts = 10;
			int largerHeaderFonts = 15;
			int headerMargin = 5;

			// Apply corrections where those need to be shown different 
			switch (Device.OS)
			{
				// commonly changed if target is Android
				case TargetPlatform.Android:
					double centerLeft = (dblPageWidth - layoutOtherControls.Width) * 0.50 - 15;
					layoutOtherControls.Margin = new Thickness(centerLeft, 0, 0, 0);
					break;
				case TargetPlatform.Windows:

					// Special adjustments for tablets
					if (Device.Idiom == TargetIdiom.Tablet)
					{
						layoutEntirePage.Margin = new Thickness(0, 260, 0, 0);
						layoutEntirePage.Scale = 1.65f;
					}

					// Special adjustments for desktops
					if (Device.Idiom == TargetIdiom.Desktop)
					{
						layoutEntirePage.Margin = new Thickness(0, 50, 0, 0);
						layoutEntirePage.Scale = 1.15f;
					}

					smallerHeaderFonts = 12;
					largerHeaderFonts = 16;
					headerMargin = 5;

					lblScore.Margin = new Thickness(0, headerMargin, 0, 0);
					lblTurns.Margin = new Thickness(0, headerMargin, 0, 0);
					lblRound.Margin = new Thickness(0, headerMargin, 0, 0);
					lblMult.Margin = new Thickness(0, headerMargin, 0, 0);
					lblHandTotal.Margin = new Thickness(0, headerMargin, 0, 0);

					lblScore.FontSize = smallerHeaderFonts;
					lblTurns.FontSize = smallerHeaderFonts;
					lblRound.FontSize = smallerHeaderFonts;
					lblMult.FontSize = smallerHeaderFonts;
					lblHandTotal.FontSize = smallerHeaderFonts;

					txtScore.FontSize = largerHeaderFonts;
					txtTurns.FontSize = largerHeaderFonts;
					txtRound.FontSize = largerHeaderFonts;
					txtMult.FontSize = largerHeaderFonts;
					txtHandTotal.FontSize = largerHeaderFonts;

					btnShowHandHistory.WidthRequest = 115;

					break;
				case TargetPlatform.iOS:
					// Special adjustments for iPad
					if (Device.Idiom == TargetIdiom.Tablet)
					{
						layoutEntirePage.Margin = new Thickness(0, 320, 0, 0);
						layoutEntirePage.Scale = 1.75;
					}
					gridStatus.WidthRequest = 230;

					// made all layers: 10,15,5 for tighter space 
					smallerHeaderFonts = 10;
					largerHeaderFonts = 15;
					headerMargin = 5;

					lblScore.Margin = new Thickness(0, headerMargin, 0, 0);
					lblTurns.Margin = new Thickness(0, headerMargin, 0, 0);
					lblRound.Margin = new Thickness(0, headerMargin, 0, 0);
					lblMult.Margin = new Thickness(0, headerMargin, 0, 0);
					lblHandTotal.Margin = new Thickness(0, headerMargin, 0, 0);

					lblScore.FontSize = smallerHeaderFonts;
					lblTurns.FontSize = smallerHeaderFonts;
					lblRound.FontSize = smallerHeaderFonts;
					lblMult.FontSize = smallerHeaderFonts;
					lblHandTotal.FontSize = smallerHeaderFonts;

					txtScore.FontSize = largerHeaderFonts;
					txtTurns.FontSize = largerHeaderFonts;
					txtRound.FontSize = largerHeaderFonts;
					txtMult.FontSize = largerHeaderFonts;
					txtHandTotal.FontSize = largerHeaderFonts;

					lblPrompt.FontSize = 14;
					lblSpecialWngMsg.FontSize = 14;

					break;
				default:
					// nothing to change
					break;
			}
		}

		/// <summary>
		/// Moves to the next round, or after round 3 starts over at round 1 with score 0. The next
		/// values and a "nextAction" are stored first; PrepareForNextRound then reads them back
		/// into the fields and resets the board. The stored action is the same one
		/// MainPage_Appearing checks.
		/// </summary>
		private async void btnContinue_Clicked(object sender, EventArgs e)
		{
			// Turn off the popup with the button
			layoutEndRound.IsVisible = false;
			layoutEndRoundShade.IsVisible = false;

			// If round over 3, then restart game at round one
			round = round + 1;
			if (round <= 3)
			{
				await SetData("round", round.ToString());
				await SetData("turns", "0");
				await SetData("handMultiplier", "1");
				await SetData("scoreForThisRound", "0");
				await SetData("nextAction", "NextRound");
			}
			else
			{
				await SetData("round", "1");
				await SetData("turns", "0");
				await SetData("handMultiplier", "1");
				await SetData("scoreForThisRound", "0");
				await SetData("score", "0");
				await SetData("nextAction", "NewGame");
			}
			// In case user navigated away on End-of-Game, go back to first round..and provide
			// deferred actions to handle the game reset after the screen is ready to show.
			PrepareForNextRound();
		}

		// ************** 'Wng' features  

        private void CheckForTurnsOverLimit()
        {
			// Shows the red warning from the turn that reaches the limit onward; below the limit
			// the warning is hidden.
			if (turns >= turnsPerRound)
			{
				MakeRedWngMsgVisible();
				return;
			}
			HideRedWngMsg();
		}

		/// <summary>
		/// The main page and the valid-count popup carry the same warning text.
		/// </summary>
		private void MakeRedWngMsgVisible()
		{
			lblSpecialWngMsg.Text = outOfRegTurnsMsg;
			lblSpecialWngMsg.IsVisible = true;

			lblValidCountWng.Text = outOfRegTurnsMsg;
			lblValidCountWng.IsVisible = true;
		}

		private void HideRedWngMsg()
		{
			lblSpecialWngMsg.Text = string.Empty;
			lblSpecialWngMsg.IsVisible = false;

			lblValidCountWng.Text = string.Empty;
			lblValidCountWng.IsVisible = false;
		}

		/// <summary>
		/// Stores BackToMenu before leaving, so a later appearance of this page also leaves, then
		/// restarts the theme.
		/// </summary>
		private async void btnBackToMenu_Clicked(object sender, EventArgs e)
		{
			await SetData("nextAction", "BackToMenu");
			await Navigation.PopModalAsync();
            PlayTheme();   // turns the theme back on...
        }

		/// <summary>
		/// A rank code and how many cards of it remain on in-play spaces.
		/// </summary>
		public class CardCounterInfo
		{
			public string rank;
			public int cardsLeft;
		}

		/// <summary>
		/// One drawn card: its two-character code, rank letter, evaluated value (set by
		/// EvaluateDraw) and board space index.
		/// </summary>
		public class CardValueInfo
		{
			public string card;
			public string rank;
			public int value;
			public int index;
		}

		/// <summary>
		/// A paying total and its dollar amount.
		/// </summary>
		public class PayScheduleInfo
		{
			public int count;
			public int value;
		}

		/// <summary>
		/// A slot's multiplier and the amount recorded for it.
		/// </summary>
		public class HandHistoryInfo
		{
			public int multiplier;
			public int amount;
		}

		/// <summary>
		/// Holds a one-shot timer so it can be disposed after firing; the handle classes below play
		/// the same role for their own timers.
		/// </summary>
		public class DeferredActionHandle
		{
			public System.Threading.Timer tmr;
		}

		public class TimedMsgHandle
		{
			public System.Threading.Timer tmr;
		}

		public class WaitMsgHandle
		{
			public System.Threading.Timer tmr;
		}

		public class ValidCountHandle
		{
			public System.Threading.Timer tmr;
		}

		public class TurnCardsBackOverHandle
		{
			public System.Threading.Timer tmr;
		}

	}
}
