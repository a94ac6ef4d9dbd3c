/*
 * Hosts the application's editors as tabs and owns the menu bar, toolbar, status bar and pane dock
 * around them. Menus are built once in the constructor, first by BuildMenus and then the Help
 * menu, and every item's binding names this window as its responder. A 300 ms timer and tab
 * changes both call UpdateUI, which refreshes command states, pane views, tab texts and the form
 * title. Shortcut keys are matched against the active editor's bindings, then the menu bar,
 * toolbar and accelerators. Closing runs through each editor's PerformClose, and WithinClosing
 * counts the close calls still in progress.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using TELTATRO.CoreKit;

namespace TELTATRO.AppKit {
	/// <summary>
	/// The main window's content: menu bar, toolbar, docked panes and a tab for each contained editor.
	/// </summary>
	public class MdiEditor : Editor {
		MenuStrip mMenuBar = new MenuStrip { Dock = DockStyle.Top };
		ToolStrip mToolBar = new ToolStrip { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden };
		StatusStrip mStatusBar = new StatusStrip();
		ToolStripStatusLabel mStatus = new ToolStripStatusLabel { Spring = true, TextAlign = ContentAlignment.MiddleLeft };
		TabControl mDocuments = new TabControl { Dock = DockStyle.Fill };
		Panel mContent = new Panel { Dock = DockStyle.Fill };
		PaneDock mPaneDock;
		List<Command> mAccelerators = new List<Command>();
		List<IPaneLoader> mPaneLoaders = new List<IPaneLoader>();
		Timer mUpdateTimer = new Timer { Interval = 300 };
		/// <summary>
		/// PerformClose raises this counter and lowers it again, and WithinClosing exposes it.
		/// </summary>
		int mWithinClosing;

		/// <summary>
		/// The controls are added fill first, then the bottom strip, then the top strips. WinForms
		/// lays out docked controls in reverse order of addition, so the menu bar ends up topmost,
		/// the toolbar under it, and the content fills what remains.
		/// </summary>
		public MdiEditor() {
			mStatusBar.Items.Add(mStatus);
			mContent.Controls.Add(mDocuments);
			Controls.Add(mContent);
			Controls.Add(mStatusBar);
			Controls.Add(mToolBar);
			Controls.Add(mMenuBar);
			mPaneDock = new PaneDock(mContent);
			mDocuments.SelectedIndexChanged += (s, e) => UpdateUI();
			// The timer keeps enabled states current without any user action; UpdateUI returns
			// early until the window is shown.
			mUpdateTimer.Tick += (s, e) => UpdateUI();
			mUpdateTimer.Start();
			BuildMenus();
			BuildHelpMenu();
		}

		public MenuStrip MenuBar {
			get { return mMenuBar; }
		}

		public ToolStrip ToolBar {
			get { return mToolBar; }
		}

		public void SetStatus(string text) {
			mStatus.Text = text;
		}

		ExecContext mExecContext;

		public override ExecContext ExecContext {
			get {
				// The context is made on first use, and its status messages go to the status bar
				// label.
				if (mExecContext == null)
					mExecContext = new ExecContext { StatusHandler = SetStatus };
				return mExecContext;
			}
		}

		public override PaneDock PaneDock {
			get { return mPaneDock; }
		}

		public void AddPaneLoader(IPaneLoader loader) {
			mPaneLoaders.Add(loader);
		}

		protected override IPaneView NewPaneView(Pane pane) {
			// Loaders are asked in the order they were added, and the first non-null view wins.
			// The result is null when none of them makes one.
			return mPaneLoaders.Select(l => l.NewPaneView(pane)).FirstOrDefault(v => v != null);
		}

		#region menus

		/// <summary>Adds the commands of the main window; the Help menu comes after them.</summary>
		protected virtual void BuildMenus() {
			AddToMenu("&File", new FileOpenCommand(), new FileSaveCommand(), new FileCloseCommand(), null, new FileExitCommand());
			AddToMenu("&Edit", new EditUndoCommand(), new EditRedoCommand());
			// Asking for the View menu creates it empty now, so it stays third, ahead of Help,
			// even if it is filled later.
			Menu("&View");
		}

		void BuildHelpMenu() {
			Application app = Application.Shared;
			if (app != null) {
				// Help guides come first, followed by any of the four standard links not already
				// among them. Null links are skipped, and duplicates are found with Equals.
				var links = new List<Url>(app.HelpGuides.OfType<Url>());
				foreach (Url url in new[] { app.GettingStartedGuideUrl, app.VideoTutorialsUrl, app.UserForumsUrl, app.StartPageUrl })
					if (url != null && !links.Any(l => l.Equals(url)))
						links.Add(url);
				foreach (Url url in links)
					new HelpOpenUrlCommand { DefaultArgument = url, Caption = url.Title ?? HelpTitle(url, app) }.AddTo(this, Menu("&Help").DropDown);
				// The license item, with a separator before it, appears only when the application
				// has a license controller. About always ends the menu, after its own separator.
				if (app.LicenseController != null)
					AddToMenu("&Help", null, new HelpEnterLicenseKeyCommand());
			}
			AddToMenu("&Help", null, new HelpAboutCommand());
		}

		/// <summary>
		/// Known links get fixed names; any other url falls back to its Name.
		/// </summary>
		static string HelpTitle(Url url, Application app) {
			if (url == app.VideoTutorialsUrl)
				return "Video Tutorials";
			if (url == app.UserForumsUrl)
				return "User Forums";
			if (url == app.StartPageUrl)
				return "Start Page";
			return url.Name;
		}

		/// <summary>The top-level menu of that title, made at the end of the bar when there is none.</summary>
		public ToolStripMenuItem Menu(string title) {
			// Menus are matched by their exact text, including the & marker, so "&Help" and "Help"
			// would be two different menus.
			ToolStripMenuItem menu = mMenuBar.Items.OfType<ToolStripMenuItem>().FirstOrDefault(m => m.Text == title);
			if (menu == null) {
				menu = new ToolStripMenuItem(title);
				// Items are refreshed each time the menu opens, so their enabled state is current
				// without waiting for the timer.
				menu.DropDownOpening += (s, e) => CommandRouter.UpdateItems(menu.DropDownItems);
				mMenuBar.Items.Add(menu);
			}
			return menu;
		}

		/// <summary>Adds commands to a menu; null stands for a separator.</summary>
		protected void AddToMenu(string title, params Command[] commands) {
			ToolStripMenuItem menu = Menu(title);
			foreach (Command command in commands) {
				if (command == null)
					menu.DropDownItems.Add(new ToolStripSeparator());
				else
					command.AddTo(this, menu.DropDown);
			}
		}

		/// <summary>Adds each command to the menu of its command group.</summary>
		protected void AddCommands(params Command[] commands) {
			foreach (Command command in commands) {
				// The group attribute is looked up on base classes too. No group, or a group with
				// a null menu name, sends the command to Tools.
				var group = (CommandGroupAttribute)Attribute.GetCustomAttribute(command.GetType(), typeof(CommandGroupAttribute));
				AddToMenu(group == null || group.MenuName == null ? "&Tools" : group.MenuName, command);
			}
		}

		/// <summary>A drop-down menu of its own (as the Translate menu) holding the commands.</summary>
		protected void AddSubmenu(Command menuCommand, params Command[] commands) {
			// The command only supplies the submenu's title and tooltip; it gets no item of its
			// own.
			ToolStripMenuItem menu = Menu(menuCommand.DisplayTitle);
			menu.ToolTipText = menuCommand.ToolTipText;
			AddToMenu(menu.Text, commands);
		}

		protected void AddToToolBar(params Command[] commands) {
			foreach (Command command in commands) {
				if (command == null)
					Command.AddSeparatorTo(mToolBar);
				else
					command.AddTo(this, mToolBar);
			}
		}

		/// <summary>A command reached only by its shortcut keys.</summary>
		protected void AddAccelerator(Command command) {
			mAccelerators.Add(command);
		}

		/// <summary>
		/// The order sets precedence: the active editor's own tool strips come first, then the menu
		/// bar, the toolbar, and finally the accelerators, whose responder is this window. The
		/// first binding with this key whose command is enabled runs. The method returns false when
		/// no enabled command has the key.
		/// </summary>
		public override bool LookupAccelerator(Keys keyData) {
			var bindings = new List<CommandBinding>();
			Editor active = FindActiveContainedEditor();
			if (active != null)
				CollectBindings(active, bindings);
			CollectBindings(mMenuBar.Items, bindings);
			CollectBindings(mToolBar.Items, bindings);
			bindings.AddRange(mAccelerators.Select(c => new CommandBinding { Command = c, Responder = this }));
			foreach (CommandBinding binding in bindings.Where(b => b.Command.ShortcutKeys == keyData)) {
				if (CommandRouter.QueryState(binding.Responder, this, binding.Command, binding.Argument, false).Enabled) {
					// The key is used up once an enabled command has it, whatever the command then does.
					CommandRouter.TryInvoke(binding.Responder, this, binding.Command, binding.Argument);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The whole control tree is walked, so tool strips nested anywhere inside the editor
		/// count.
		/// </summary>
		static void CollectBindings(Control root, List<CommandBinding> bindings) {
			if (root is ToolStrip)
				CollectBindings(((ToolStrip)root).Items, bindings);
			foreach (Control c in root.Controls)
				CollectBindings(c, bindings);
		}

		/// <summary>
		/// The method recurses into drop-down items so submenu entries are found; one item can be
		/// both a binding and a parent of others.
		/// </summary>
		static void CollectBindings(ToolStripItemCollection items, List<CommandBinding> bindings) {
			foreach (ToolStripItem item in items) {
				if (item.Tag is CommandBinding)
					bindings.Add((CommandBinding)item.Tag);
				if (item is ToolStripDropDownItem)
					CollectBindings(((ToolStripDropDownItem)item).DropDownItems, bindings);
			}
		}

		void UpdateUI() {
			// This check is needed because the timer starts in the constructor, before the window
			// exists or is shown.
			if (!IsHandleCreated || !Visible)
				return;
			CommandRouter.UpdateItems(mMenuBar.Items);
			CommandRouter.UpdateUI(mToolBar);
			CommandRouter.UpdateUI(mContent);
			// ToList loops over a copy, so the loop isn't disturbed if the dock's pane list
			// changes during an update.
			foreach (Pane pane in mPaneDock.Panes.ToList())
				if (pane.View is IUIUpdateConsumer)
					((IUIUpdateConsumer)pane.View).InitiateUpdate();
			foreach (TabPage page in mDocuments.TabPages) {
				var editor = page.Tag as Editor;
				// A tab's text is reassigned only when its editor's title changed, for example
				// when Modified adds the asterisk.
				if (editor != null && page.Text != editor.Title)
					page.Text = editor.Title;
			}
			Form form = FindForm();
			if (form != null) {
				Editor active = FindActiveContainedEditor();
				string title = Application.Shared == null ? Text : Application.Shared.Title;
				// For example, an active editor titled a.txt in an application titled App gives
				// "a.txt - App".
				form.Text = active == null ? title : active.Title + " - " + title;
			}
		}

		#endregion

		#region contained editors

		public override IEnumerable<Editor> ContainedEditors {
			// The editors are copied into a list, so CloseAllEditors can remove tabs while looping
			// over the result.
			get { return mDocuments.TabPages.Cast<TabPage>().Select(p => (Editor)p.Tag).ToList(); }
		}

		public override Editor FindActiveContainedEditor() {
			return mDocuments.SelectedTab == null ? null : (Editor)mDocuments.SelectedTab.Tag;
		}

		public override int WithinClosing {
			get { return mWithinClosing; }
		}

		/// <summary>Makes the editor for a url; null when this window has none for it.</summary>
		protected virtual Editor CreateEditor(IUrl url) {
			return null;
		}

		public override void OpenEditorForUrl(IUrl url) {
			// An editor already showing the url is reused. Otherwise CreateEditor makes one, and a
			// null from it means the url is ignored. ShowFromUrl runs in both cases, after the
			// editor is activated.
			Editor editor = FindContainedEditor(url);
			if (editor == null) {
				editor = CreateEditor(url);
				if (editor == null)
					return;
				AddContainedEditor(editor);
			}
			ActivateEditor(editor);
			editor.ShowFromUrl(url);
		}

		/// <summary>An editor of a url that no tab shows, as find in files searches with; null when this window has none for it.</summary>
		public Editor CreateUnshownEditor(IUrl url) {
			return CreateEditor(url);
		}

		public void AddContainedEditor(Editor editor) {
			editor.OwnerEditor = this;
			editor.Dock = DockStyle.Fill;
			// The tab text starts as the editor's title, and UpdateUI keeps it current afterwards.
			// Adding the tab also makes the new editor the selected one.
			var page = new TabPage(editor.Title) { Tag = editor };
			page.Controls.Add(editor);
			mDocuments.TabPages.Add(page);
			ActivateEditor(editor);
		}

		public void ActivateEditor(Editor editor) {
			foreach (TabPage page in mDocuments.TabPages)
				if (page.Tag == editor)
					mDocuments.SelectedTab = page;
		}

		/// <summary>Closes a contained editor once it agrees; false when it stays open.</summary>
		public bool CloseEditor(Editor editor) {
			TabPage page = mDocuments.TabPages.Cast<TabPage>().FirstOrDefault(p => p.Tag == editor);
			// An editor that has no tab here counts as closed. Every pane is asked first and any
			// pane can veto; only then is the editor's own PerformClose called.
			if (page == null)
				return true;
			foreach (Pane pane in mPaneDock.Panes)
				if (pane.View is IEditorWillCloseConsumer && !((IEditorWillCloseConsumer)pane.View).EditorWillClose(editor))
					return false;
			if (!editor.PerformClose())
				return false;
			// Another tab, or none when this is the last, is selected first: Mono's tab control
			// otherwise reads the removed tab's index when the focus leaves the page.
			int index = mDocuments.TabPages.IndexOf(page);
			if (mDocuments.SelectedTab == page)
				mDocuments.SelectedIndex = mDocuments.TabCount == 1 ? -1 : index == 0 ? 1 : index - 1;
			mDocuments.TabPages.Remove(page);
			editor.OwnerEditor = null;
			// Disposing the page also disposes the editor still inside it as a child control.
			page.Dispose();
			return true;
		}

		/// <summary>Closes every contained editor; false when one of them stays open.</summary>
		public virtual bool CloseAllEditors() {
			// The loop stops at the first editor that refuses and leaves the rest open; the
			// editors before it are already closed.
			foreach (Editor editor in ContainedEditors)
				if (!CloseEditor(editor))
					return false;
			return true;
		}

		public override bool PerformClose() {
			// The counter is lowered in finally, so an exception from an editor can't leave it
			// raised.
			mWithinClosing++;
			try {
				return CloseAllEditors();
			} finally {
				mWithinClosing--;
			}
		}

		public override IResponder GetFirstResponder() {
			// A focused pane that can respond takes precedence over the active editor. With no
			// editor open, this window responds itself.
			foreach (Pane pane in mPaneDock.Panes)
				if (pane.ContainsFocus && pane.View is IResponder)
					return (IResponder)pane.View;
			return (IResponder)FindActiveContainedEditor() ?? this;
		}

		public override IResponder GetNextResponder() {
			// Returning null ends the responder chain at this window.
			return null;
		}

		#endregion

		#region commands

		protected virtual string OpenFileFilter {
			get { return "All files (*.*)|*.*"; }
		}

		public override bool OnCommand(CommandContext cc) {
			if (cc.Command is FileOpenCommand)
				return OnFileOpenCommand(cc);
			if (cc.Command is FileCloseCommand)
				return OnFileCloseCommand(cc);
			if (cc.Command is FileExitCommand)
				return OnFileExitCommand(cc);
			if (cc.Command is HelpOpenUrlCommand)
				return OnHelpOpenUrlCommand(cc);
			if (cc.Command is HelpAboutCommand)
				return OnHelpAboutCommand(cc);
			if (cc.Command is HelpEnterLicenseKeyCommand)
				return OnHelpEnterLicenseKeyCommand(cc);
			return base.OnCommand(cc);
		}

		protected virtual bool OnFileOpenCommand(CommandContext cc) {
			// The update pass returns true without touching cc.Enabled.
			if (cc.InUpdate)
				return true;
			using (var dialog = new OpenFileDialog { Filter = OpenFileFilter }) {
				if (dialog.ShowDialog(FindForm()) == DialogResult.OK)
					OpenEditorForUrl(new Url(dialog.FileName));
			}
			return true;
		}

		bool OnFileCloseCommand(CommandContext cc) {
			Editor active = FindActiveContainedEditor();
			if (cc.InUpdate) {
				cc.Enabled = active != null;
				return true;
			}
			// In the run pass a null active editor can reach CloseEditor, which returns true for
			// an editor it doesn't show.
			CloseEditor(active);
			return true;
		}

		bool OnFileExitCommand(CommandContext cc) {
			if (!cc.InUpdate && FindForm() != null)
				FindForm().Close();
			return true;
		}

		bool OnHelpOpenUrlCommand(CommandContext cc) {
			// The argument is the url set as the item's DefaultArgument in BuildHelpMenu; without
			// a Url, the item is disabled.
			var url = cc.Argument as Url;
			if (cc.InUpdate) {
				cc.Enabled = url != null;
				return true;
			}
			// Local files and resources urls are checked on disk first, so a missing guide gets
			// its own message.
			if ((url.IsLocalFile || url.Scheme == "resources") && !System.IO.File.Exists(url.ToFileSystemPath()))
				UA.ReportWarning(string.Format("{0} is not installed.", url.ToUIString()));
			else if (!UA.TrySendFile("open", url))
				UA.ReportWarning(string.Format("Unable to open {0}.", url.ToUIString()));
			return true;
		}

		bool OnHelpAboutCommand(CommandContext cc) {
			if (!cc.InUpdate) {
				Application app = Application.Shared;
				string trial = GlobalVariables.InTrial ? Environment.NewLine + "Trial version" : "";
				UA.ConfirmOK(app == null ? Text : app.Title + Environment.NewLine + "Version " + app.Version + trial);
			}
			return true;
		}

		bool OnHelpEnterLicenseKeyCommand(CommandContext cc) {
			if (cc.InUpdate)
				return true;
			string key = InputBox.Show(FindForm(), "Enter License Key", "License key:", "");
			// A null key means the box was cancelled; an empty string still goes to Activate.
			if (key == null)
				return true;
			if (Application.Shared.LicenseController.Activate(key))
				UA.ConfirmOK("Thank you. Your copy is now licensed.");
			else
				UA.ReportWarning("This license key is not valid.");
			return true;
		}

		#endregion
	}

	/// <summary>Asks the user for one line of text; null when cancelled.</summary>
	public static class InputBox {
		public static string Show(IWin32Window owner, string title, string prompt, string value) {
			// The form is disposed when the method returns, but the text is read before that
			// happens.
			using (var form = new Form { Text = title, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent, ClientSize = new Size(420, 110), MinimizeBox = false, MaximizeBox = false }) {
				var label = new Label { Text = prompt, Left = 10, Top = 10, Width = 400 };
				var box = new TextBox { Text = value, Left = 10, Top = 32, Width = 400 };
				var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 250, Top = 70 };
				var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 335, Top = 70 };
				form.Controls.AddRange(new Control[] { label, box, ok, cancel });
				// AcceptButton and CancelButton let Enter and Escape close the box as OK or
				// Cancel.
				form.AcceptButton = ok;
				form.CancelButton = cancel;
				return form.ShowDialog(owner) == DialogResult.OK ? box.Text : null;
			}
		}
	}
}
