/*
 * Serves as the package the shell loads when it starts. Initialize hands the package to each
 * command class's Initialize and then starts the update manager. The commands can then call back
 * into shared helpers: one tells whether the active document is a .sql file, one fetches that
 * document's editor text buffer, and one feeds plans into a single plan workspace window.
 */
using AltaRix.Supratimas.Vsix.Command;
using EnvDTE;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.ComponentModelHost;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.TextManager.Interop;
using System;
using System.Runtime.InteropServices;

namespace AltaRix.Supratimas.Vsix
{
	/// <summary>
	/// The package the shell loads when it starts: registers the menu commands declared in
	/// SupratimasPackage.vsct and starts the update check.
	/// </summary>
	[PackageRegistration(UseManagedResourcesOnly = true)]
	[Guid(PackageGuidString)]
	[ProvideMenuResource("Menus.ctmenu", 1)]
	[ProvideAutoLoad(VSConstants.UICONTEXT.NoSolution_string)]
	public sealed class SupratimasPackage : Package
	{
		/// <summary>
		/// The Guid attribute takes this constant, so the registered package id and the constant
		/// cannot drift apart.
		/// </summary>
		public const string PackageGuidString = "967f4fd1-446b-4505-a9fa-8f7ddf5371c4";

		/// <summary>
		/// Created on first use by AppendPlan and replaced once the user has closed it.
		/// </summary>
		private PlanWorkspace workspace;

		public bool DisablePlanViewer { get; set; }

		public UpdateManager UpdateManager { get; private set; }

		public IVsThreadedWaitDialogFactory DialogFactory
		{
			get { return (IVsThreadedWaitDialogFactory)GetService(typeof(SVsThreadedWaitDialogFactory)); }
		}

		protected override void Initialize()
		{
			// Base initialization runs before the commands are set up, so the package's services
			// exist when they register.
			base.Initialize();
			OpenWorkspaceSupratimasCommand.Initialize(this);
			DisablePlanViewerSupratimasCommand.Initialize(this);
			CheckForUpdatesSupratimasCommand.Initialize(this);
			HelpSupratimasCommand.Initialize(this);
			FormatSqlSupratimasRedGateCommand.Initialize(this);
			FormatSqlSupratimasDevartCommand.Initialize(this);
			UpdateManager = UpdateManager.Initialize(this);
		}

		public bool IsSqlDocumentActive()
		{
			var document = ((DTE)GetService(typeof(SDTE))).ActiveDocument;
			// ActiveDocument is null when nothing is open, and the extension check ignores case,
			// so "Query.SQL" counts.
			return document != null && document.FullName.EndsWith(".sql", StringComparison.OrdinalIgnoreCase);
		}

		public ITextBuffer GetActiveDocumentBuffer()
		{
			((IVsTextManager)GetService(typeof(SVsTextManager))).GetActiveView(1, null, out IVsTextView view);
			// The text manager only yields an adapter view; its lines are turned into an editor
			// ITextBuffer through the adapters factory.
			view.GetBuffer(out IVsTextLines lines);
			var componentModel = (IComponentModel)GetService(typeof(SComponentModel));
			return componentModel.GetService<IVsEditorAdaptersFactoryService>().GetDocumentBuffer(lines);
		}

		/// <summary>
		/// Opens the workspace, created once, and brings it forward; a plan (its XML text) is added
		/// to it first, null only opens it.
		/// </summary>
		public void AppendPlan(string plan)
		{
			// A form shown with Show is disposed when closed, so a closed workspace must be
			// rebuilt rather than reshown.
			if (workspace == null || workspace.IsDisposed)
				workspace = new PlanWorkspace();
			if (plan != null)
				workspace.AppendPlan(plan);
			workspace.Show();
			workspace.BringToFront();
		}
	}
}
