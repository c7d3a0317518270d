/*
 * Base for menu commands that replace the whole text of the active SQL document with a formatted
 * version. A click reads the buffer, calls the subclass's Format, and writes the result back only
 * if it differs. FormatRemotely is for use from Format. It posts the text as one form field to a
 * web service while a wait dialog is shown, and hands the reply to the subclass's ParseOutput. On
 * any failure it returns the input unchanged, so the document stays as it was.
 */
using Microsoft.VisualStudio.Text;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Threading;
using Microsoft.VisualStudio.Shell.Interop;

namespace AltaRix.Supratimas.Vsix.Command
{
    abstract class FormatSqlSupratimasCommand : SupratimasCommand
    {

        /// <summary>
        /// Set before the timer is created, so the promo page is scheduled at most once per
        /// instance.
        /// </summary>
        private bool didPromo;

        /// <summary>
        /// Holds the promo timer, so it is not collected before it fires.
        /// </summary>
        private Timer promoTimer;

        public abstract string Format(string text);

        protected abstract string ParseOutput(string output);

        /// <summary>
        /// One client per command instance, created on first use; it asks only for the gzip and
        /// deflate replies that the handler decompresses.
        /// </summary>
        protected Lazy<HttpClient> HttpClient = new Lazy<HttpClient>(() =>
        {
            // ExecutionAndPublication lets only one thread run this factory, so concurrent first
            // uses share one client.
            var  client =new HttpClient(new HttpClientHandler
            {
                AutomaticDecompression = DecompressionMethods.Deflate | DecompressionMethods.GZip
            });
            client.DefaultRequestHeaders.Accept.ParseAdd("*/*");
            client.DefaultRequestHeaders.AcceptEncoding.ParseAdd("gzip, deflate");
            client.DefaultRequestHeaders.UserAgent.ParseAdd("Mozilla/5.0 (Macintosh; Intel Mac OS X 10_12_5) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/59.0.3071.115 Safari/537.36");
            return client;

        }, LazyThreadSafetyMode.ExecutionAndPublication);

        protected FormatSqlSupratimasCommand(SupratimasPackage package, int commandId) : base(package, commandId)
        {

        }

        protected override void MenuItemCallback(object sender, EventArgs e)
        {
            if (Package.IsSqlDocumentActive())
            {
                var buffer = Package.GetActiveDocumentBuffer();
                var text = buffer.CurrentSnapshot.GetText();
                var newText = Format(text);
                // Identical text comes back on every failure path of FormatRemotely, so no edit is
                // made then.
                if (!String.Equals(text, newText))
                {
                    var edit = buffer.CreateEdit();
                    // Both offsets refer to the snapshot the edit was created on, so the whole old
                    // text is replaced by the new in one change.
                    edit.Delete(0, buffer.CurrentSnapshot.Length);
                    edit.Insert(0, newText);
                    edit.Apply();
                }
            }
        }

        protected override void OnBeforeQueryStatus(object sender, EventArgs ea)
        {
            // Disabled unless a SQL document is active, matching the check in MenuItemCallback.
            MenuCommand.Enabled = Package.IsSqlDocumentActive();
            base.OnBeforeQueryStatus(sender, ea);
        }

        protected string FormatRemotely(string name, Uri uri, string parameterName, string text, string promo)
        {
            // The promo page opens once per command instance, five seconds after the first format;
            // an infinite period means the timer fires only once.
            if (!didPromo)
            {
                didPromo = true;
                promoTimer = new Timer(o =>
                {

                    Process.Start(new ProcessStartInfo(promo)
                    {
                        UseShellExecute = true
                    });

                }, null, TimeSpan.FromSeconds(5), Timeout.InfiniteTimeSpan);
            }

            Package.DialogFactory.CreateInstance(out IVsThreadedWaitDialog2 dialog);
            // The dialog appears only if the work takes more than one second, cannot be cancelled
            // and shows a marquee bar.
            dialog.StartWaitDialog(
                "Formatting SQL",
                "Attempting to format SQL text using " + name,
                String.Empty,
                null,
                "formatting SQL",
                1,
                false,
                true);
            try
            {
                var request = new FormUrlEncodedContent(new[] {new KeyValuePair<string, string>(parameterName, text)});
                // Blocks the calling thread until the service answers; the wait dialog covers that
                // time.
                var response = HttpClient.Value.PostAsync(uri, request).Result;
                if (response.IsSuccessStatusCode)
                {
                    var result = response.Content.ReadAsStringAsync().Result;
                    Log.Debug($"Response :\r\n{result}");
                    return ParseOutput(result);
                }
                // A non-success status leaves an error in the dialog and falls through to return
                // the input.
                dialog.UpdateProgress("Service is not available", "Error",
                                      "Service is not available", 1, 1, true, out bool _);
            }

            catch (Exception ex)
            {
                dialog.UpdateProgress("Can't process SQL text", "Error",
                                      "Can't process SQL text", 1, 1, true, out bool _);
                Log.Error(ex, $"Can't format SQL using {name}");
            }
            finally
            {
                dialog.EndWaitDialog(out int _);
            }
            // Reached only on failure.
            return text;
        }
    }
}
