/*
 * A docked pane that lists termbase terms found in the text of the focused editor view.
 * InitiateUpdate walks from the focused control up to an ISelectedTextProvider and compares that
 * view's text with the cached mSelectedText. When the view or its text has changed, it calls
 * LoadData, which searches the termbases on a background worker and fills the grid when the worker
 * completes. A double-click or the retrieve command puts the row's term in place of its phrase in
 * the cached text and writes that text back to the last view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.TextUtilitiesKit;
using TELTATRO.LingoMdiEditorApi;

namespace TELTATRO.LingoControlsKit
{
	public class TermbasePaneView : PaneView, IUIUpdateConsumer
	{
		private TermbaseDataGridView mTable;
		private CustomToolStrip mToolstrip;
		/// <summary>
		/// Counter that is above zero while the grid is being filled, so InitiateUpdate and
		/// SelectionChanged ignore events raised during the load.
		/// </summary>
		private int mInLoading;
		/// <summary>
		/// The provider whose text was last looked up. It is cleared when its control is disposed
		/// or when a finished search finds the pane hidden or disposed.
		/// </summary>
		private ISelectedTextProvider mLastView;
		/// <summary>
		/// Snapshot of the view's text at lookup time. It is compared on each update to detect
		/// edits and is the base that replacements are applied to.
		/// </summary>
		private ITokenizedString mSelectedText;
		private ITermbaseAdminController mTermbaseManager;
		CustomBackgroundWorker mBackgroundWorker;

		public CustomDataGridView Table
		{
			get { return mTable; }
		}

		private bool HasLoadedProject
		{
			get { return true; }
		}

		public MdiEditor MdiEditor
		{
			get { return (MdiEditor)this.OwnerEditor.RootEditor; }
		}

		public override string RegistryRoot
		{
			get { return "TermbasePaneView"; }
		}

		/// <summary>
		/// Returns the cached text with the row's phrase replaced by its term. It returns null for
		/// an out-of-range row, for example -1 when there is no current cell.
		/// </summary>
		public ITokenizedString this[int index]
		{
			get
			{
				if (mTable == null)
					return null;

				if (index < 0 || index >= Table.RowCount)
					return null;

				FindAndReplaceContext fc = Table["Source", index].Tag as FindAndReplaceContext;
				return mSelectedText.Replace(fc);
			}
		}

		public CustomToolStrip Toolstrip
		{
			get { return mToolstrip; }
		}

		public ITermbaseAdminController TermbaseManager
		{
			get 
			{
				// Fetched lazily from the owner editor and cached; while no owner editor exists,
				// each read tries again.
				if (mTermbaseManager == null && OwnerEditor != null)
					mTermbaseManager = OwnerEditor.TermbaseAdminController;
				return this.mTermbaseManager;
			}
		}

		public TermbasePaneView()
			: base()
		{
			Init();
			this.HelpSystemCSHID = "Termbase_Window_Pane";
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Stops any pending search before the base class disposes the controls.
				CancelBackgroundWorker();
			}

			base.Dispose(disposing);
		}

		protected virtual void BuildContextMenu(ContextMenuStrip ms)
		{
			new ViewRefreshCommand().AddTo(this, ms);
		}

		protected virtual void BuildToolStrip(ToolStrip ts)
		{
			new ToolsQuickAddTermbaseTermsCommand().AddTo(this, ts);
			new ToolsManageTermbasesCommand().AddTo(this, ts);
		}

		public virtual void Init()
		{
			SuspendLayout();
			this.MinimumSize = new Size(50, 50);

			this.LocalContextMenu = true;
			mTable = new TermbaseDataGridView();
			mTable.Dock = DockStyle.Fill;
            mTable.BorderStyle = BorderStyle.Fixed3D;
            Controls.Add(this.mTable);


            mTable.CellDoubleClick += new DataGridViewCellEventHandler(mTable_CellDoubleClick);
            mTable.CellClick += new DataGridViewCellEventHandler(mTable_CellClick);
            mTable.SelectionChanged += new EventHandler(mTable_SelectionChanged);

            Controls.Add(this.mTable);

            // toolstrip design
			mToolstrip = new CustomToolStrip();
			mToolstrip.Dock = DockStyle.Top;
			mToolstrip.AllowDrop = false;
			mToolstrip.AllowItemReorder = false;
			mToolstrip.AllowMerge = false;
			mToolstrip.GripStyle = ToolStripGripStyle.Hidden;
			
			CustomToolStripProfessionalRenderer renderer = new CustomToolStripProfessionalRenderer();
			renderer.EnableRenderToolStripBorder = false;
			renderer.EnableRenderToolStripBackground = true;
			renderer.EnableRoundBorder = false;
			mToolstrip.Renderer = renderer;
			// Added after the fill-docked grid, so docking puts the toolstrip along the top and
			// the grid takes the remaining space.
			Controls.Add(this.mToolstrip);

			mTable.Init();
			mTable.ContextMenuStrip = NewContextMenuStrip();
			BuildToolStrip(mToolstrip);

			ResumeLayout();
		}

		public ContextMenuStrip NewContextMenuStrip()
		{
			ContextMenuStrip ms = Command.NewContextMenuStrip(this);
			BuildContextMenu(ms);
			return ms;
		}

		public override void SelectPrimary()
		{
			mTable.Select();
		}

		private void CancelBackgroundWorker()
		{
			if (mBackgroundWorker != null)
			{
				// Each search gets its own worker, so the previous one is asked to cancel and then
				// dropped.
				mBackgroundWorker.CancelThreadAsync();
				mBackgroundWorker.Dispose();
				mBackgroundWorker = null;
			}
		}

		protected void LoadData()
		{
			CancelBackgroundWorker();
			mBackgroundWorker = new CustomBackgroundWorker(new ExecContext());

			IEnumerable<KeyValuePair<FindAndReplaceContext, ITermbaseTerm>> result = null;
			// The text is read fresh from the view, so a refresh picks up edits. A null mLastView
			// falls through to TokenizedString.Empty.
			string src = GetTokenizedString(mLastView).DisplayString;

			if (string.IsNullOrEmpty(src))
			{
				SetEmptyNote("(no selection available)");
				mLastView = null;
				return;
			}
			else
			{
				SetEmptyNote("loading...");
			}

			mBackgroundWorker.DoWork += delegate
			{
				// SearchInTermbases runs here, but ProcessResults is an iterator. Its regexes are
				// built only when LoadTerms enumerates the result in the completion handler.
				result = ProcessResults(src, TermbaseManager.SearchInTermbases(src));
			};
			
			mBackgroundWorker.RunWorkerCompleted += delegate
			{
				// The pane may have closed or been hidden while the search ran, so the result is
				// discarded then, and the view forgotten so the next update looks it up again.
				if (IsDisposed || (!Visible))
				{
					mBackgroundWorker = null;
					mLastView = null;
					SetEmptyNote("(no selection available)");
					return;
				}

				try
				{
					// The finally keeps the counter balanced even if LoadTerms throws.
					mInLoading++;
					ResetEmptyNote();
					mTable.LoadTerms(result);
				}
				finally
				{
					mInLoading--;
				}
			};

			mBackgroundWorker.RunWorkerAsync();
		}

		private IEnumerable<KeyValuePair<FindAndReplaceContext, ITermbaseTerm>> ProcessResults(string source, IEnumerable<KeyValuePair<string, ITermbaseEntry>> queryResults)
		{
			foreach (KeyValuePair<string, ITermbaseEntry> res in queryResults)
			{
				FindAndReplaceContext fc = new FindAndReplaceContext { Phrase = res.Key, MatchCase = false };
				// Whole-word, case-insensitive match first, falling back to a plain substring. For
				// example, the key "port" in "export data" fails on \bport\b, so the fallback
				// regex matches inside "export".
				Regex regex = new Regex(String.Format("\\b{0}\\b", Regex.Escape(res.Key)), RegexOptions.IgnoreCase);
				if (regex.IsMatch(source))
				{
					fc.Regex = regex;
				}
				else
				{
					regex = new Regex(Regex.Escape(res.Key), RegexOptions.IgnoreCase);
					fc.Regex = regex;
				}
				foreach (ITermbaseTerm term in res.Value.Terms)
				{
					// A separate context per term gives each row its own ReplacePhrase, while the
					// phrase and regex stay the same.
					FindAndReplaceContext termContext = new FindAndReplaceContext { Phrase = fc.Phrase, MatchCase = false };
					termContext.Regex = fc.Regex;
					termContext.ReplacePhrase = term.Text;
					yield return new KeyValuePair<FindAndReplaceContext, ITermbaseTerm>(termContext, term);
				}
			}
		}

		/// <summary>
		/// Checks the richest interface first: tokenized provider, then the plain provider's tagged
		/// whole segment, then any Control's Text. Anything else, null included, gives Empty.
		/// </summary>
		private ITokenizedString GetTokenizedString(object provider)
		{
			if (provider is ITokenizedSelectedTextProvider)
			{
				return ((ITokenizedSelectedTextProvider)provider).SelectedTokenizedString;
			}
			else if (provider is IPlainSelectedTextProvider)
			{
				return TokenizedString.CreateFromTagged(((IPlainSelectedTextProvider)provider).WholeSegmentText);
			}
			else if (provider is Control)
			{
				return TokenizedString.Create(((Control)provider).Text);
			}
			else
			{
				return TokenizedString.Empty;
			}
		}
		/// <summary>
		/// Mirrors GetTokenizedString in the same order, writing Empty for a null term. Other
		/// provider types are left unchanged.
		/// </summary>
		private void SetTokenizedString(object provider, ITokenizedString term)
		{
			if (term == null)
				term = TokenizedString.Empty;

			if (provider is ITokenizedSelectedTextProvider)
			{
				((ITokenizedSelectedTextProvider)provider).SelectedTokenizedString = term;
			}
			else if (provider is IPlainSelectedTextProvider)
			{
				((IPlainSelectedTextProvider)provider).SetWholeSegment(term.TaggedString);
			}
			else if (provider is Control)
			{
				((Control)provider).Text = term.DisplayString;
			}
		}

		public void InitiateUpdate()
		{
			if (mInLoading > 0)
				return;

			// Without a termbase manager, the grid is cleared and the note explains which
			// requirement is missing.
			if (TermbaseManager == null)
			{
				Table.Rows.Clear();
				SetEmptyNote(GenerateEmptyNote());
				return;
			}

			if (!HasLoadedProject)
			{
				Table.Rows.Clear();
				SetEmptyNote("(no project loaded)");
				mTermbaseManager = null;
				return;
			}

			// When the pane itself has focus, the focused control is inside the pane, so no search
			// starts. The rows stay available for double-click.
			if (ContainsFocus)
			{
				Toolstrip.UpdateUI();
				return;
			}

			ResetEmptyNote();

			bool needToLoad = false;
			ISelectedTextProvider view = FindView(Win32Wrapper.FocusedControl);

			if (view != null && view != mLastView)
			{
				// Removing the handler before adding it keeps at most one subscription per
				// control, even when a view becomes current again.
				Control viewControl = (Control)view;
				viewControl.Disposed -= LastViewDisposed;
				viewControl.Disposed += LastViewDisposed;
				// A read-only view returns before mLastView changes, so the previous results stay
				// shown.
				if (view.ReadOnly)
				{
					return;
				}
			}

			// With no text view in focus, the previous results stay shown unless there were none.
			if (view == null)
			{
				if (mLastView == null)
				{
					SetEmptyNote("(no selection available)");
				}
				return;
			}

			// A new view always triggers a search. The same view triggers one only when its text
			// differs from the snapshot.
			if (view != mLastView)
			{
				mLastView = view;
				if (mLastView != null)
				{
					mSelectedText = GetTokenizedString(view);
				}

				needToLoad = true;
			}
			else if (mLastView != null)
			{
				if (mSelectedText == null || !mSelectedText.Equals(GetTokenizedString(mLastView)))
				{
					mSelectedText = GetTokenizedString(mLastView);
					needToLoad = true;
				}
			}

			if (mSelectedText == null)
			{
				SetEmptyNote("(no selection available)");
				return;
			}

			if (needToLoad)
			{
				ResetEmptyNote();
				LoadData();
			}
			Toolstrip.UpdateUI();
		}

		void LastViewDisposed(object sender, EventArgs e)
		{
			Control c = (Control)sender;
			c.Disposed -= LastViewDisposed;
			// Only the current view is forgotten, since handlers may remain on earlier views.
			if ((Control)mLastView == c)
				mLastView = null;
		}

		/// <summary>
		/// Returns the focused control itself or its nearest ancestor that provides selected text,
		/// or null when none of them does.
		/// </summary>
		private ISelectedTextProvider FindView(Control control)
		{
			while(control != null)
			{
				if (control is ISelectedTextProvider)
					return (ISelectedTextProvider)control;
				control = control.Parent;
			}
			return null;
		}

		private string GenerateEmptyNote()
		{
			if (!GlobalVariables.IsWindowsXpOrUp)
			{
				return "(Microsoft .NET 3.5 is required for Termbase, but cannot be installed on Windows 2000 or below)";
			}
			else if (!GlobalVariables.IsDotNetThreeDotFiveAvailable)
			{
				return "(Termbase requires version 3.5 of the Microsoft .NET framework. Please install.)";
			}
			else
			{
				return "(not available)";
			}
		}

		#region Event Handlers

		public override bool OnCommand(CommandContext cc)
		{
			if (cc.Command is ViewRefreshCommand)
				return OnViewRefreshCommand(cc);
			if (cc.Command is EditRetrieveTermbaseTermCommand)
				return OnEditRetrieveTermbaseTermCommand(cc);
			return base.OnCommand(cc);
		}

		/// <summary>
		/// Puts the term of the selected row in place of its phrase, as a double-click does.
		/// </summary>
		bool OnEditRetrieveTermbaseTermCommand(CommandContext cc)
		{
			// When there is no current cell, row is -1, so the indexer returns null and the
			// command stays disabled.
			int row = mTable.CurrentCell == null ? -1 : mTable.CurrentCell.RowIndex;
			if (cc.InUpdate)
			{
				// Enabled only when there is a view to write into and the row yields replaced
				// text.
				cc.Enabled = mLastView != null && this[row] != null;
				return true;
			}
			// The column index does not matter, because the handler uses only RowIndex.
			mTable_CellDoubleClick(mTable, new DataGridViewCellEventArgs(0, row));
			return true;
		}

		/// <summary>
		/// Looks the selected text up again, as after terms were added to a termbase.
		/// </summary>
		bool OnViewRefreshCommand(CommandContext cc)
		{
			if (cc.InUpdate)
			{
				cc.Enabled = mLastView != null && TermbaseManager != null;
				return true;
			}
			LoadData();
			return true;
		}

		private void mTable_SelectionChanged(object sender, EventArgs e)
		{
			if (mInLoading > 0) return;


		}

		private void mTable_CellClick(object sender, DataGridViewCellEventArgs e)
		{
			if (e.RowIndex < 0)
				return;

			int sel = e.RowIndex;
			int count = mTable.Rows.Count;
		}

		private void mTable_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
		{
			// Only rows that yield non-empty replaced text are applied.
			ITokenizedString text = this[e.RowIndex];
			if (text == null || text.IsEmpty)
				return;
			// The snapshot is updated before writing back. If the view returns the same text, the
			// next InitiateUpdate finds no change and does not search again.
			this.mSelectedText = text;
			SetTokenizedString(mLastView, text);
		}

		#endregion

		protected override void OnLayout(LayoutEventArgs e)
		{
			base.OnLayout(e);
		}

	}
}
