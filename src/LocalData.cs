using SQLite;

namespace CardCounters
{
	/// <summary>
	/// One stored game value, read and written by key (GetData, SetData, RemoveData).
	/// </summary>
	public class LocalData
	{
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }
		public string Key { get; set; }
		public string Value { get; set; }
	}
}
