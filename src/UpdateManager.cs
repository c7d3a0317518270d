using Serilog;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace AltaRix.Supratimas.Vsix
{
	/// <summary>
	/// Holds the result of a version fetch; it changes no menu text itself.
	/// </summary>
	public class UpdateManager
	{
		private Task checkTask;
		private readonly SupratimasPackage supratimasPackage;

		public UpdateManager(SupratimasPackage supratimasPackage)
		{
			this.supratimasPackage = supratimasPackage;
		}

		public static UpdateManager Initialize(SupratimasPackage supratimasPackage)
		{
			var ret = new UpdateManager(supratimasPackage);
			ret.CheckForUpdates();
			return ret;
		}

		public void CheckForUpdates()
		{
			// Only one fetch runs at a time, and a call made while one is pending is ignored.
			if (CheckInProgress)
				return;
			checkTask = Task.Run(async () => { await GetVersion(); });
		}

		public bool CheckInProgress
		{
			get { return checkTask != null && !checkTask.IsCompleted; }
		}

		public bool NewVersionIsAvailable
		{
			// Compared as version numbers: "2.10.0" is newer than "2.2.0". It is false until a fetch
			// succeeds.
			get { return !String.IsNullOrWhiteSpace(AvailableVersion) && Version.TryParse(AvailableVersion, out var available) && new Version(CurrentVersion) < available; }
		}

		public string CurrentVersion
		{
			get { return "2.2.0"; }
		}

		public string AvailableVersion { get; private set; }


		private async Task GetVersion()
		{
			try
			{
				using (var http = new HttpClient())
					// On failure the error is logged and AvailableVersion keeps its previous value; a
					// trailing line break is dropped.
					AvailableVersion = (await http.GetStringAsync("http://www.planviewer.example/version.txt")).Trim();
			}
			catch (Exception ex)
			{
				Log.Logger.Error(ex.ToString());
			}
		}
	}
}
