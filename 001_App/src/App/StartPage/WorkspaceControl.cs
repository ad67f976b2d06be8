/*
 * A start-page panel with a short list of quick actions and a combo box choosing what the shell
 * does at startup. Picking an action invokes a shell command looked up by the action's name, while
 * the combo box reads and writes the Shell/StartupAction option. Fill has to be called before the
 * combo box is kept in sync. It loads the saved choice, subscribes to option changes and sets
 * filled, which gates every write back to the options. The panel, its label and its list items all
 * paint through Frame, so Frame has to be set before the control paints.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using Devart.Common;
using Devart.DbForge;
using Devart.DbForge.StartPage;
using Devart.Shell;
using Devart.Shell.Common;
using Devart.Shell.Common.Utils;

namespace App.StartPage
{
	sealed class WorkspaceControl: Control, IRecentFilesView
	{
		private const int WM_PAINT = 0x000F;
		/// <summary>
		/// Erase-background messages are swallowed because WndProc paints the whole client area
		/// itself.
		/// </summary>
		private const int WM_ERASEBKGND = 0x0014;

		private BackgroundFrame frame;

		/// <summary>
		/// Pairs a startup action with its display text; ToString supplies the text the combo box
		/// shows.
		/// </summary>
		class StartupActionItem
		{
			public StartupActionItem(StartupAction action, string text)
			{
				this.action = action;
				this.text = text;
			}

			private StartupAction action;

			public StartupAction GetStartupAction()
			{
				return this.action;
			}

			private string text;

			public override string ToString()
			{
				return this.text;
			}
		}

		ActionListBox lbActions;
		CustomLabel lbStart;
		ComboBox cbStart;

		public WorkspaceControl()
		{
			this.InitializeComponent();
			this.LocalizeComponent();
			
			this.lbActions.Items.Add(new ListAction(StudioSR.WorkspaceControl_NewConnection, "connection", 1009));
			this.lbActions.Items.Add(new ListAction(StudioSR.WorkspaceControl_NewSqlDocument, "sqldocument", 1000));

			this.cbStart.Items.Add(new StartupActionItem(StartupAction.ShowStartPage, StudioSR.StartPageShowStartPage));
			// The load-last-project choice exists only when the projects module is registered, so
			// item positions vary and items are matched by action, not index.
			if (Devart.Shell.ServiceManager.Modules.IsModuleRegistered(CommonModules.ProjectsGuid))
				this.cbStart.Items.Add(new StartupActionItem(StartupAction.LoadLastProject, StudioSR.StartPageLoadLastProject));
			this.cbStart.Items.Add(new StartupActionItem(StartupAction.CreateSql, StudioSR.StartPageCreateSql));
			this.cbStart.Items.Add(new StartupActionItem(StartupAction.ShowEmpty, StudioSR.StartPageShowEmpty));
			// This fires SelectedIndexChanged, but filled is still false, so nothing is written to
			// the options.
			this.cbStart.SelectedIndex = 0;

			if (WinUtils.SystemHasLargeFonts)
			{
				WinUtils.FixFPU();
				this.lbStart.Font = new Font("Arial", 11.5f, FontStyle.Regular, GraphicsUnit.Pixel);
				this.lbStart.Location = new Point(0, 78);
				this.cbStart.Location = new Point(0, 95);
			}
			// The list is sized to its items plus 10 pixels of padding.
			this.lbActions.Height = (this.lbActions.ItemHeight * this.lbActions.Items.Count) + 10;
			// Everything below the list moves up by the space four items would take but these do
			// not. With ItemHeight 20 and two items, Height is 50 and offset is 80 - 50 + 10 = 40,
			// so the label, the combo box and the control each move up or shrink by 40.
			int offset = this.lbActions.ItemHeight * 4 - this.lbActions.Height + 10;
			this.lbStart.Top -= offset;
			this.cbStart.Top -= offset;
			this.Height -= offset;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Undoes the subscription made in Fill so the options service stops calling this
				// control.
				ServiceManager.Options.OptionsChanged -= new EventHandler<OptionsChangedEventArgs>(this.OnOptionsChanged);
			}
			base.Dispose(disposing);
		}

		public event EventHandler ContentResized;

		/// <summary>
		/// Reports the current size, which the constructor has already shrunk to fit the actions.
		/// </summary>
		public Size MinimalSize
		{
			get
			{
				return this.Size;
			}
		}

		public BackgroundFrame Frame
		{
			get
			{
				return this.frame;
			}
			set
			{
				this.frame = value;
			}
		}

		bool filled;
		/// <summary>
		/// Setup runs once; later calls do nothing.
		/// </summary>
		public void Fill()
		{
			if (!this.filled)
			{
				this.LoadStartupAction();
				ServiceManager.Options.OptionsChanged += new EventHandler<OptionsChangedEventArgs>(this.OnOptionsChanged);
				this.filled = true;
			}
		}
		private void LoadStartupAction()
		{
			StartupAction startupAction = (StartupAction)ServiceManager.Options.GetValue("Shell", "StartupAction");
			int index = 0;
			// Linear search by action value. If the saved action is LoadLastProject and the
			// projects module is absent, nothing matches and the selection is cleared to -1.
			while (index < this.cbStart.Items.Count && ((StartupActionItem)this.cbStart.Items[index]).GetStartupAction() != startupAction)
				index++;
			if (index < this.cbStart.Items.Count)
				this.cbStart.SelectedIndex = index;
			else
				this.cbStart.SelectedIndex = -1;
		}
		protected override void WndProc(ref Message m)
		{
			if (m.Msg == WM_PAINT)
			{
				Rectangle rect = Rectangle.Empty;
				// A zero result means nothing needs repainting, so the message falls through to
				// base.WndProc.
				if (UnsafeNativeMethods.GetUpdateRect(this.Handle, ref rect, 0) != 0)
				{
					NativeMethods.PAINTSTRUCT ps = new NativeMethods.PAINTSTRUCT();
					IntPtr hDC = UnsafeNativeMethods.BeginPaint(this.Handle, ref ps);
					if (hDC != IntPtr.Zero)
					{
						Graphics g = Graphics.FromHdc(hDC);
						// The whole control is redrawn through the frame, whatever the update
						// rectangle was.
						this.frame.DrawBackground(this, g, new Rectangle(Point.Empty, this.Size), Point.Empty);
						g.Dispose();
					}
					// EndPaint runs even when BeginPaint returned no device context, pairing every
					// BeginPaint.
					UnsafeNativeMethods.EndPaint(this.Handle, ref ps);
					m.Result = new IntPtr(0);
					return;
				}
			}
			else if (m.Msg == WM_ERASEBKGND)
			{
				m.Result = new IntPtr(0);
				return;
			}
			base.WndProc(ref m);
		}

		private void InitializeComponent()
		{
			this.lbStart = new CustomLabel();
			this.cbStart = new ComboBox();
			this.lbActions = new ActionListBox();
			this.SuspendLayout();
			// 
			// lbActions
			// 
			this.lbActions.Name = "lbActions";
			this.lbActions.Location = new Point(0, 0);
			this.lbActions.Size = new Size(190, 52);
			this.lbActions.TabIndex = 0;
			this.lbActions.ActionSelected += new ActionSelectedHandler(this.lbActions_ActionSelected);
			this.lbActions.ItemDraw += new ListItemDrawHandler(this.lbActions_ItemDraw);
			this.lbActions.SetHotTracking(true);
			this.lbActions.SetHandCursor(true);
			this.lbActions.BorderStyle = BorderStyles.NoBorder;
			this.lbActions.Appearance.ForeColor = Color.FromArgb(82, 127, 189);
			// 
			// lbStart
			// 
			this.lbStart.AutoSize = true;
			this.lbStart.Location = new Point(0, 79);
			this.lbStart.Name = "lbStart";
			this.lbStart.TabIndex = 4;
			this.lbStart.PaintBackground += new PaintEventHandler(this.lbStart_PaintBackground);
			this.lbStart.Text = "At startup:";
			// 
			// cbStart
			// 
			this.cbStart.Location = new Point(0, 96);
			this.cbStart.Name = "cbStart";
			this.cbStart.Size = new Size(190, 21);
			this.cbStart.TabIndex = 5;
			this.cbStart.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cbStart.BackColor = Color.White;
			this.cbStart.SelectedIndexChanged += new EventHandler(this.cbStart_SelectedIndexChanged);
			// 
			// WorkspaceControl
			// 
			this.Name = "WorkspaceControl";
			this.BackColor = Color.White;
			this.Size = new Size(190, 120);
			this.TabStop = false;
			this.Controls.Add(this.cbStart);
			this.Controls.Add(this.lbStart);
			this.Controls.Add(this.lbActions);
			this.ResumeLayout(false);
		}

		private void LocalizeComponent()
		{
			this.lbStart.Text = StudioRes.WorkspaceControl_lbStart_Text;
		}

		private void lbActions_ItemDraw(object sender, ListBoxDrawItemEventArgs e)
		{
			this.frame.DrawBackground((Control)sender, e.Graphics, e.Bounds, Point.Empty);
			// Marks the item as drawn once the frame's background has been painted under it.
			e.Handled = true;
		}

		private bool lbActions_ActionSelected(int index)
		{
			// An unknown action name does nothing, and the method still returns true.
			ListAction action = this.lbActions.Items[index] as ListAction;
			if (action.GetActionName() == "connection")
				this.NewConnection();
			else if (action.GetActionName() == "sqldocument")
				this.NewSqlDocument();
			else if (action.GetActionName() == "querybuilder")
				this.NewQueryBuilder();
			else if (action.GetActionName() == "createsnapshot")
				this.CreateSchemaSnapshot();
			else if (action.GetActionName() == "executescript")
				this.ExecuteScript();
			else if (action.GetActionName() == "datacomparisonwizard")
				this.NewDataComparison();
			return true;
		}
		private void NewConnection()
		{
			ServiceManager.Commands.InvokeCommand("NewConnection", "DbForge", null);
		}

		private void NewSqlDocument()
		{
			ServiceManager.Commands.InvokeCommand("NewSql", "Standard", null);
		}

		private void NewQueryBuilder()
		{
			ServiceManager.Commands.InvokeCommand("NewQuery", "Standard", null);
		}

		private void NewDataComparison()
		{
			ServiceManager.Commands.InvokeCommand("DataComparison", "DatabaseCompare", null);
		}

		private void CreateSchemaSnapshot()
		{
			ServiceManager.Commands.InvokeCommand("NewSchemaSnapshot", "DatabaseCompare", null);
		}
		private void ExecuteScript()
		{
			ServiceManager.Commands.InvokeCommand("ExecuteScript", "Database", null);
		}
		private void lbStart_PaintBackground(object sender, PaintEventArgs e)
		{
			this.frame.DrawBackground((Control)sender, e.Graphics, e.ClipRectangle, Point.Empty);
		}

		private void cbStart_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Writes are skipped while filled is false, both during construction and while
			// OnOptionsChanged reloads the selection, so a reload never writes the option back.
			if (this.filled)
			{
				int index = this.cbStart.SelectedIndex;
				if (index >= 0 && index < this.cbStart.Items.Count)
				{
					StartupAction startupAction = ((StartupActionItem)this.cbStart.Items[index]).GetStartupAction();
					ServiceManager.Options.SetValue("Shell", "StartupAction", startupAction);
				}
			}
		}
		private void OnOptionsChanged(object sender, OptionsChangedEventArgs e)
		{
			if (e.OptionGroupId == "Shell" && this.filled)
			{
				StartupAction? selectedAction = null;
				if (this.cbStart.SelectedIndex >= 0 && this.cbStart.SelectedIndex < this.cbStart.Items.Count)
					selectedAction = ((StartupActionItem)this.cbStart.Items[this.cbStart.SelectedIndex]).GetStartupAction();
				StartupAction startupAction = (StartupAction)e.OptionGroup.GetValue("StartupAction");
				// The selection is reloaded only when the option differs from the current choice
				// or nothing is selected. Clearing filled around the reload keeps
				// cbStart_SelectedIndexChanged from storing the value again.
				if (!selectedAction.HasValue || selectedAction.Value != startupAction)
				{
					this.filled = false;
					this.LoadStartupAction();
					this.filled = true;
				}
			}
		}
	}
}
