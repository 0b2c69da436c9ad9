// Stands in for the phone platform: the device classes that a platform project supplies to
// the game through DependencyService.
using System;
using System.IO;
using Xamarin.Forms;

[assembly: Dependency(typeof(CardCounters.Host.FileHelper))]
[assembly: Dependency(typeof(CardCounters.Host.AudioPlayer))]

namespace CardCounters.Host
{
	/// <summary>
	/// A phone gives the app its own folder; here that is the user's local application data
	/// folder.
	/// </summary>
	public class FileHelper : IFileHelper
	{
		public string GetLocalFilePath(string filename)
		{
			string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
			return Path.Combine(folder, filename);
		}
	}

	/// <summary>
	/// There is no speaker: each sound is printed as a line, and none overlaps another.
	/// </summary>
	public class AudioPlayer : IAudioPlayer
	{
		public void SetAudioFilePath(string filename)
		{
		}

		public bool PlaySound(string filename)
		{
			Console.WriteLine("sound: " + filename);
			return false;
		}
	}
}
