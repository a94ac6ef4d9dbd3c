/*
 * Shows a file's source segments and their translations in two grids that are kept row for row in
 * step, loading one page of rows at a time. Changing the selection in either grid selects the same
 * rows in the other grid, and a single selected row loads its text into the pane view's edit
 * boxes. OnCommand sends commands to handlers for paging, joining, translation status and
 * translation memory. Inserting a translation writes the grids through named operations, while
 * background workers fill TranslationCache and propose statuses without recording operations. Find
 * and replace search the source grid and then the target grid on each page, wrapping through the
 * pages, and CreateEditor picks the editor subclass for a file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.ComponentModel;
using System.IO;
using System.Drawing;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.ControlsKit;
using TELTATRO.XmlKit;
using TELTATRO.XmlTextKit;
using TELTATRO.XmlEditorKit;
using TELTATRO.XmlTextApi;
using TELTATRO.GridViewEditorKit;
using TELTATRO.LingoTranslationMemoryInterfaceKit;
using TELTATRO.LingoProjectKit;
using TELTATRO.LingoDatabaseEditorKit;
using TELTATRO.LingoMdiEditorApi;
using TELTATRO.CatapultProjectKit;
using TELTATRO.XliffKit;
using TELTATRO.AlignFileEditorKit;
using TELTATRO.LingoControlsKit;
using TELTATRO.TextUtilitiesKit;

namespace TELTATRO.LingoEditorKit
{
	public abstract partial class LingoEditor : GridViewEditor, IUIUpdateConsumer, ISegmentManipulator, IFindAndReplaceable
	{
		/// <summary>
		/// Set only in Init by CreatePaneView. PaneView, the grid properties, Original and
		/// NewTranslation all read through it, so using any of them before Init throws a
		/// NullReferenceException.
		/// </summary>
		private BaseLingoEditorPaneView mLingoEditorPaneView;
		public abstract IEnumerable<ITranslationSuggestion> Translations { get; }

		protected abstract void LoadNodes();

		/// <summary>
		/// True while SelectSameRowsInOtherGrid changes the other grid. The SelectionChanged
		/// handlers this triggers then neither blank the boxes on an empty selection nor mirror the
		/// change back, which would bounce between the grids.
		/// </summary>
		internal bool InSelection { get; set; }

		/// <summary>
		/// Ctrl+G moves the focus between the target text box and the target grid. Return runs its
		/// accelerator command, except while a tool strip holds the focus.
		/// </summary>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			if (keyData == (Keys.G | Keys.Control))
			{
				// The focus goes to the grid if the box has it. Otherwise the box takes the focus
				// and the pane view highlights it.
				if (PaneView.TargetSegmentEditor.TextControl.BoxView.Focused)
				{
					PaneView.TargetSegmentTable.Focus();
				}
				else
				{
					PaneView.TargetSegmentEditor.TextControl.BoxView.Focus();
					PaneView.Highlight();
				}

				// Returning true marks the key as handled, so the base class never sees Ctrl+G.
				return true;
			}

			if (keyData == Keys.Return)
			{
				// A tool strip that contains the focus gets Return through the base handling, so
				// its own control still reacts to Enter.
				if (ToolStrips != null)
				{
					foreach (CustomToolStrip toolStrip in ToolStrips.Values)
					{
						if (toolStrip.ContainsFocus)
						{
							return base.ProcessCmdKey(ref msg, keyData);
						}
					}
				}

				// With no command bound to Return, true is still returned, so Return never reaches
				// the grid. Otherwise the result of CommandRouter.TryInvoke is returned.
				var command = LookupAccelerator(keyData);
				return command == null || CommandRouter.TryInvoke(this, this, command);
			}

			return base.ProcessCmdKey(ref msg, keyData);
		}

		/// <summary>
		/// No selected row blanks the source box, unless the change comes from mirroring. One row
		/// loads that row's source segment and its suggestions. Several rows disable the box and
		/// show a note. Any change made by the user is then mirrored to the target grid.
		/// </summary>
		protected virtual void SourceSegments_SelectionChanged(object sender, EventArgs e)
		{
			if (SourceSegmentTable.SelectedRows.Count == 0)
			{
				if (!InSelection)
				{
					Original = TokenizedString.Empty;
				}
			}
			else if (SourceSegmentTable.SelectedRows.Count == 1)
			{
				if (PaneView.SourceSegmentEditor.HasEmptyNote)
				{
					PaneView.SourceSegmentEditor.ResetEmptyNote();
				}

				PaneView.SourceSegmentEditor.Enabled = true;
				var rowIndex = SourceSegmentTable.SelectedRows[0].Index;
				try
				{
					// The counter is raised around the assignment and lowered in finally, so a
					// failed cast cannot leave grid operations disabled. Because it is a count,
					// nested disables stack.
					SourceSegmentTable.DisableOperations++;
					Original = (ITokenizedString)GetRowColumn(rowIndex, "Source", null);
				}
				finally
				{
					SourceSegmentTable.DisableOperations--;
				}

				// Runs after Original is set, so the suggestions belong to the newly selected
				// segment.
				PaneView.LoadSuggestions();
			}
			else if (!PaneView.SourceSegmentEditor.HasEmptyNote)
			{
				PaneView.SourceSegmentEditor.SetEmptyNote("(multiple rows selected)");
				PaneView.SourceSegmentEditor.Enabled = false;
			}

			if (InSelection)
			{
				return;
			}

			SelectSameRowsInOtherGrid(SourceSegmentTable, TargetSegmentTable);
		}

		/// <summary>
		/// Same rules as the source handler, applied to NewTranslation and the target box. It also
		/// scrolls the target grid until the row at SelectedRows[0] is displayed, including when
		/// several rows are selected.
		/// </summary>
		protected virtual void TargetSegments_SelectionChanged(object sender, EventArgs e)
		{
			if (TargetSegmentTable.SelectedRows.Count == 0)
			{
				if (!InSelection)
				{
					NewTranslation = TokenizedString.Empty;
				}
			}
			else
			{
				// Only SelectedRows[0] is read. With several rows selected it is used for
				// scrolling, not for loading text.
				var rowIndex = TargetSegmentTable.SelectedRows[0].Index;
				if (TargetSegmentTable.SelectedRows.Count == 1)
				{
					if (PaneView.TargetSegmentEditor.HasEmptyNote)
					{
						PaneView.TargetSegmentEditor.ResetEmptyNote();
					}

					PaneView.TargetSegmentEditor.Enabled = true;
					NewTranslation = (ITokenizedString)GetRowColumn(rowIndex, "Translation", null);
				}
				else if (!PaneView.TargetSegmentEditor.HasEmptyNote)
				{
					PaneView.TargetSegmentEditor.SetEmptyNote("(multiple rows selected)");
					PaneView.TargetSegmentEditor.Enabled = false;
				}

				// Scroll until the selected row is displayed.
				while (TargetSegmentTable.Visible && !TargetSegmentTable.Rows[rowIndex].Displayed)
				{
					try
					{
						// The grid scrolls one row at a time toward rowIndex until the row counts
						// as displayed. For example, with row 40 selected and row 10 shown first,
						// the first shown row rises 10, 11, 12 and so on. The loop stops at the
						// last row, on an out-of-range setter, or when the grid is hidden, because
						// rows of a hidden grid are never Displayed.
						if (TargetSegmentTable.FirstDisplayedScrollingRowIndex > rowIndex)
						{
							TargetSegmentTable.FirstDisplayedScrollingRowIndex--;
						}
						else if (TargetSegmentTable.RowCount - 1 == TargetSegmentTable.FirstDisplayedScrollingRowIndex)
						{
							break;
						}
						else
						{
							TargetSegmentTable.FirstDisplayedScrollingRowIndex++;
						}
					}
					catch (ArgumentOutOfRangeException)
					{
						break;
					}
				}
			}

			if (InSelection)
			{
				return;
			}

			SelectSameRowsInOtherGrid(TargetSegmentTable, SourceSegmentTable);
		}

		/// <summary>
		/// Compares the two selections by row index and changes only the rows that differ, so rows
		/// that already match raise no events. For example, from-grid {2,3} and to-grid {3,5}
		/// deselect 5 and select 2. Both grids are assumed to have the same row order.
		/// </summary>
		public void SelectSameRowsInOtherGrid(LingoGridViewPaneView fromGrid, LingoGridViewPaneView toGrid)
		{
			try
			{
				// Set before any row changes and reset in finally, so an exception cannot leave
				// mirroring switched off.
				InSelection = true;

				var toIndices = toGrid.SelectedRows.Cast<DataGridViewRow>().Select(x => x.Index);
				var fromIndices = fromGrid.SelectedRows.Cast<DataGridViewRow>().Select(x => x.Index);
				var toSelect = fromIndices.Except(toIndices);
				var toDeselect = toIndices.Except(fromIndices);

				foreach (var index in toDeselect)
				{
					toGrid.Rows[index].Selected = false;
				}

				foreach (var index in toSelect)
				{
					toGrid.Rows[index].Selected = true;
				}

				// Both grids are repainted, because selection colours in either grid may have
				// changed.
				fromGrid.Invalidate();
				toGrid.Invalidate();
			}
			finally
			{
				InSelection = false;
			}
		}

		/// <summary>
		/// Checks the command type in order and returns from the first handler that matches.
		/// Commands that match no handler, and undo or redo update queries, fall through to the
		/// base class at the end.
		/// </summary>
		public override bool OnCommand(CommandContext cc)
		{
			if (cc.Command is MenuTranslationStatusCommand)
			{
				return OnMenuTranslationStatusCommand(cc);
			}

			if (cc.Command is ViewToggleGridViewColorsCommand)
			{
				return OnViewToggleGridViewColorsCommand(cc);
			}

			if (cc.Command is NavigateFirstPageCommand)
			{
				return OnNavigateFirstPageCommand(cc);
			}

			if (cc.Command is NavigateLastPageCommand)
			{
				return OnNavigateLastPageCommand(cc);
			}

			if (cc.Command is NavigatePageCountCommand)
			{
				return OnNavigatePageCountCommand(cc);
			}

			if (cc.Command is NavigatePageIndexCommand)
			{
				return OnNavigatePageIndexCommand(cc);
			}

			if (cc.Command is NavigateNextPageCommand)
			{
				return OnNavigateNextPageCommand(cc);
			}

			if (cc.Command is NavigatePreviousPageCommand)
			{
				return OnNavigatePreviousPageCommand(cc);
			}

			if (cc.Command is EditJoinSegmentsCommand)
			{
				return OnEditJoinSegmentsCommand(cc);
			}

			if (cc.Command is EditSplitSegmentCommand)
			{
				return OnEditSplitSegmentCommand(cc);
			}

			// An undone or redone operation may have changed the selected row: the boxes show it again, as selecting it does.
			if ((cc.Command is EditUndoCommand || cc.Command is EditRedoCommand) && !cc.InUpdate && base.OnCommand(cc))
			{
				// Reached only after the base class ran the undo or redo and reported success.
				// During an update query the && stops before calling the base class, and the query
				// falls through to the final base call instead.
				SourceSegments_SelectionChanged(SourceSegmentTable, EventArgs.Empty);
				TargetSegments_SelectionChanged(TargetSegmentTable, EventArgs.Empty);
				return true;
			}

			if (cc.Command is ToolsSuggestStringsCommand || cc.Command is ToolsVerifyStringsCommand)
			{
				return OnTranslationMemoryStringsCommand(cc);
			}

			// The editor's own Upload buttons reach the pane view also when the focus is not in it.
			if ((cc.Command is ToolsUploadStringsCommand || cc.Command is ToolsUploadAllStringsCommand) && PaneView.OnCommand(cc))
			{
				return true;
			}

			return base.OnCommand(cc);
		}

		/// <summary>
		/// During an update query, the command is enabled when either grid has more than one row
		/// selected. When run, a single operation holds four changes: the target join, removal of
		/// the blank cells it leaves, and the same two for the source grid. Each removal is built
		/// from its join's CellsToDelete, so the join must be created first.
		/// </summary>
		protected virtual bool OnEditJoinSegmentsCommand(CommandContext cc)
		{
			if (cc.InUpdate)
			{
				cc.Enabled = TargetSegmentTable.SelectedRows.Count > 1 || SourceSegmentTable.SelectedRows.Count > 1;
				return true;
			}

			var op = StartOperation(cc.OperationName);

			var targetJoin = new JoinAlignFileEditorChange(TargetSegmentTable.SelectedCells);
			op.AddChange(targetJoin);
			var targetRemoveBlank = new RemoveBlankAlignFileEditorChange(targetJoin.CellsToDelete);
			op.AddChange(targetRemoveBlank);

			var sourceJoin = new JoinAlignFileEditorChange(SourceSegmentTable.SelectedCells);
			op.AddChange(sourceJoin);
			var sourceRemoveBlank = new RemoveBlankAlignFileEditorChange(sourceJoin.CellsToDelete);
			op.AddChange(sourceRemoveBlank);

			op.Run();
			return true;
		}

		/// <summary>
		/// Does nothing without a current file. Update queries disable the command for a bundled
		/// file and check the item whose code matches the file's current status. Running it stores
		/// the requested status in the project and saves the editor.
		/// </summary>
		protected virtual bool OnMenuTranslationStatusCommand(CommandContext cc)
		{
			if (CurrentUrl == null)
			{
				return true;
			}

			// A null argument falls back to the untranslated status. So the plain menu item
			// checks, and sets, untranslated.
			var requested = (FileTranslationStatus)cc.Argument ?? FileTranslationStatus.StatusWithCode("untranslated");
			var current = Project.GetTranslationStatus(CurrentUrl);

			if (cc.InUpdate)
			{
				cc.Enabled = current.Code != "bundled";
				cc.Checked = current.Code == requested.Code;
				cc.Value = current;

				// Items are built only when the command asks for them: one per entry of
				// TranslationProperties, keyed by status code and labelled with its value.
				if (cc.LoadNewItems)
				{
					var items = new DialogItemList();
					foreach (var kvp in TranslationPropertiesDialogPage.TranslationProperties)
					{
						items.Add(new DialogItem(FileTranslationStatus.StatusWithCode(kvp.Key), kvp.Value));
					}

					cc.Items = items;
				}

				return true;
			}

			Project.SetTranslationStatus(CurrentUrl, requested);
			this.Save();
			return true;
		}

		protected BaseLingoEditorPaneView PaneView
		{
			get { return mLingoEditorPaneView; }
		}

		public LingoProject Project { get; protected set; }

		public virtual string SourceLanguage
		{
			get { return Project.SourceLanguage; }
		}

		public virtual string TargetLanguage
		{
			get { return Project.Language; }
		}

		public LingoGridViewPaneView SourceSegmentTable
		{
			get { return PaneView.SourceSegmentTable; }
		}

		public LingoGridViewPaneView TargetSegmentTable
		{
			get { return PaneView.TargetSegmentTable; }
		}

		protected ITokenizedString NewTranslation
		{
			get { return PaneView.NewTranslation; }
			set { PaneView.NewTranslation = value; }
		}

		protected ITokenizedString Original
		{
			get { return PaneView.Original; }
			set { PaneView.Original = value; }
		}

		/// <summary>
		/// A suggestion whose Rank reaches this value is filled in automatically when its worker
		/// completes. For example, with a threshold of 90, rank 95 fills the row and marks it
		/// InPreview, while rank 80 marks it PreviewFuzzyMatch. Without a project the threshold is
		/// 100.
		/// </summary>
		protected int AcceptFuzzyThreshold
		{
			get { if (Project == null) { return 100; } return Project.AcceptFuzzyThreshold; }
		}

		/// <summary>
		/// Suggestions keyed by source segment, so lookups depend on ITokenizedString equality and
		/// hashing. Worker results are merged into it and DeleteTranslations removes entries from
		/// it.
		/// </summary>
		internal IDictionary<ITokenizedString, IList<ITranslationSuggestion>> TranslationCache { get; set; }

		public override string RegistryRoot
		{
			get { return "LingoEditor"; }
		}

		public override string TypeLabel
		{
			get { return "Translation Editor"; }
		}

		/// <summary>
		/// Lazily pairs each source row with the tokenized string in its Source cell Tag. The value
		/// is null when the Tag holds something else, and the row index is the display index.
		/// </summary>
		public virtual IEnumerable<KeyValuePair<DataGridViewRow, ITokenizedString>> SourceSegments
		{
			get { return SourceSegmentTable.Rows.Cast<DataGridViewRow>().Select(row => new KeyValuePair<DataGridViewRow, ITokenizedString>(row, row.Cells["Source"].Tag as ITokenizedString)); }
		}

		public virtual IEnumerable<KeyValuePair<DataGridViewRow, ITokenizedString>> TargetSegments
		{
			get { return TargetSegmentTable.Rows.Cast<DataGridViewRow>().Select(row => new KeyValuePair<DataGridViewRow, ITokenizedString>(row, row.Cells["Translation"].Tag as ITokenizedString)); }
		}

		/// <summary>
		/// The project may be null here. OnOpened later takes it from the root editor's current
		/// project.
		/// </summary>
		public LingoEditor(LingoProject proj)
			: base()
		{
			Project = proj;
			EnableInfoBar = true;
			HelpSystemCSHID = "Translation_Editor";
			TranslationCache = new Dictionary<ITokenizedString, IList<ITranslationSuggestion>>();
		}

		protected override void InitInfoBar()
		{
			InfoBar.InfoText =
				"Note 1: Background colors: White=Not Translated; Gray=Translated/Accepted; Red=Match Exists From TM (darker the shade, higher the match percentage).\nNote 2: Although index keywords and concepts may appear in topics, they are not translated in those same files. For example, to translate all index keywords, open the Index.liindexmap file from the File List window pane.";
		}

		protected override void Dispose(bool disposing)
		{
			// UI updates are disabled and background workers aborted before the grids lose their
			// handlers and the pane view is disposed. The counter is not lowered again, because
			// the editor is going away.
			if (disposing)
			{
				DisableUIUpdates++;
				AbortBackgroundWorkers();
				if (SourceSegmentTable != null)
				{
					SourceSegmentTable.SelectionChanged -= new EventHandler(SourceSegments_SelectionChanged);
				}
				if (TargetSegmentTable != null)
				{
					TargetSegmentTable.SelectionChanged -= new EventHandler(TargetSegments_SelectionChanged);
				}
				if (PaneView != null)
				{
					PaneView.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Deletes the suggestions from translation memory, then removes each one from every cached
		/// list. A list that does not hold it is left unchanged.
		/// </summary>
		internal void DeleteTranslations(IEnumerable<ITranslationSuggestion> translations)
		{
			TranslationMemory.Delete(translations);
			foreach (var t in translations)
			{
				foreach (var segment in TranslationCache.Keys)
				{
					TranslationCache[segment].Remove(t);
				}
			}
		}

		/// <summary>
		/// Propagation to matching rows follows the project's AutoPropagateCurrent setting, and is
		/// off when there is no project.
		/// </summary>
		public Dictionary<int, SegmentStatus> InsertTranslation()
		{
			if (Project == null)
			{
				return InsertTranslation(false);
			}

			return InsertTranslation(Project.AutoPropagateCurrent);
		}

		/// <summary>
		/// Works only with exactly one row selected in each grid, and returns an empty map
		/// otherwise. It writes NewTranslation into the target row inside a "Translation"
		/// operation. It returns row index to status pairs, which the caller can pass to
		/// AcceptTranslation.
		/// </summary>
		public virtual Dictionary<int, SegmentStatus> InsertTranslation(bool propagate)
		{
			var updated = new Dictionary<int, SegmentStatus>();
			if (SourceSegmentTable.SelectedRows.Count != 1 || TargetSegmentTable.SelectedRows.Count != 1)
			{
				return updated;
			}

			var row = TargetSegmentTable.SelectedRows[0];
			var currentRow = row.Index;
			var translation = GetRowColumn(currentRow, "Translation", new PropertyPath()) as ITokenizedString;

			var op = StartOperation("Translation");

			// An unchanged translation adds no change to the operation.
			if (!NewTranslation.Equals(translation))
			{
				TargetSegmentTable.RunSetOperation(currentRow, "Translation", NewTranslation);
			}

			var status = (SegmentStatus)GetRowColumn(currentRow, "SegmentStatus", new PropertyPath());

			if ((status != SegmentStatus.AwaitingTranslation) && (status != SegmentStatus.AwaitingTranslation))
			{
				updated.Add(currentRow, SegmentStatus.AwaitingTranslation);
			}

			if (propagate)
			{
				// Propagation scans only the rows below the current one. A row qualifies when its
				// source equals the current source and its translation is still equal to that
				// source text. For example, if rows 5 and 12 both read "Save" and row 12's
				// translation is still "Save", then inserting at row 5 rewrites row 12 too. A row
				// 12 already holding other text is left alone.
				var original = SourceSegments.Where(o => o.Key.Index == currentRow).Select(o => o.Value).FirstOrDefault();

				var results =
					SourceSegments.Skip(row.Index + 1)
						.Where(kvp => kvp.Value.Equals(original))
						.Select(kvp => new { kvp, kvp.Key.Index })
						.Select(a => new { a, matchTrans = GetRowColumn(a.Index, "Translation", new PropertyPath()) as ITokenizedString })
						.Where(a => original.Equals(a.matchTrans))
						.Select(a => new { a, matchStatus = (SegmentStatus)GetRowColumn(a.a.kvp.Key.Index, "SegmentStatus", new PropertyPath()) })
						.Select(a => new { a.a.a.Index, a.a.matchTrans, Status = a.matchStatus });

				foreach (var r in results)
				{
					TargetSegmentTable.RunSetOperation(r.Index, "Translation", NewTranslation);

					// Propagated rows are reported as InPreview unless they are already
					// AwaitingTranslation or InPreview.
					if ((r.Status != SegmentStatus.AwaitingTranslation) && (r.Status != SegmentStatus.InPreview))
					{
						updated[r.Index] = SegmentStatus.InPreview;
					}
				}
			}
			// The insertion and every propagated write run together as the one "Translation"
			// operation.
			op.Run();

			return updated;
		}

		/// <summary>
		/// Applies a status map, such as the one from InsertTranslation, as one "Accept" operation.
		/// An empty map still starts and runs the operation.
		/// </summary>
		public virtual void AcceptTranslation(IEnumerable<KeyValuePair<int, SegmentStatus>> updated)
		{
			var op = StartOperation("Accept");
			foreach (var kvp in updated)
			{
				TargetSegmentTable.RunSetOperation(kvp.Key, "SegmentStatus", kvp.Value);
			}

			op.Run();
		}

		/// <summary>
		/// The status is given for a source index and is converted to the display index, which can
		/// differ once the grid is sorted, before the row is highlighted.
		/// </summary>
		protected virtual void SetSourceRowStatus(int sourceRow, SegmentStatus status)
		{
			var displayRowIndex = TargetSegmentTable.SourceIndex2DisplayIndex(sourceRow);

			PaneView.HighlightRowStatus(displayRowIndex, status);
		}

		/// <summary>
		/// Items appear on the strip in the order they are added. The termbase upload button and
		/// its separator are added only when termbases are supported.
		/// </summary>
		protected override void BuildStandardToolStripItems(ToolStrip strip)
		{
			if (!CanUseMenuStrip && (TypeLabel != null))
			{
				Command.AddLabelTo(strip, TypeLabel);
				Command.AddSeparatorTo(strip);
			}

			if (EnableInfoBar)
			{
				new ViewToggleShowInfoBarCommand().AddTo(this, strip);
				Command.AddSeparatorTo(strip);
			}

			new ToolsUploadStringsCommand().AddTo(this, strip);
			new ToolsUploadAllStringsCommand().AddTo(this, strip);
			if (SupportsTermbase)
			{
				new ToolsUploadTermbaseTermCommand().AddTo(this, strip);
				Command.AddSeparatorTo(strip);
			}

			new MenuTranslationStatusCommand().AddTo(this, strip);
			new ViewToggleShowSpaceCommand().AddTo(this, strip);

			Command.AddSeparatorTo(strip);

			new NavigateFirstPageCommand().AddTo(this, strip);
			new NavigatePreviousPageCommand().AddTo(this, strip);
			new NavigateNextPageCommand().AddTo(this, strip);
			new NavigateLastPageCommand().AddTo(this, strip);
			Command.AddSeparatorTo(strip);

			new NavigatePageIndexCommand().AddTo(this, strip);
			new NavigatePageCountCommand().AddTo(this, strip);
		}

		protected override IPaneView NewPaneView(Pane pane)
		{
			// The main pane reuses the pane view built in Init instead of creating a new one.
			if (pane.Name == "_MainView")
			{
				return PaneView;
			}

			return base.NewPaneView(pane);
		}

		/// <summary>
		/// Worker editors skip controllers, tool strips, menus, settings, context menus and event
		/// wiring, but still get a pane view and a GridView. Non-worker editors attach their
		/// handlers here, and Dispose detaches the selection handlers.
		/// </summary>
		public override void Init()
		{
			// Offset and PageCount divide by this value. For example, 250 segments give 3 pages,
			// and page 2 starts at row 200.
			RowsPerPage = 100;
			if (!IsWorker)
			{
				if (SupportsTranslationMemory)
				{
					LoadLingoAdminController();
				}

				if (SupportsTermbase)
				{
					LoadTermbaseAdminController();
				}

				if (SupportsHyphenation)
				{
					LoadHyphenationController();
				}

				BuildDocks();
				BuildInfoBar();
				BuildStatusBar();
				BuildToolStrips();
				BuildMenu();
				BuildAcceleratorTable();
				if (!SkipLoadSettings)
				{
					LoadSettings();
					LoadSizeSettings();
				}
				if (CanUseNotifyIcon && !Modal && TopLevel)
				{
					BuildNotifyIcon();
				}
				ReloadToolStrips();
			}

			// From here on, PaneView and the properties that read through it can be used.
			mLingoEditorPaneView = CreatePaneView();
			PaneView.Dock = DockStyle.Fill;
			PaneView.Visible = true;
			PaneView.Init(this);
			if (!CanUsePanes)
			{
				// Child index 0 is the top of the z-order, which WinForms docks last. So the
				// Fill-docked view takes the space left by the other docked controls.
				EditorBody.Controls.Add(PaneView);
				EditorBody.Controls.SetChildIndex(PaneView, 0);
			}

			SuspendLayout();
			// The base grid editor's row handling, such as SpawnNewRow and RowCount, then works on
			// the target grid.
			GridView = PaneView.TargetSegmentTable;
			if (!IsWorker)
			{
				// One context menu is shared by the pane view and both grids.
				PaneView.ContextMenuStrip = Command.NewContextMenuStrip(this);
				BuildContextMenu(PaneView.ContextMenuStrip);

				SourceSegmentTable.ContextMenuStrip = PaneView.ContextMenuStrip;
				TargetSegmentTable.ContextMenuStrip = PaneView.ContextMenuStrip;

				TargetSegmentTable.SelectionChanged += new EventHandler(TargetSegments_SelectionChanged);
				SourceSegmentTable.SelectionChanged += new EventHandler(SourceSegments_SelectionChanged);

				SourceSegmentTable.Click += new EventHandler(SourceSegmentTable_Click);
				TargetSegmentTable.Click += new EventHandler(TargetSegmentTable_Click);
				PaneView.SourceSegmentEditor.Click += new EventHandler(SourceSegmentEditor_Click);
				PaneView.TargetSegmentEditor.Click += new EventHandler(TargetSegmentEditor_Click);
			}

			ResumeLayout();
			PostInitCapabilities();
		}

		/// <summary>
		/// Clicking a grid makes the next Find start in that grid, treated as the first grid on the
		/// page, with no start selection in either grid.
		/// </summary>
		private void SourceSegmentTable_Click(object sender, EventArgs e)
		{
			ClearCurrentFindSelection();
			CurrentFindGrid = SourceSegmentTable;
			InFirstFindGrid = true;
			SourceSegmentTable.FindAndReplaceStartSelection = null;
			TargetSegmentTable.FindAndReplaceStartSelection = null;
		}

		private void TargetSegmentTable_Click(object sender, EventArgs e)
		{
			ClearCurrentFindSelection();
			CurrentFindGrid = TargetSegmentTable;
			InFirstFindGrid = true;
			SourceSegmentTable.FindAndReplaceStartSelection = null;
			TargetSegmentTable.FindAndReplaceStartSelection = null;
		}

		/// <summary>
		/// Clicking an edit box makes that box, instead of the editor, the target of find and
		/// replace.
		/// </summary>
		private void SourceSegmentEditor_Click(object sender, EventArgs e)
		{
			FindAndReplacePaneViews.CurrentFindAndReplaceable = PaneView.SourceSegmentEditor.TextControl.BoxView;
		}

		private void TargetSegmentEditor_Click(object sender, EventArgs e)
		{
			FindAndReplacePaneViews.CurrentFindAndReplaceable = PaneView.TargetSegmentEditor.TextControl.BoxView;
		}

		protected override GridViewPaneView CreateGridView()
		{
			return PaneView.TargetSegmentTable;
		}

		protected virtual BaseLingoEditorPaneView CreatePaneView()
		{
			return new LingoEditorPaneView();
		}

		public virtual void InitiateUpdate()
		{
		}

		protected override void BuildContextMenu(ToolStrip strip)
		{
			new EditCopySourceCommand().AddTo(this, strip);
			new EditRetrieveTagCommand().AddTo(this, strip);
			new ToolsUploadTermbaseTermCommand().AddTo(this, strip);
			Command.AddSeparatorTo(strip);
			new ToolsUploadStringsCommand().AddTo(this, strip);
			new ToolsUploadAllStringsCommand().AddTo(this, strip);
		}

		/// <summary>
		/// Throws when no document is loaded. A file still marked "untranslated" that has unsaved
		/// changes is marked "in-progress" before the base class writes it.
		/// </summary>
		public override MemoryStream SaveToMemory(IUrl url)
		{
			if (Document == null)
			{
				throw new ApplicationException();
			}

			var status = Project.GetTranslationStatus(url);

			if (status.Code == "untranslated" && Modified > 0)
			{
				Project.SetTranslationStatus(url, FileTranslationStatus.StatusWithCode("in-progress"));
			}

			return base.SaveToMemory(url);
		}

		/// <summary>
		/// Returns the editor subclass for a file, checking OpenAs before the extension, with the
		/// first match winning. Null means the file gets no translation editor. Office documents
		/// opened as text get the XLIFF editor, and any other file opened as text gets none.
		/// </summary>
		public static Editor CreateEditor(IUrl url, LingoProject project)
		{
			if (url.HasExtensionIn(LingoProject.OfficeDocumentExtensionList) && (url.OpenAs == "text"))
			{
				return new LingoXliffEditor(project);
			}

			if (url.OpenAs == "text")
			{
				return null;
			}

			// An .xml file with no OpenAs returns null for an unknown type and the topic editor
			// for Target or Toc types. Other XML types fall through to the list below, where "xml"
			// selects the XLIFF editor.
			if (url.OpenAs == null && url.HasExtensionIn("xml"))
			{
				var xmlfiletype = XmlDocumentWrapper.GetFileType(url);
				if (xmlfiletype == KnownXmlFileType.None)
				{
					return null;
				}
				else if (xmlfiletype == KnownXmlFileType.Target || xmlfiletype == KnownXmlFileType.Toc)
				{
					return new LingoTopicEditor(project);
				}
			}

			var openAs = url.OpenAs;
			// && binds tighter than ||, so the OpenAs test is one whole alternative. Any of the
			// three extension lists alone also selects the topic editor.
			if (!string.IsNullOrEmpty(openAs) && new StringList(CatapultTopicFile.ExtensionList, ';').Contains(openAs) ||
               url.HasExtensionIn(CatapultTopicFile.ExtensionList) ||
               url.HasExtensionIn(CatapultSnippetFile.ExtensionList) ||
               url.HasExtensionIn(CatapultMasterPageFile.ExtensionList))
			{
				return new LingoTopicEditor(project);
			}

			// An OpenAs value not listed here falls through to the extension checks.
			if (!string.IsNullOrEmpty(openAs))
			{
				if (openAs == CatapultTargetFile.Extension ||
                    openAs == CatapultSkinFile.Extension ||
                    openAs == CatapultVariableSetFile.Extension ||
                    openAs == CatapultSearchFilterSetFile.Extension ||
                    openAs == CatapultTocFile.Extension ||
                    openAs == CatapultBrowseSequenceFile.Extension ||
                    openAs == CatapultGlossaryFile.Extension ||
                    openAs == CatapultAutoIndexFile.Extension ||
                    openAs == CatapultSynonymFile.Extension ||
                    openAs == CatapultIndexLinkFile.Extension || 
                    openAs == "mimov" ||
                    openAs == "mcnews" ||
					openAs == "mcdraw" ||
					openAs == "miprj" ||
                    openAs == "doc" ||
                    openAs == "docx" ||
					openAs == "rtf" ||
                    openAs == "resx" ||
                    openAs == "txt" ||
                    openAs == "ppt" ||
                    openAs == "pptx" ||
					openAs == CatapultCssFile.Extension ||
                    openAs == XliffFile.Extension ||
                    openAs == "mif" ||
                    openAs == "fm" ||
                    openAs == "book")
				{
					return new LingoXliffEditor(project);
				}
				else if (openAs == CatapultPageLayoutFile.Extension)
				{
					return new LingoPageLayoutEditor(project);
				}
			}

			if (url.HasExtensionIn(XliffFile.ExtensionList))
			{
				return new LingoXliffEditor(project);
			}

			if (url.HasExtensionIn(
					"txt;" +
					"resx;" +
					"flbrs;blbrs;" +
					"fltar;bltar;" +
					"flvar;blvar;" +
					"flsfs;blsfs;" +
					"fltoc;bltoc;" +
					"flbrs;blbrs;" +
					"flglo;blglo;" +
					"flaix;blaix;" +
							"miprj;" +
					"mimov;" +
					"doc;" +
					"docx;" +
					"xml;" +
					"rtf;" +
					"ppt;" +
					"pptx;" +
					"mif;" +
					"fm;" +
					"book") ||
				url.HasExtensionIn(CatapultAutoIndexFile.ExtensionList) ||
				url.HasExtensionIn(CatapultSynonymFile.ExtensionList) ||
				url.HasExtensionIn(CatapultIndexLinkFile.ExtensionList) ||
                url.HasExtensionIn(CatapultSkinFile.ExtensionList) ||
				url.HasExtensionIn(CatapultCssFile.ExtensionList))
			{
				return new LingoXliffEditor(project);
			}
			else if(url.HasExtensionIn(CatapultPageLayoutFile.ExtensionList))
			{
				return new LingoPageLayoutEditor(project);
			}
			else if (url.HasExtensionIn(LingoProject.ImageExtensionList) && FileSystem.Shared.GetFilePropertyFile(url).DoesFileExist())
			{
				if (project.LookupSegmentCount(url) == 0)
				{
					return null;
				}

				return new LingoPictureEditor(project);
			}
			else if (openAs == LingoIndexStringMap.Extension || url.HasExtensionIn(LingoIndexStringMap.ExtensionList))
			{
				return new LingoIndexEditor(project);
			}
			else if (openAs == LingoConceptStringMap.Extension || url.HasExtensionIn(LingoConceptStringMap.ExtensionList))
			{
				return new LingoConceptEditor(project);
			}

			return null;
		}

		/// <summary>
		/// Adds a sort-order column to each grid, visible only in the source grid. It also adds a
		/// read-only Source column that fills the width, an editable Translation column 100 pixels
		/// narrower than the grid, and a SegmentStatus column. Each column is added only if
		/// missing, so repeated calls keep existing columns.
		/// </summary>
		protected override void LoadColumns(GridViewPaneView view)
		{
			LoadSortOrderColumn(SourceSegmentTable, true);
			LoadSortOrderColumn(TargetSegmentTable, false);

			// One wrapping style, using the view's font, is shared by all three text columns.
			var cellStyle = new DataGridViewCellStyle();
			cellStyle.WrapMode = DataGridViewTriState.True;
			cellStyle.Font = view.DefaultCellStyle.Font;

			if (SourceSegmentTable.Columns["Source"] == null)
			{
				var column = new DataGridViewTextBoxColumn();
				column.DefaultCellStyle = cellStyle;
				column.HeaderText = XmlLanguageManager.Shared.GetName(SourceLanguage);
				column.Name = "Source";
				column.Resizable = DataGridViewTriState.True;
				column.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
				column.ReadOnly = true;
				column.SortMode = DataGridViewColumnSortMode.Automatic;
				SourceSegmentTable.SetSearchable(column, true);

				SourceSegmentTable.Columns.Add(column);
			}

			if (TargetSegmentTable.Columns["Translation"] == null)
			{
				var column = new DataGridViewTextBoxColumn();
				column.DefaultCellStyle = cellStyle;
				column.HeaderText = XmlLanguageManager.Shared.GetName(TargetLanguage);
				column.Width = TargetSegmentTable.Width - 100;
				column.Name = "Translation";
				column.Resizable = DataGridViewTriState.True;
				column.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
				column.SortMode = DataGridViewColumnSortMode.Automatic;
				TargetSegmentTable.SetSearchable(column, true);

				TargetSegmentTable.Columns.Add(column);
			}

			if (TargetSegmentTable.Columns["SegmentStatus"] == null)
			{
				var column = new DataGridViewTextBoxColumn();
				column.DefaultCellStyle = cellStyle;
				column.HeaderText = "Status";
				column.Name = "SegmentStatus";
				column.Width = 100;
				column.ValueType = typeof(SegmentStatus);
				column.Resizable = DataGridViewTriState.False;
				column.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
				column.SortMode = DataGridViewColumnSortMode.Automatic;
				TargetSegmentTable.SetSearchable(column, false);

				TargetSegmentTable.Columns.Add(column);
			}
		}

		/// <summary>
		/// Any diff status other than None marks the row Unknown. The display index is turned into
		/// a source index here, and SetSourceRowStatus turns it back.
		/// </summary>
		protected virtual void LoadDiff(XmlNode node, DataGridViewRow row)
		{
			XmlDiffStatus status = XmlNodeWrapper.GetDiffStatus(node);

			if (status != XmlDiffStatus.None)
			{
				var sourceRowIndex = TargetSegmentTable.DisplayIndex2SrcIndex(row.Index);
				SetSourceRowStatus(sourceRowIndex, SegmentStatus.Unknown);
			}
		}

		/// <summary>
		/// Adds the sort-order column hidden.
		/// </summary>
		protected void LoadSortOrderColumn(GridViewPaneView view)
		{
			LoadSortOrderColumn(view, false);
		}

		/// <summary>
		/// Adds a right-aligned integer SortOrder column, only once per grid. It is registered as a
		/// unique key column of the view before it is added.
		/// </summary>
		protected void LoadSortOrderColumn(GridViewPaneView view, bool visible)
		{
			var cellStyle = new DataGridViewCellStyle();
			cellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;

			if (view.Columns["SortOrder"] == null)
			{
				var column = new DataGridViewTextBoxColumn();
				column.DefaultCellStyle = cellStyle;
				column.HeaderText = "";
				column.Name = "SortOrder";
				column.Resizable = DataGridViewTriState.True;
				column.AutoSizeMode = DataGridViewAutoSizeColumnMode.NotSet;
				column.ReadOnly = true;
				column.Visible = visible;
				column.Width = 40;
				column.SortMode = DataGridViewColumnSortMode.Automatic;
				column.ValueType = typeof(int);
				view.SetSearchable(column, false);

				view.UniqueKeyColumns.Add(column.Name);
				view.Columns.Add(column);
			}
		}

		/// <summary>
		/// Starts one suggestion worker for the segment. Suggestions already cached for the segment
		/// are handed to the worker as its starting Results, and bw_RunWorkerCompleted merges its
		/// output back into the cache.
		/// </summary>
		protected void CacheSuggestions(int rowIndex, ITokenizedString segment)
		{
			var bw = new SuggestionBackgroundWorker(TranslationMemory, rowIndex, SourceLanguage, segment, TargetLanguage);
			bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);

			IList<ITranslationSuggestion> suggestions;
			if (TranslationCache.TryGetValue(segment, out suggestions))
			{
				bw.Results = suggestions;
			}

			StartBackgroundWorker(bw);
		}

		/// <summary>
		/// Does nothing without translation memory. Otherwise it starts one worker per source row,
		/// including rows whose segments are equal.
		/// </summary>
		protected void CacheSuggestions()
		{
			if (TranslationMemory == null)
			{
				return;
			}

			foreach (var kvp in SourceSegments)
			{
				var segment = kvp.Value;
				int rowIndex = kvp.Key.Index;

				CacheSuggestions(rowIndex, segment);
			}
		}

		protected SegmentStatus GetStatusRepresentation(SegmentStatus st)
		{
			return st;
		}

		/// <summary>
		/// Stops if the grid is gone or the worker's row index is past the rows now loaded. It
		/// merges the results into TranslationCache and may propose a status. It reloads the
		/// suggestions if that row is selected.
		/// </summary>
		private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (TargetSegmentTable == null)
			{
				return;
			}

			var bw = (SuggestionBackgroundWorker)sender;
			if (bw.RowIndex >= TargetSegmentTable.RowCount)
			{
				return;
			}

			var results = bw.Results;
			var currentStatus = (SegmentStatus)(GetRowColumn(bw.RowIndex, "SegmentStatus", new PropertyPath()) ?? SegmentStatus.Unknown);

			if (results != null)
			{
				if (TranslationCache.ContainsKey(bw.Segment))
				{
					// Union keeps the cached entries first and drops repeats by equality. So
					// results[0] below can be an older cached suggestion rather than the worker's
					// first result.
					results = TranslationCache[bw.Segment].Union(results).ToList();
				}

				TranslationCache[bw.Segment] = results;
			}

			// Only a stored Null status gets a proposal. An empty cell reads as Unknown and keeps
			// it.
			if (currentStatus == SegmentStatus.Null)
			{
				if (results != null && results.Count > 0)
				{
					var first = results[0];

					if (first.Rank >= AcceptFuzzyThreshold)
					{
						SetAcceptableTranslation(bw.RowIndex, first);
						SetProposedStatus(bw.RowIndex, SegmentStatus.InPreview);
					}
					else
					{
						SetProposedStatus(bw.RowIndex, SegmentStatus.PreviewFuzzyMatch);
					}
				}
				else
				{
					SetProposedStatus(bw.RowIndex, SegmentStatus.Unknown);
				}
			}

			if (TargetSegmentTable.Rows[bw.RowIndex].Selected)
			{
				PaneView.LoadSuggestions();
			}
		}

		/// <summary>
		/// Writes the suggestion's target segment only when it differs from the current
		/// translation. Operations are disabled, so no operation is recorded. The display text
		/// returned by SetRowColumn is stored at the row's Translation path.
		/// </summary>
		protected virtual void SetAcceptableTranslation(int rowIndex, ITranslationSuggestion suggestion)
		{
			if (!((ITokenizedString)GetRowColumn(rowIndex, "Translation", new PropertyPath())).Equals(suggestion.TargetSegment))
			{
				try
				{
					TargetSegmentTable.DisableOperations++;

					var fixup = SetRowColumn(rowIndex, "Translation", new PropertyPath(), suggestion.TargetSegment);
					TargetSegmentTable.SetPath(new PropertyPath("row", rowIndex, "attribute", "Translation"), fixup);
				}
				finally
				{
					TargetSegmentTable.DisableOperations--;
				}
			}
		}

		/// <summary>
		/// Leaves rows past the loaded count, rows AwaitingTranslation and rows already holding
		/// newStatus unchanged. Other rows are written with operations disabled, so no operation is
		/// recorded.
		/// </summary>
		protected virtual void SetProposedStatus(int rowIndex, SegmentStatus newStatus)
		{
			if (rowIndex >= TargetSegmentTable.RowCount)
			{
				return;
			}

			var currentStatus = (SegmentStatus)(GetRowColumn(rowIndex, "SegmentStatus", new PropertyPath()) ?? SegmentStatus.Unknown);

			if ((currentStatus != SegmentStatus.AwaitingTranslation) && (currentStatus != newStatus))
			{
				try
				{
					TargetSegmentTable.DisableOperations++;
					SetRowColumn(rowIndex, "SegmentStatus", new PropertyPath(), newStatus);
				}
				finally
				{
					TargetSegmentTable.DisableOperations--;
				}
			}
		}

		protected override void OnOpened()
		{
			if (Project == null)
			{
				// An editor built without a project takes the root editor's current project when
				// it opens.
				Project = (LingoProject)RootEditor.GetCurrentProject();
			}

			// Runs before the base handler, so Count and PageCount are set by then.
			InitCount();

			base.OnOpened();
		}

		protected override void OnEnter(EventArgs e)
		{
            FindAndReplacePaneViews.CurrentFindAndReplaceable = GetFindAndReplaceable();
			base.OnEnter(e);
		}

		protected override void OnClosed(EventArgs e)
		{
            FindAndReplacePaneViews.CurrentFindAndReplaceable =  null;
			base.OnClosed(e);
		}

		/// <summary>
		/// SortOrder holds the row's position in the whole file. For example, Offset 200 with 5
		/// rows in the grid gives 205.
		/// </summary>
		protected override DataGridViewRow SpawnNewRow()
		{
			var row = base.SpawnNewRow();
			row.Cells["SortOrder"].Value = Offset + GridView.RowCount;

			return row;
		}

		/// <summary>
		/// Points GridView at pv just long enough to spawn the row. finally restores the previous
		/// grid even if spawning throws.
		/// </summary>
		protected DataGridViewRow SpawnNewRow(GridViewPaneView pv)
		{
			var old = GridView;

			try
			{
				GridView = pv;

				return SpawnNewRow();
			}
			finally
			{
				GridView = old;
			}
		}

		/// <summary>
		/// Sorting both grids by SortOrder puts the rows back in file order, so equal indices line
		/// up across the grids.
		/// </summary>
		protected override void SortOnOpened()
		{
			SourceSegmentTable.Sort(SourceSegmentTable.Columns["SortOrder"], ListSortDirection.Ascending);
			TargetSegmentTable.Sort(TargetSegmentTable.Columns["SortOrder"], ListSortDirection.Ascending);
		}

		protected virtual void InitCount()
		{
			if (Project == null)
			{
				return;
			}

			// Count comes from the project's segment count for the current file and drives
			// PageCount.
			Count = Project.LookupSegmentCount(CurrentUrl);
		}

		public override string ComputeTitleFile()
		{
			return Project.GetDisplayName(CurrentUrl);
		}

		public override void SetColumn(XmlNode root, string attribute, string value)
		{
			base.SetColumn(root, attribute, value);
		}

		/// <summary>
		/// The real status or tokenized string is kept in the cell's Tag, and the return value is
		/// what the grid displays. A null status becomes Unknown. A plain string is wrapped in a
		/// TokenizedString, and its display text is returned without trailing whitespace.
		/// </summary>
		protected override object SetRowColumn(int index, string attribute, PropertyPath rootpath, object value)
		{
			if (attribute == "SegmentStatus")
			{
				var status = (SegmentStatus)(value ?? SegmentStatus.Unknown);
				TargetSegmentTable[attribute, index].Value = status;
				TargetSegmentTable[attribute, index].Tag = status;

				return GetStatusRepresentation(status);
			}

			if (attribute == "Translation")
			{
				ITokenizedString translation;
				if (value is ITokenizedString)
				{
					translation = value as ITokenizedString;
				}
				else
				{
					translation = new TokenizedString(value as string);
				}

				TargetSegmentTable[attribute, index].Tag = translation;
				return translation.DisplayString.TrimEnd();
			}

			return base.SetRowColumn(index, attribute, rootpath, value);
		}

		public override object GetColumn(XmlNode root, string attribute)
		{
			return base.GetColumn(root, attribute);
		}

		/// <summary>
		/// Reads the Tag that SetRowColumn stored. A missing Tag reads as the empty string or as
		/// Unknown. Source comes from the source grid and the other two from the target grid.
		/// </summary>
		protected override object GetRowColumn(int index, string attribute, PropertyPath rootpath)
		{
			if (attribute == "Source")
			{
				return (SourceSegmentTable[attribute, index].Tag as ITokenizedString) ?? TokenizedString.Empty;
			}

			if (attribute == "Translation")
			{
				return TargetSegmentTable[attribute, index].Tag as ITokenizedString ?? TokenizedString.Empty;
			}

			if (attribute == "SegmentStatus")
			{
				return (SegmentStatus)(TargetSegmentTable[attribute, index].Tag ?? SegmentStatus.Unknown);
			}

			return base.GetRowColumn(index, attribute, rootpath);
		}

		public override object GetDisplayColumn(XmlNode root, string attribute)
		{
			return base.GetDisplayColumn(root, attribute);
		}

		/// <summary>
		/// Both counts are reset first, so the result counts stay 0 when there is no database
		/// wrapper.
		/// </summary>
		protected override void Search()
		{
			SearchResultFullCount = 0;
			SearchResultCount = 0;

			if (DatabaseWrapper != null)
			{
				// The filter comes from the registry and defaults to "*".
				var filter = Registry.GetString("Filter", "*");

				DatabaseDocument = DatabaseWrapper.Search(filter);
				SearchResultCount = DatabaseWrapper.LastFullCount;
			}
		}

		/// <summary>
		/// Opens the file and runs FindAll on both grids for every page. Page 0 is searched even
		/// when PageCount is 0. FindingInFiles is set on both grids and reset in finally.
		/// </summary>
		public override void FindInFile(TELTATRO.CoreKit.Url url, FindAndReplaceContext context)
		{
			Open(url);
            try
            {
                SourceSegmentTable.FindingInFiles = true;
                TargetSegmentTable.FindingInFiles = true;

                // Every page is searched; a hit names its row in the whole file.
                for (int page = 0; page == 0 || page < PageCount; page++)
                {
                    if (page != CurrentPage)
                    {
                        GoToPage(page);
                    }
                    SourceSegmentTable.FindAll(url, context);
                    TargetSegmentTable.FindAll(url, context);
                    foreach (FindSelection hit in SourceSegmentTable.FindResults.Concat(TargetSegmentTable.FindResults))
                    {
                        // Turns each hit's page row into a file row. For example, row 7 on page 2
                        // with 100 rows per page becomes 207.
                        hit.NodeRange.FromPath[1] += Offset;
                    }
                }
            }
            finally
            {
                SourceSegmentTable.FindingInFiles = false;
                TargetSegmentTable.FindingInFiles = false;
            }
		}

        /// <summary>
        /// Selects a find hit. FromPath[0] selects the grid, with 1 for source and 2 for target,
        /// and FromPath[1] holds the hit's row in the whole file.
        /// </summary>
        protected override void SelectFromUrl(IUrl url)
        {
            if (url.Tag is FindSelection)
            {
                var findSelection = url.Tag as FindSelection;
                int grid = findSelection.NodeRange.FromPath[0];
                GridViewPaneView tableView = null;

                if (grid == 1)
                    tableView = SourceSegmentTable;
                else if (grid == 2)
                    tableView = TargetSegmentTable;

                // The hit's row counts in the whole file: its page is shown, and the row found on it.
                int page = findSelection.NodeRange.FromPath[1] / RowsPerPage;
                // For example, row 207 is on page 207 / 100 = 2. If the user cancels at the
                // unsaved-changes prompt, nothing is selected.
                if (page != CurrentPage)
                {
                    if (!ShouldNavigateAfterCheckChanges())
                    {
                        return;
                    }
                    GoToPage(page);
                }
                // The hit is cloned before Offset is subtracted, so the stored result keeps its
                // file row. 207 - 200 selects row 7 on the page.
                findSelection = findSelection.Clone();
                findSelection.NodeRange.FromPath[1] -= Offset;

                DataGridViewCell cell = tableView.CellFromSelection(findSelection);
                tableView.HighlightFindSelection(cell, findSelection);
            }
            else
                base.SelectFromUrl(url);
        }

        #region IFindAndReplaceable Members


        /// <summary>
        /// Stores a copy of the hit. The hit may be replaced only if the current grid's segment box
        /// is not read-only. Setting a non-null value therefore needs CurrentFindGrid.
        /// </summary>
        private FindSelection CurrentFindSelection
        {
            get { return mCurrentFindSelection; }
            set
            {
                if (value == null)
                {
                    mCurrentFindSelection = null;
                    return;
                }

                mCurrentFindSelection = value.Clone();
                mCurrentFindSelection.CanReplace = !CurrentFindGrid.SelectedSegmentControl.BoxView.ReadOnly;
            }
        }

        public override IFindAndReplaceable GetFindAndReplaceable()
        {
            return this;
        }
        /// <summary>
        /// The grid being searched. Null makes the next page search start at the source grid.
        /// </summary>
        private LingoGridViewPaneView CurrentFindGrid { get; set; }
        /// <summary>
        /// True while the first grid is searched on this page, which allows one switch to the other
        /// grid.
        /// </summary>
        private bool InFirstFindGrid { get; set; }

        public void SwapCurrentFindGrids()
        {
            if (CurrentFindGrid == SourceSegmentTable)
            {
                CurrentFindGrid = TargetSegmentTable;
            }
            else
            {
                CurrentFindGrid = SourceSegmentTable;
            }
        }

        private FindSelection mCurrentFindSelection;
        public void ClearCurrentFindSelection()
        {
            this.CurrentFindSelection = null;
            SourceSegmentTable.ClearCurrentFindSelection();
            TargetSegmentTable.ClearCurrentFindSelection();
        }

        /// <summary>
        /// No other searchable follows this editor: the getter returns null and the setter ignores
        /// its value.
        /// </summary>
        public IFindAndReplaceable NextFindAndReplaceable
        {
            get
            {
                return null;
            }
            set
            {

            }
        }

        public FindSelection GetCurrentFindSelection()
        {
            return CurrentFindSelection;
        }
        /// <summary>
        /// Both stay null between searches. The first Find sets them to the shown page, and they
        /// are reset after a full round without a hit.
        /// </summary>
        private int? StartingFindPage { get; set; }
        private int? CurrentFindPage { get; set; }

        public FindSelection Find(FindAndReplaceContext fc)
        {
            if (StartingFindPage == null)
            {
                StartingFindPage = this.CurrentPage;
                CurrentFindPage = this.CurrentPage;
            }

            // Find the selection in the current page.
            FindSelection findSelection = FindNextInCurrentPage(fc);
            if (findSelection != null)
            {
                return this.CurrentFindSelection;
            }

            // If the selection wasn't found on the current page,
            // go to the next page in the editor.
            CurrentFindPage = (CurrentFindPage.Value + 1) % Math.Max(PageCount, 1);
            // Pages are visited in a wrapping order until the start page comes round again. For
            // example, with 3 pages and a start on page 1, pages 2 and 0 are searched. With 1
            // page, (0+1) % 1 is 0, so the loop is skipped.
            while (CurrentFindPage != StartingFindPage)
            {
                // If the user specifies not to navigate to the next page,
                // return back to the original selection.
                if (!this.ShouldNavigateAfterCheckChanges())
                {
                    // If the user cancels at the unsaved-changes prompt, the current selection is
                    // returned without moving to another page.
                    return CurrentFindSelection;
                }

                // Navigate to the next page in the editor, load the data
                // for this page and continue searching.
                this.GoToPage(CurrentFindPage.Value);
                // The previous grid's selection belongs to the old page, so the search restarts at
                // the source grid.
                CurrentFindGrid = null;
                findSelection = FindNextInCurrentPage(fc);
                if (findSelection != null)
                {
                    return CurrentFindSelection;
                }

                CurrentFindPage = (CurrentFindPage + 1) % PageCount;
            }

            // Reset find settings.
            StartingFindPage = null;
            CurrentFindPage = null;
            return CurrentFindSelection;
        }

        /// <summary>
        /// Tries, in order, the next hit inside the current segment box, the current grid, and then
        /// the other grid once. InFirstFindGrid becomes false before the recursive call, so the
        /// recursion goes at most one level. For example, if the source grid has no further hit,
        /// the target grid is searched. If it has none either, the result is null.
        /// </summary>
        private FindSelection FindNextInCurrentPage(FindAndReplaceContext fc)
        {
            // A segment can hold the phrase more than once: the box of the segment found last
            // finds its next hit before the grid moves on to the next segment.
            if (CurrentFindGrid != null && CurrentFindGrid.GetCurrentFindSelection() != null
                && CurrentFindGrid.SelectedSegmentControl.BoxView.Find(fc) != null)
            {
                return CurrentFindSelection;
            }

            // Set the editor control if it's not already set.
            if (CurrentFindGrid == null)
            {
                CurrentFindGrid = SourceSegmentTable;
                InFirstFindGrid = true;
            }
            FindSelection findSelection = CurrentFindGrid.Find(fc);

            // If no find was found, switch to the other editor control and
            // search that one for the find string.
            if (findSelection == null && InFirstFindGrid)
            {
                SwapCurrentFindGrids();
                InFirstFindGrid = false;
                return FindNextInCurrentPage(fc);
            }

            // If a selection is found, actually highlight the find string
            // in the control.
            if (findSelection != null)
            {
                CurrentFindGrid.SelectedSegmentControl.BoxView.Find(fc);
            }

            // Goes through the setter, which copies the hit and sets CanReplace. A null value
            // clears it.
            CurrentFindSelection = findSelection;
            return CurrentFindSelection;
        }

        /// <summary>
        /// Replaces inside the current grid's segment box as a named operation, so CurrentFindGrid
        /// must have been set by an earlier Find.
        /// </summary>
        public void Replace(FindAndReplaceContext fc)
        {
            var op = this.StartOperation(string.Format("Replace \"{0}\"", fc.Phrase));

            CurrentFindGrid.SelectedSegmentControl.BoxView.Replace(fc);

            // Just for good measure, let's clear the selection
            // after a replace.
            CurrentFindGrid.ClearCurrentFindSelection();

            op.TryRunWithUI();
        }

        /// <summary>
        /// The current page is always replaced as one undoable operation. With more than one page,
        /// the user chooses between all pages, this page only, or cancelling, which returns 0.
        /// During find in files, all pages are replaced without asking. Returns the number of
        /// replacements over every page visited.
        /// </summary>
        public int ReplaceAll(FindAndReplaceContext fc)
        {
            bool doAll = false;
            if (PageCount > 1)
            {
                if (fc.FindingInFiles)
                {
                    doAll = true;
                }
                else
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine("There are multiple pages in the editor. If you want to "
                        + "replace all occurences in every page, the file will be automatically "
                        + "saved after they are replaced and you will not be able to undo the "
                        + "changes.");

                    sb.AppendLine();
                    sb.AppendLine("Select 'Yes' to replace all occurences in all pages.");
                    sb.AppendLine("Select 'No' to replace all occurences in the current page only.");
                    sb.AppendLine("Otherwise select 'Cancel'.");

                    string message = sb.ToString();
                    DialogResult res = this.UA.ConfirmYesNoCancel(message);
                    if (res == DialogResult.Cancel)
                    {
                        return 0;
                    }
                    else if (res == DialogResult.Yes)
                    {
                        doAll = true;
                    }
                }
            }

            int totalReplaced = 0;
            // The old find selection is cleared so that no stale hit outlives the replace.
            this.ClearCurrentFindSelection();
            var op = this.StartOperation(string.Format("Replace All \"{0}\"", fc.Phrase));
            totalReplaced += SourceSegmentTable.ReplaceAll(fc);
            totalReplaced += TargetSegmentTable.ReplaceAll(fc);
            op.TryRunWithUI();

            // Replace in all pages if the user wants
            // to be irresponsible.
            if (doAll)
            {
                // For example, with 3 pages and a start on page 2, pages 0 and 1 are visited next.
                int startPage = CurrentPage;
                int currentPage = (startPage + 1) % PageCount;

                // Save the pages as we go along.
                int totalReplacedInEditor = totalReplaced;
                while (currentPage != startPage)
                {
                    // GoToPage clears the operation history and calls LoadData for the new page,
                    // so a page with replacements is saved first. A failed save stops the walk.
                    if (totalReplacedInEditor > 0 && !this.Save())
                    {
                        break;
                    }

                    // Go to the next page, reloading its data at this time.
                    this.GoToPage(currentPage);

                    // Fix references to the previous page so that the
                    // view is using the grids on this page.
                    CurrentFindGrid = null;

                    // Now replace everything in place.
                    totalReplacedInEditor = 0;
                    totalReplacedInEditor += SourceSegmentTable.ReplaceAll(fc);
                    totalReplacedInEditor += TargetSegmentTable.ReplaceAll(fc);

                    totalReplaced += totalReplacedInEditor;

                    // Increment to the next page, wrapping around.
                    currentPage = (currentPage + 1) % PageCount;
                }

                // The last page visited is saved too, as the prompt promises.
                if (totalReplacedInEditor > 0)
                {
                    // The last page visited has no next GoToPage, so it is saved here if anything
                    // was replaced on it.
                    this.Save();
                }
            }
            return totalReplaced;
        }

        public void SetStartFindSelection()
        {
            this.CurrentFindSelection = null;
        }
        #endregion

        /// <summary>
        /// Total number of segments in the file, taken from the project by InitCount.
        /// </summary>
        protected virtual int Count { get; set; }

        public int RowsPerPage { get; protected set; }
        /// <summary>
        /// The file row of the current page's first row. Page 3 with 100 rows per page gives 300.
        /// </summary>
        public int Offset { get { return CurrentPage * RowsPerPage; } }
        /// <summary>
        /// Decimal division rounded up. 250 segments give 3 pages, 200 give 2, and 0 give 0.
        /// </summary>
        public int PageCount { get { return (int)Math.Ceiling((decimal)Count / (decimal)RowsPerPage); } }
        /// <summary>
        /// The zero-based page shown.
        /// </summary>
        public int CurrentPage { get; protected set; }

		/// <summary>
		/// Update queries enable this command only when the pane is visible and the editor is past
		/// page 0. When run, unsaved changes are settled first, and cancelling or a failed save
		/// marks the command Aborted.
		/// </summary>
		protected bool OnNavigateFirstPageCommand(CommandContext cc)
		{
			if (cc.InUpdate)
			{
				cc.Enabled = (PaneView.Visible) ? (this.CurrentPage > 0) : (false);
				return true;
			}

			if (!ShouldNavigateAfterCheckChanges())
			{
				cc.Aborted = true;
				return true;
			}

			GoToPage(0);
			return true;
		}

		/// <summary>
		/// Enabled only when the pane is visible and the editor is before the last page. Unsaved
		/// changes are settled first, as for the first page.
		/// </summary>
		protected bool OnNavigateLastPageCommand(CommandContext cc)
		{
			if (cc.InUpdate)
			{
				cc.Enabled = (PaneView.Visible) ? (this.CurrentPage < (this.PageCount - 1)) : (false);
				return true;
			}

			if (!ShouldNavigateAfterCheckChanges())
			{
				cc.Aborted = true;
				return true;
			}

			GoToPage(this.PageCount - 1);
			return true;
		}

		/// <summary>
		/// The number box shows pages counted from 1, running from 1 to PageCount, or 0 to 0 while
		/// the command is disabled.
		/// </summary>
		protected bool OnNavigatePageIndexCommand(CommandContext cc)
		{
			if (cc.InUpdate)
			{
				var inud = cc.Sender as INumericUpDown;

				cc.Enabled = (PaneView.Visible) ? (this.PageCount > 0) : (false);
				if (inud != null)
				{
					if (cc.Enabled)
					{
						if (this.PageCount > 0)
						{
							cc.Value = this.CurrentPage + 1;
						}

						inud.Minimum = 1;
						inud.Maximum = this.PageCount;
					}
					else
					{
						inud.Minimum = 0;
						inud.Maximum = 0;
					}
				}
				return true;
			}

			if (!ShouldNavigateAfterCheckChanges())
			{
				cc.Aborted = true;
				return true;
			}

			// An argument that is missing or not an integer reads as 0 and marks the command
			// Failed. With 3 pages, 3 goes to zero-based page 2 and 4 fails.
			var pageNumber = TELTATRO.CoreKit.Value.GetIntValue(cc.Argument, 0);
			if ((pageNumber == 0) || (pageNumber > this.PageCount))
			{
				cc.Failed = true;
				return true;
			}

			GoToPage(pageNumber - 1);
			return true;
		}

        /// <summary>
        /// Workers are aborted because their row indices refer to the page being left. CurrentPage
        /// is set before LoadData so that Offset matches the new page.
        /// </summary>
        protected virtual void GoToPage(int page)
        {
            this.AbortBackgroundWorkers();
            // Undo steps refer to them too, and are dropped.
            this.OperationManager.Clear();
            this.mRemovedRows.Clear();
            this.CurrentPage = page;
            this.LoadData();
            this.UpdateUI();

			// Selecting the first row of each grid raises the selection handlers, which load that
			// row into the boxes.
			if (SourceSegmentTable.Rows.Count > 0)
			{
				SourceSegmentTable.Rows[0].Selected = true;
			}

			if (TargetSegmentTable.Rows.Count > 0)
            {
				TargetSegmentTable.Rows[0].Selected = true;
            }
        }

		/// <summary>
		/// Update queries show the caption "of 3" for three pages. Running the command does nothing
		/// and returns true.
		/// </summary>
		protected bool OnNavigatePageCountCommand(CommandContext cc)
		{
			if (cc.InUpdate)
			{
				cc.Enabled = PaneView.Visible;
				cc.Caption = string.Format("of {0}", this.PageCount);
			}

			return true;
		}

		/// <summary>
		/// Enabled only when the pane is visible and the editor is past page 0.
		/// </summary>
		protected bool OnNavigatePreviousPageCommand(CommandContext cc)
		{
			if (cc.InUpdate)
			{
				cc.Enabled = (PaneView.Visible) ? (this.CurrentPage > 0) : (false);
				return true;
			}

			if (!ShouldNavigateAfterCheckChanges())
			{
				cc.Aborted = true;
				return true;
			}

			GoToPage(this.CurrentPage - 1);
			return true;
		}

		/// <summary>
		/// Enabled only when the pane is visible and the editor is before the last page.
		/// </summary>
		protected bool OnNavigateNextPageCommand(CommandContext cc)
		{
			if (cc.InUpdate)
			{
				cc.Enabled = (PaneView.Visible) ? (this.CurrentPage < (this.PageCount - 1)) : (false);
				return true;
			}

			if (!ShouldNavigateAfterCheckChanges())
			{
				cc.Aborted = true;
				return true;
			}

			GoToPage(this.CurrentPage + 1);
			return true;
		}

        /// <summary>
        /// With no modifications it returns true without asking. Otherwise Cancel returns false,
        /// Yes saves and returns false if the save fails, and No sets Modified to 0 and lets
        /// navigation go ahead.
        /// </summary>
        private bool ShouldNavigateAfterCheckChanges()
        {
            if (this.OperationManager.Owner.Modified != 0)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("You need to save or discard changes before navigating away from the current page.");
                sb.AppendLine("Select 'Yes' to save changes to database and proceed to the page.");
                sb.AppendLine("Select 'No' to discard changes and proceed to the page.");
                UA.Format(sb.ToString());

                DialogResult result = this.UA.ConfirmYesNoCancel();
                if (result == DialogResult.Cancel)
                {
                    return false;
                }
                else if (result == DialogResult.Yes)
                {
                    if (!this.Save())
                    {
                        return false;
                    }
                }
                else if (result == DialogResult.No)
                {
                    this.Modified = 0;
                }
            }

            return true;
        }
    }
}
