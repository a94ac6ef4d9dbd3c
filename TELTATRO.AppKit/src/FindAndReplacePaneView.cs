using System.Windows.Forms;

using TELTATRO.CoreKit;

namespace TELTATRO.AppKit {
	/// <summary>Makes the Find and Replace pane.</summary>
	public class FindAndReplacePaneLoader : IPaneLoader {
		public IPaneView NewPaneView(Pane pane) {
			return pane.Name == FindAndReplacePaneView.PaneName ? new FindAndReplacePaneView() : null;
		}
	}

	/// <summary>
	/// The Find and Replace pane: finds, replaces and replaces all in what the user last worked in
	/// (FindAndReplacePaneViews.CurrentFindAndReplaceable), and finds in the files of the current
	/// project, listing the hits; activating a hit opens its file there.
	/// </summary>
	public class FindAndReplacePaneView : PaneView, IUIUpdateConsumer {
		public const string PaneName = "FindAndReplace";

		readonly TextBox mFind = new TextBox { Left = 6, Top = 22, Width = 260 };
		readonly TextBox mReplace = new TextBox { Left = 6, Top = 64, Width = 260 };
		readonly CheckBox mMatchCase = new CheckBox { Text = "Match case", Left = 6, Top = 88, Width = 200 };
		readonly Button mFindNext = new Button { Text = "Find Next", Left = 6, Top = 114, Width = 84 };
		readonly Button mReplaceOne = new Button { Text = "Replace", Left = 94, Top = 114, Width = 84 };
		readonly Button mReplaceAll = new Button { Text = "Replace All", Left = 182, Top = 114, Width = 84 };
		readonly Button mFindInFiles = new Button { Text = "Find in Files", Left = 6, Top = 142, Width = 100 };
		readonly Label mStatus = new Label { Left = 6, Top = 170, Width = 260, Height = 18 };
		readonly ListView mResults = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };
		FindAndReplaceContext mContext;
		IFindAndReplaceable mSearched;

		public FindAndReplacePaneView() {
			var top = new Panel { Dock = DockStyle.Top, Height = 192 };
			top.Controls.AddRange(new Control[] {
				new Label { Text = "Find what:", Left = 6, Top = 6, Width = 200 }, mFind,
				new Label { Text = "Replace with:", Left = 6, Top = 48, Width = 200 }, mReplace,
				mMatchCase, mFindNext, mReplaceOne, mReplaceAll, mFindInFiles, mStatus });
			mResults.Columns.Add("File", 140);
			mResults.Columns.Add("Segment", 110);
			Controls.Add(mResults);
			Controls.Add(top);
			mResults.BringToFront();
			mFind.KeyDown += (s, e) => {
				if (e.KeyCode == Keys.Enter) {
					e.SuppressKeyPress = true;
					FindNext();
				}
			};
			mFindNext.Click += (s, e) => FindNext();
			mReplaceOne.Click += (s, e) => Replace();
			mReplaceAll.Click += (s, e) => ReplaceAll();
			mFindInFiles.Click += (s, e) => FindInFiles();
			mResults.ItemActivate += (s, e) => OpenSelected();
		}

		public TextBox FindBox {
			get { return mFind; }
		}

		public TextBox ReplaceBox {
			get { return mReplace; }
		}

		public ListView Results {
			get { return mResults; }
		}

		public string StatusText {
			get { return mStatus.Text; }
		}

		/// <summary>What is searched: what the user last worked in, while it is still there.</summary>
		static IFindAndReplaceable Target {
			get {
				IFindAndReplaceable target = FindAndReplacePaneViews.CurrentFindAndReplaceable;
				var control = target as Control;
				return control != null && control.IsDisposed ? null : target;
			}
		}

		/// <summary>The search going on; another phrase, case or target starts a new one.</summary>
		FindAndReplaceContext Context(IFindAndReplaceable target) {
			if (mContext == null || mContext.Phrase != mFind.Text || mContext.MatchCase != mMatchCase.Checked || mSearched != target) {
				mContext = new FindAndReplaceContext { Phrase = mFind.Text, MatchCase = mMatchCase.Checked };
				mSearched = target;
				target.SetStartFindSelection();
			}
			mContext.ReplacePhrase = mReplace.Text;
			return mContext;
		}

		/// <summary>Selects the next match; null when there is none.</summary>
		public FindSelection FindNext() {
			IFindAndReplaceable target = Target;
			if (target == null || mFind.Text.Length == 0)
				return null;
			FindSelection sel = target.Find(Context(target));
			mStatus.Text = sel == null ? string.Format("\"{0}\" was not found.", mFind.Text) : string.Empty;
			return sel;
		}

		/// <summary>Replaces the match selected, when it can be replaced, and selects the next one.</summary>
		public void Replace() {
			IFindAndReplaceable target = Target;
			if (target == null || mFind.Text.Length == 0)
				return;
			FindAndReplaceContext fc = Context(target);
			FindSelection sel = target.GetCurrentFindSelection();
			if (sel != null && sel.CanReplace)
				target.Replace(fc);
			FindNext();
		}

		public int ReplaceAll() {
			IFindAndReplaceable target = Target;
			if (target == null || mFind.Text.Length == 0)
				return 0;
			int count = target.ReplaceAll(Context(target));
			mContext = null;
			mStatus.Text = string.Format("{0} occurrences were replaced.", count);
			return count;
		}

		/// <summary>Lists the matches in the files of the current project, each searched in an editor that no tab shows.</summary>
		public void FindInFiles() {
			var main = RootEditor as MdiEditor;
			IProject project = main == null ? null : main.GetCurrentProject();
			if (project == null || mFind.Text.Length == 0)
				return;
			var fc = new FindAndReplaceContext { Phrase = mFind.Text, MatchCase = mMatchCase.Checked, FindingInFiles = true };
			// An editor that closes forgets the current target.
			IFindAndReplaceable current = FindAndReplacePaneViews.CurrentFindAndReplaceable;
			foreach (IUrl url in project.TargetProjectFiles) {
				Editor editor = main.CreateUnshownEditor(url);
				if (editor == null)
					continue;
				try {
					editor.FindInFile(new Url(url), fc);
				} finally {
					editor.OwnerEditor = null;
					editor.Dispose();
				}
			}
			FindAndReplacePaneViews.CurrentFindAndReplaceable = current;
			mResults.BeginUpdate();
			mResults.Items.Clear();
			foreach (IUrl hit in fc.Results) {
				var sel = (FindSelection)hit.Tag;
				string where = string.Format("{0} {1}", sel.NodeRange.FromPath[0] == 1 ? "Source" : "Translation", sel.NodeRange.FromPath[1] + 1);
				mResults.Items.Add(new ListViewItem(new[] { hit.Name, where }) { Tag = hit, ToolTipText = hit.ToUIString() });
			}
			mResults.EndUpdate();
			mStatus.Text = string.Format("{0} found.", fc.Results.Count);
		}

		/// <summary>Opens the file of the selected hit and selects the match.</summary>
		public void OpenSelected() {
			IUrl hit = mResults.SelectedItems.Count == 0 ? null : mResults.SelectedItems[0].Tag as IUrl;
			if (hit != null && OwnerEditor != null)
				OwnerEditor.OpenEditorForUrl(hit);
		}

		public void InitiateUpdate() {
			bool phrase = mFind.Text.Length > 0;
			bool target = Target != null;
			mFindNext.Enabled = phrase && target;
			mReplaceOne.Enabled = phrase && target;
			mReplaceAll.Enabled = phrase && target;
			mFindInFiles.Enabled = phrase && RootEditor != null && RootEditor.GetCurrentProject() != null;
		}

		public override void SelectPrimary() {
			mFind.Focus();
			mFind.SelectAll();
		}
	}
}
