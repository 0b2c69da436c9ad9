using System;
using System.Collections.Generic;

namespace CardCounters
{
	/// <summary>
	/// A deck of card codes, each a rank of "AKQJT98765432" then a suit of "cdhs" ("Ac", "Td",
	/// "2s"). A deck of 52 holds every code once.
	/// </summary>
	public class PlayingCards
	{
		public List<string> _playingCards;

		public PlayingCards(int numCards)
		{
			string rankCodes = "AKQJT98765432";
			string suitCodes = "cdhs";
			_playingCards = new List<string>(numCards);
			for (int cardInx = 0; cardInx < numCards; cardInx++)
			{
				_playingCards.Add(rankCodes.Substring(cardInx % 13, 1) + suitCodes.Substring((cardInx / 13) % 4, 1));
			}
		}

		/// <summary>
		/// Puts the cards in random order: each place from the last down swaps with a random place
		/// at or before it.
		/// </summary>
		public void ShuffleDeck()
		{
			Random rnd = new Random();
			for (int cardInx = _playingCards.Count - 1; cardInx > 0; cardInx--)
			{
				int swapInx = rnd.Next(0, cardInx + 1);
				string tempCard = _playingCards[cardInx];
				_playingCards[cardInx] = _playingCards[swapInx];
				_playingCards[swapInx] = tempCard;
			}
		}
	}
}
