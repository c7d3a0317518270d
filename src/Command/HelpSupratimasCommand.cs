using System;
using System.Diagnostics;

namespace AltaRix.Supratimas.Vsix.Command
{
    /// <summary>
    /// Command handler
    /// </summary>
    internal sealed class HelpSupratimasCommand : SupratimasCommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HelpSupratimasCommand"/> class.
        /// Adds our command handlers for menu (commands must exist in the command table file)
        /// </summary>
        /// <param name="package">Owner package, not null.</param>
        /// <param name="commandId">Command ID.</param>
        private HelpSupratimasCommand(SupratimasPackage package, int commandId)
            :base(package, commandId)
        {
        }

        /// <summary>
        /// Initializes the singleton instance of the command.
        /// </summary>
        /// <param name="package">Owner package, not null.</param>
        public static HelpSupratimasCommand Initialize(SupratimasPackage package)
        {
            return new HelpSupratimasCommand(package, 4160);
        }

        /// <summary>
        /// This function is the callback used to execute the command when the menu item is clicked.
        /// See the constructor to see how the menu item is associated with this function using
        /// OleMenuCommandService service and MenuCommand class.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event args.</param>
        protected override void MenuItemCallback(object sender, EventArgs e)
        {
            // UseShellExecute hands the address to the shell, which opens it in the default
            // browser. Without it, Process.Start would try to run the address as an executable
            // file.
            Process.Start(new ProcessStartInfo {
                UseShellExecute = true,
                Verb = "open",
                FileName = "http://product-help.example"
            });
        }
    }
}
