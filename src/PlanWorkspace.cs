using System.Windows.Forms;

namespace AltaRix.Supratimas.Vsix
{
	/// <summary>
	/// The plan workspace: one tab a plan, showing the plan's XML text.
	/// </summary>
	class PlanWorkspace : Form
	{
		private readonly TabControl plans = new TabControl { Dock = DockStyle.Fill };

		public PlanWorkspace()
		{
			Text = "Plan Workspace";
			Controls.Add(plans);
		}

		public void AppendPlan(string plan)
		{
			var page = new TabPage($"Plan {plans.TabPages.Count + 1}");
			page.Controls.Add(new TextBox { Text = plan, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill });
			plans.TabPages.Add(page);
			plans.SelectedTab = page;
		}
	}
}
