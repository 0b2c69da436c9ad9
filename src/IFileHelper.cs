namespace CardCounters
{
	/// <summary>
	/// Each platform project supplies one through DependencyService.
	/// </summary>
	public interface IFileHelper
	{
		/// <summary>
		/// The full path of the file in the app's local folder, e.g. for "LocalData.db3".
		/// </summary>
		string GetLocalFilePath(string filename);
	}
}
