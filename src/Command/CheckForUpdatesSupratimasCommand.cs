/*
 * Provides a menu command that asks a web endpoint for the latest release and, if it is newer,
 * becomes a link to the download page. Initialize registers the command and starts a background
 * check. A click runs another check, or opens the page when in download mode. The background check
 * and the status handler share the downloadMode flag, the menu text and lastChecked; the status
 * handler leaves download mode a day after the last check.
 */
using Serilog;
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Threading.Tasks;

namespace AltaRix.Supratimas.Vsix.Command
{
    sealed class CheckForUpdatesSupratimasCommand : SupratimasCommand
    {
        private readonly SupratimasPackage package;
        private Task checkTask;
        /// <summary>
        /// Set only when a check finds a newer version; while set, clicking opens the download page
        /// instead of checking.
        /// </summary>
        private bool downloadMode;

        private const string CheckText = "&Check for Updates";
        private const string CheckingText = "&Checking for updates ...";
        private const string DownloadText = "&Download the new version: ";

        private DateTime lastChecked = DateTime.Now;

        private CheckForUpdatesSupratimasCommand(SupratimasPackage package, int commandId) : base(package, commandId)
        {
            this.package = package;
            MenuCommand.BeforeQueryStatus += MenuCommand_BeforeQueryStatus;
        }

        public static CheckForUpdatesSupratimasCommand Initialize(SupratimasPackage package)
        {
            var instance = new CheckForUpdatesSupratimasCommand(package, 4128);
            instance.CheckForUpdates();
            return instance;
        }

        private void MenuCommand_BeforeQueryStatus(object sender, EventArgs e)
        {
            // Example: a check at 09:00 one day keeps download mode until the first status query
            // after 09:00 the next day.
            if (downloadMode && lastChecked.AddDays(1) < DateTime.Now)
            {
                downloadMode = false;
                MenuCommand.Text = CheckText;
            }
        }

        protected override void MenuItemCallback(object sender, EventArgs e)
        {
            if (downloadMode)
            {
                Process.Start(new ProcessStartInfo
                {
                    UseShellExecute = true,
                    Verb = "open",
                    FileName = "http://planviewer.example/Home/Downloads#SSMS2016"
                });
                return;
            }
            CheckForUpdates();
        }

        public void CheckForUpdates()
        {
            // A check that is still running is left alone, so repeated clicks start no second
            // request.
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
            // False when nothing was fetched or the text is not a version; otherwise compared as
            // version numbers, so "2.2.1" is newer than "2.2.0".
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
                MenuCommand.Text = CheckingText;
                MenuCommand.Enabled = false;
                using (var http = new HttpClient())
                    AvailableVersion = (await http.GetStringAsync("http://planviewer.example/api/Downloads/ssms2016/current/version")).Trim();
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex.ToString());
            }
            finally
            {
                // Runs even after a failed fetch, which keeps any earlier AvailableVersion.
                if (NewVersionIsAvailable)
                {
                    downloadMode = true;
                    MenuCommand.Text = $"{DownloadText}{AvailableVersion}";
                }
                else
                    MenuCommand.Text = CheckText;
                MenuCommand.Enabled = true;
                lastChecked = DateTime.Now;
            }
        }
    }
}
