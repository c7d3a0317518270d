using Microsoft.VisualStudio.Shell;
using System;
using System.ComponentModel.Design;

namespace AltaRix.Supratimas.Vsix.Command
{
	/// <summary>
	/// Base for package menu commands: registers the command under CommandSet and routes clicks and
	/// status queries to overrides.
	/// </summary>
	abstract class SupratimasCommand
	{
		/// <summary>
		/// VS Package that provides this command, not null.
		/// </summary>
		protected SupratimasPackage Package { get; }

	    /// <summary>
		/// Gets the service provider from the owner package.
		/// </summary>
		private IServiceProvider ServiceProvider
		{
			// The owning package itself serves as the service provider.
			get { return Package; }
		}

		/// <summary>
		/// Menu command.
		/// </summary>
		public OleMenuCommand MenuCommand { get; }

		/// <summary>
		/// Command menu group (command set GUID).
		/// </summary>
		public static readonly Guid CommandSet = new Guid("0c75908a-bb7e-4952-9b6b-1a217d88cf1f");



		/// <summary>
		/// Initializes a new instance of the <see cref="SupratimasCommand"/> class.
		/// Adds our command handlers for menu (commands must exist in the command table file)
		/// </summary>
		/// <param name="package">Owner package, not null.</param>
		/// <param name="commandId">Command ID. </param>
		protected SupratimasCommand(SupratimasPackage package, int commandId)
		{
			if (package == null)
				throw new ArgumentNullException(nameof(package));
			Package = package;

			var commandService = ServiceProvider.GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
			// Without the menu command service, MenuCommand stays null and nothing is registered.
			if (commandService != null)
			{
				var menuCommandID = new CommandID(CommandSet, commandId);
				MenuCommand = new OleMenuCommand(MenuItemCallback, menuCommandID);
			    // Hooked before AddCommand, so the first status query already reaches
			    // OnBeforeQueryStatus.
			    MenuCommand.BeforeQueryStatus += OnBeforeQueryStatus;
                commandService.AddCommand(MenuCommand);
			}
		}

        /// <summary>
        /// Empty by default; overrides set the enabled state before each menu display.
        /// </summary>
        protected virtual void OnBeforeQueryStatus(object sender, EventArgs ea)
        {
            
        }

		protected abstract void MenuItemCallback(object sender, EventArgs e);
	}
}
