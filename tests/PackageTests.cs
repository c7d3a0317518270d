using Stubs;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The update tests point the process's proxy at services of their own.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>The package as the stand-in shell loads it, behind the stand-in web services.</summary>
	public class PackageTests : IDisposable
	{
		private const string Sql = "select a,b from t where x=1";
		private readonly string proxy = Environment.GetEnvironmentVariable("http_proxy");
		private readonly string record = Environment.GetEnvironmentVariable("BROWSER_RECORD");

		public PackageTests()
		{
			// Each test gets a new instance, so this clears the record and Opened then sees only
			// this test's addresses.
			File.Delete(record);
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("http_proxy", proxy);
		}

		/// <summary>
		/// The name's extension matters: a notes.txt document leaves the format items disabled.
		/// </summary>
		private static Shell Load(string name = "query.sql", string text = Sql)
		{
			var path = Path.Combine(Path.GetTempPath(), name);
			File.WriteAllText(path, text);
			return new Shell(path);
		}

		private string[] Opened() => File.Exists(record) ? File.ReadAllLines(record) : new string[0];

		/// <summary>
		/// The update check runs in the background, so its results are polled for up to 20 seconds.
		/// </summary>
		private static void WaitFor(Func<bool> condition) => Assert.True(SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(20)));

		/// <summary>
		/// A null certificate serves here because both version feeds are plain http addresses,
		/// answered without CONNECT.
		/// </summary>
		private static void Serve(string version)
		{
			// Each HttpClient the package makes reads the proxy from the environment.
			Environment.SetEnvironmentVariable("http_proxy", $"http://127.0.0.1:{new WebServices(version, null).Start(0)}");
		}

		[Fact]
		public void LoadingRegistersTheSixCommandsOfTheCommandTable()
		{
			var shell = Load();
			Assert.Equal(6, shell.Menu.Count);
			Assert.All(shell.Menu, button => Assert.NotNull(shell.Command(button.Text)));
		}

		[Fact]
		public void DisablePlanViewerFlipsTheSettingAndTheTick()
		{
			var shell = Load();
			var item = shell.Command("Disable Plan Viewer");
			Assert.True(shell.Click("Disable Plan Viewer"));
			Assert.True(shell.Package.DisablePlanViewer && item.Checked);
			Assert.True(shell.Click("Disable Plan Viewer"));
			Assert.False(shell.Package.DisablePlanViewer || item.Checked);
		}

		[Fact]
		public void HelpOpensTheHelpAddress()
		{
			Assert.True(Load().Click("Help"));
			Assert.Contains("http://product-help.example", Opened());
		}

		[Theory]
		[InlineData("2.3.0")]
		[InlineData("2.10.0")]
		public void NewerVersionTurnsTheUpdateItemIntoTheDownloadLink(string version)
		{
			Serve(version);
			var shell = Load();
			// 2.10.0 sorts below 2.2.0 as text but above it as a version, so this case shows the
			// comparison is by version.
			WaitFor(() => shell.Command("Check for Updates").Text == $"&Download the new version: {version}");
			WaitFor(() => !shell.Package.UpdateManager.CheckInProgress);
			Assert.True(shell.Package.UpdateManager.NewVersionIsAvailable);
			Assert.True(shell.Click("Check for Updates"));
			Assert.Contains("http://planviewer.example/Home/Downloads#SSMS2016", Opened());
		}

		[Theory]
		[InlineData("2.2.0")]
		[InlineData("2.2.0\n")]
		public void CurrentVersionKeepsTheCheckAndInvokingItChecksAgain(string version)
		{
			Serve(version);
			var shell = Load();
			var item = shell.Command("Check for Updates");
			WaitFor(() => item.Text == "&Check for Updates" && item.Enabled);
			WaitFor(() => !shell.Package.UpdateManager.CheckInProgress);
			Assert.False(shell.Package.UpdateManager.NewVersionIsAvailable);
			// A newer version is served before the click, so the rerun check finds it, and 504
			// shows this click checks again instead of opening the download page.
			Serve("2.3.0");
			Assert.True(shell.Click("Check for Updates"));
			WaitFor(() => item.Text == "&Download the new version: 2.3.0");
			Assert.DoesNotContain("http://planviewer.example/Home/Downloads#SSMS2016", Opened());
		}

		[Theory]
		[InlineData("Format SQL (Red Gate)")]
		[InlineData("Format SQL (Devart)")]
		public void FormatReplacesTheSqlDocumentWithFormattedSql(string item)
		{
			var shell = Load();
			Assert.True(shell.Click(item));
			// Line endings are normalised and the trailing newline trimmed before comparing with
			// the generator's layout.
			Assert.Equal("SELECT a,\n       b\nFROM   t\nWHERE  x = 1;", shell.Text.Replace("\r\n", "\n").Trim());
		}

		[Theory]
		[InlineData("Format SQL (Red Gate)", "Error: Can't process SQL text")]
		[InlineData("Format SQL (Devart)", "Error: Service is not available")]
		public void RejectedSqlStaysAsItWasAndTheWaitDialogShowsTheError(string item, string error)
		{
			// This text fails to parse: the Red Gate reply then carries errors and the Devart
			// service answers 400, and each shows its own message.
			var shell = Load(text: "selec a frm t");
			Assert.True(shell.Click(item));
			Assert.Equal("selec a frm t", shell.Text);
			Assert.Contains(error, shell.WaitDialog);
		}

		[Fact]
		public void FormatItemsAreDisabledForANonSqlDocument()
		{
			var shell = Load("notes.txt");
			Assert.False(shell.Click("Format SQL (Red Gate)"));
			Assert.False(shell.Click("Format SQL (Devart)"));
			Assert.Equal(Sql, shell.Text);
		}

		[Fact]
		public void OpenWorkspaceOpensOneWorkspaceThatPlansAreAddedTo()
		{
			var shell = Load();
			Assert.True(shell.Click("Open Workspace"));
			var workspace = Application.OpenForms.Cast<Form>().Single(form => form.Text == "Plan Workspace");
			var plans = (TabControl)workspace.Controls[0];
			Assert.True(workspace.Visible);
			Assert.Empty(plans.TabPages);
			shell.Package.AppendPlan("<ShowPlanXML />");
			// AppendPlan must add to the open workspace, not open a second one.
			Assert.Same(workspace, Application.OpenForms.Cast<Form>().Single(form => form.Text == "Plan Workspace"));
			Assert.Equal("<ShowPlanXML />", plans.TabPages.Cast<TabPage>().Single().Controls[0].Text);
			// Closing it keeps later lookups by title down to a single form.
			workspace.Close();
		}
	}
}
