using SQLite;

namespace CardCounters
{
	/// <summary>
	/// One finished game (AddScoreToHistory keeps the last 15).
	/// </summary>
	public class ScoreHistory
	{
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }
		public string GameDate { get; set; }
		public int FinalScore { get; set; }
		public int Percent { get; set; }
		public string Remarks1 { get; set; }
		public string Remarks2 { get; set; }
	}
}
