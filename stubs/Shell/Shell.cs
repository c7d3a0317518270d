// Stand-in for the SQL Server Management Studio shell, which cannot run here. It loads the package
// as the shell does after siting it, holds one active document, builds its menu from the package's
// command table, shows its wait dialog on the console and hands the addresses the package opens to
// xdg-open. Its services implement only the members the package calls.
using AltaRix.Supratimas.Vsix;
using EnvDTE;
using HarmonyLib;
using Microsoft.VisualStudio.ComponentModelHost;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.TextManager.Interop;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using Process = System.Diagnostics.Process;
using ProcessStartInfo = System.Diagnostics.ProcessStartInfo;
using Thread = System.Threading.Thread;

namespace Stubs
{
	public class Shell
	{
		public SupratimasPackage Package { get; } = new SupratimasPackage();

		public string DocumentPath { get; }

		public string Text { get; private set; }

		public List<string> WaitDialog { get; } = new List<string>();

		/// <summary>The menu's buttons, as the command table lists them: their text and command.</summary>
		public List<(string Text, CommandID Id)> Menu { get; } = new List<(string, CommandID)>();

		static Shell()
		{
			// Mono cannot shell-execute an address; the patched path runs xdg-open without the shell.
			new Harmony("Stubs.Shell").Patch(AccessTools.Method(typeof(Process), "StartWithShellExecuteEx"),
				new HarmonyMethod(typeof(Shell), nameof(OpenAddress)));
		}

		private static bool OpenAddress(ProcessStartInfo startInfo, ref bool __result)
		{
			Process.Start(new ProcessStartInfo("xdg-open", $"\"{startInfo.FileName}\"") { UseShellExecute = false }).WaitForExit();
			__result = true;
			return false;
		}

		public Shell(string documentPath)
		{
			DocumentPath = documentPath;
			Text = File.ReadAllText(documentPath);
			var table = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SupratimasPackage.vsct"));
			var ns = table.Root.Name.Namespace;
			var guids = table.Descendants(ns + "GuidSymbol").ToDictionary(s => (string)s.Attribute("name"), s => new Guid((string)s.Attribute("value")));
			var ids = table.Descendants(ns + "IDSymbol").ToDictionary(s => (string)s.Attribute("name"), s => Convert.ToInt32((string)s.Attribute("value"), 16));
			foreach (var button in table.Descendants(ns + "Button"))
				Menu.Add((button.Descendants(ns + "ButtonText").Single().Value, new CommandID(guids[(string)button.Attribute("guid")], ids[(string)button.Attribute("id")])));

			var services = (IServiceContainer)Package;
			services.AddService(typeof(SVsThreadedWaitDialogFactory), Stub.Of<IVsThreadedWaitDialogFactory>(("CreateInstance", a => { a[0] = NewWaitDialog(); return 0; })));
			var document = Stub.Of<Document>(("get_FullName", a => DocumentPath));
			services.AddService(typeof(SDTE), Stub.Of<DTE>(("get_ActiveDocument", a => document)));
			var lines = Stub.Of<IVsTextLines>();
			var view = Stub.Of<IVsTextView>(("GetBuffer", a => { a[0] = lines; return 0; }));
			services.AddService(typeof(SVsTextManager), Stub.Of<IVsTextManager>(("GetActiveView", a => { a[2] = view; return 0; })));
			var adapters = Stub.Of<IVsEditorAdaptersFactoryService>(("GetDocumentBuffer", a => a[0] == lines ? NewBuffer() : null));
			services.AddService(typeof(SComponentModel), Stub.Of<IComponentModel>(("GetService", a => adapters)));
			// What the shell does after siting a package: run its Initialize.
			typeof(Package).GetMethod("Initialize", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Package, null);
		}

		private IVsThreadedWaitDialog2 NewWaitDialog()
		{
			return Stub.Of<IVsThreadedWaitDialog2>(
				("StartWaitDialog", a => Show($"{a[0]}: {a[1]}")),
				("UpdateProgress", a => { a[6] = false; return Show($"{a[1]}: {a[0]}"); }),
				("EndWaitDialog", a => { a[0] = 0; return 0; }));
		}

		private int Show(string line)
		{
			WaitDialog.Add(line);
			Console.WriteLine($"[wait dialog] {line}");
			return 0;
		}

		private ITextBuffer NewBuffer()
		{
			ITextSnapshot Snapshot() => Stub.Of<ITextSnapshot>(("GetText", a => Text), ("get_Length", a => Text.Length));
			return Stub.Of<ITextBuffer>(("get_CurrentSnapshot", a => Snapshot()), ("CreateEdit", a =>
			{
				var changes = new List<Action<StringBuilder>>();
				return Stub.Of<ITextEdit>(
					("Delete", a => { changes.Add(t => t.Remove((int)a[0], (int)a[1])); return true; }),
					("Insert", a => { changes.Add(t => t.Insert((int)a[0], (string)a[1])); return true; }),
					("Apply", a =>
					{
						var text = new StringBuilder(Text);
						changes.ForEach(change => change(text));
						Text = text.ToString();
						return Snapshot();
					}));
			}));
		}

		public OleMenuCommand Command(string text)
		{
			var id = Menu.FirstOrDefault(b => b.Text.Replace("&", "") == text.Replace("&", "")).Id;
			return id == null ? null : (OleMenuCommand)((IMenuCommandService)((IServiceProvider)Package).GetService(typeof(IMenuCommandService))).FindCommand(id);
		}

		/// <summary>Runs the item's status query and invokes it unless it is disabled.</summary>
		public bool Click(string text)
		{
			var command = Command(text);
			if (command == null)
				return false;
			_ = command.OleStatus;
			if (!command.Enabled)
				return false;
			command.Invoke();
			return true;
		}

		public void Print()
		{
			foreach (var button in Menu)
			{
				var command = Command(button.Text);
				// Reading OleStatus runs the item's status query.
				_ = command.OleStatus;
				Console.WriteLine($"  {(String.IsNullOrEmpty(command.Text) ? button.Text : command.Text)}  enabled={command.Enabled} checked={command.Checked}");
			}
			Console.WriteLine($"--- {DocumentPath}\n{Text}\n---");
		}

		[STAThread]
		public static void Main(string[] args)
		{
			var shell = new Shell(args[0]);
			var ui = new Control();
			_ = ui.Handle;
			new Thread(() =>
			{
				ui.Invoke((Action)shell.Print);
				for (string line; (line = Console.ReadLine()) != null;)
					ui.Invoke((Action)(() =>
					{
						if (line.Length > 0 && !shell.Click(line))
							Console.WriteLine($"refused: {line}");
						shell.Print();
					}));
				ui.Invoke((Action)Application.ExitThread);
			}) { IsBackground = true }.Start();
			Application.Run();
		}
	}

	/// <summary>Implements an interface of the shell with the members it is given; any other throws.</summary>
	public class Stub : DispatchProxy
	{
		private Dictionary<string, Func<object[], object>> members;

		public static T Of<T>(params (string Name, Func<object[], object> Answer)[] members)
		{
			var stub = Create<T, Stub>();
			((Stub)(object)stub).members = members.ToDictionary(m => m.Name, m => m.Answer);
			return stub;
		}

		protected override object Invoke(MethodInfo method, object[] args)
		{
			return members.TryGetValue(method.Name, out var answer) ? answer(args) : throw new NotImplementedException(method.Name);
		}
	}
}
