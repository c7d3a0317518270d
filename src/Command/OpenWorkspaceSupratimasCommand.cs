using System;
using System.ComponentModel.Design;

namespace AltaRix.Supratimas.Vsix.Command
{
    /// <summary>
    /// Command handler
    /// </summary>
    internal sealed class OpenWorkspaceSupratimasCommand : SupratimasCommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OpenWorkspaceSupratimasCommand"/> class.
        /// Adds our command handlers for menu (commands must exist in the command table file)
        /// </summary>
        /// <param name="package">Owner package, not null.</param>
        /// <param name="commandId">Command ID.</param>
        private OpenWorkspaceSupratimasCommand(SupratimasPackage package, int commandId)
            :base(package, commandId)
        {
        }

        /// <summary>
        /// Initializes the singleton instance of the command.
        /// </summary>
        /// <param name="package">Owner package, not null.</param>
        public static OpenWorkspaceSupratimasCommand Initialize(SupratimasPackage package)
        {
            // 4096 must match this command's ID in the command table file. Each command class uses
            // a distinct ID: 4096, 4112, 4128, 4160, 4192 and 4193.
            return new OpenWorkspaceSupratimasCommand(package, 4096);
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
            // Passing null rather than a plan opens an empty workspace, so this command never
            // needs a plan to already exist.
            Package.AppendPlan(null);
        }
    }
}
