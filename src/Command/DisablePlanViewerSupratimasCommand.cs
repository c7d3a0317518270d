using System;

namespace AltaRix.Supratimas.Vsix.Command
{
    /// <summary>
    /// Command handler
    /// </summary>
    internal sealed class DisablePlanViewerSupratimasCommand : SupratimasCommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DisablePlanViewerSupratimasCommand"/> class.
        /// Adds our command handlers for menu (commands must exist in the command table file)
        /// </summary>
        /// <param name="package">Owner package, not null.</param>
        /// <param name="commandId">Command ID.</param>
        private DisablePlanViewerSupratimasCommand(SupratimasPackage package, int commandId)
            :base(package, commandId)
        {
        }

        /// <summary>
        /// Initializes the singleton instance of the command.
        /// </summary>
        /// <param name="package">Owner package, not null.</param>
        public static DisablePlanViewerSupratimasCommand Initialize(SupratimasPackage package)
        {
            // 4112 must match this command's ID in the command table file. The callback flips
            // DisablePlanViewer and copies the new value to Checked, so the menu tick always shows
            // whether the viewer is currently disabled.
            return new DisablePlanViewerSupratimasCommand(package, 4112);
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
            MenuCommand.Checked = Package.DisablePlanViewer = !Package.DisablePlanViewer;
        }
    }
}
