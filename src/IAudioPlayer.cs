namespace CardCounters
{
	/// <summary>
	/// Plays the game's sounds. Each platform project supplies one through DependencyService.
	/// </summary>
	public interface IAudioPlayer
	{
		void SetAudioFilePath(string filename);

		/// <summary>
		/// Returns true when the new sound overlaps one still playing; the page then asks
		/// DependencyService for a new player.
		/// </summary>
		bool PlaySound(string filename);
	}
}
