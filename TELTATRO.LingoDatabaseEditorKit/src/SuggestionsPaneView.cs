/*
 * Mirrors the segment selected in a translation view: the pane shows its source and an editable
 * translation in two XML text editors, plus a table of translation-memory suggestions.
 * InitiateUpdate walks up from the focused control to an ILingoTranslationView and records it and
 * its selection in LastView and LastViewSelection. LoadData then pulls source and translation from
 * that view and asks TranslationMemory.Suggest for matches. Commands routed through OnCommand let
 * the user take a suggestion, copy tags, write the edited translation back into the view, upload
 * it to the translation memory and step to neighbouring segments. NewTranslation is cached and
 * re-parsed from the editor whenever TranslatedXml.Modified is nonzero, so code that writes the
 * translation sets Modified back to 0.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using TELTATRO.CoreKit;
using TELTATRO.AppKit;
using TELTATRO.XmlKit;
using TELTATRO.XmlTextKit;
using TELTATRO.XmlTextApi;
using TELTATRO.XmlEditorKit;
using TELTATRO.LingoProjectKit;
using TELTATRO.LingoTranslationMemoryInterfaceKit;
using TELTATRO.LingoMdiEditorApi;
using TELTATRO.LingoTermbaseKit;
using TELTATRO.TextUtilitiesKit;
using TELTATRO.LingoEditorKit;
using System.Drawing;

namespace TELTATRO.LingoDatabaseEditorKit
{
	/// <summary>
	/// The selected-text provider members (SelectedTokenizedString, WholeSegmentText,
	/// SetWholeSegment, ReadOnly) all read or write NewTranslation, so other tools work on the
	/// pane's translation editor.
	/// </summary>
	public class SuggestionsPaneView: PaneView, IUIUpdateConsumer, IEditorWillCloseConsumer, ITokenizedSelectedTextProvider, ISelectedTextProvider
	{
		/// <summary>
		/// Divisor for WarningCount in ReportTagMismatch, so the mismatch dialog appears on
		/// mismatches 1, 6, 11 and so on.
		/// </summary>
		private readonly int kMaxWarningCount = 5;

		SuggestionsDataGridView mTable;
		Label mTableLabel;
		CustomSplitContainer mOuterSplitter;
		CustomSplitContainer mXmlControlSplitter;
		CustomToolStrip mToolstrip;
		/// <summary>
		/// Cache behind NewTranslation; it is only trusted while TranslatedXml.Modified is 0.
		/// </summary>
		ITokenizedString mNewTranslation;
		/// <summary>
		/// Compared with Project in InitiateUpdate and read by HasLoadedProject.
		/// </summary>
		LingoProject mLastProject;
		ILingoTranslationView mLastView;
		/// <summary>
		/// Built lazily by ReferenceUrl and cleared whenever LastView changes.
		/// </summary>
		IUrl mReferenceUrl;

		/// <summary>
		/// Each handler is called twice per command: once with cc.InUpdate set, to fill in Enabled
		/// or Checked, and once to run. A command type that matches none of these goes to the base
		/// class.
		/// </summary>
		public override bool OnCommand(CommandContext cc)
		{
			if (cc.Command is EditInsertTranslationCommand) return OnEditInsertTranslationCommand(cc);
			if (cc.Command is ViewOpenSuggestionsPaneCommand) return OnViewOpenSuggestionsPaneCommand(cc);
			if (cc.Command is EditInsertTranslationMoveDownCommand) return OnEditInsertTranslationMoveDownCommand(cc);
			if (cc.Command is EditInsertTranslationMoveUpCommand) return OnEditInsertTranslationMoveUpCommand(cc);
			if (cc.Command is ToolsUploadStringsCommand) return OnToolsUploadStringsCommand(cc);
			if (cc.Command is EditRetrieveSuggestionCommand) return OnEditRetrieveSuggestionCommand(cc);
			if (cc.Command is EditRetrieveDictionaryTermCommand) return OnEditRetrieveDictionaryTermCommand(cc);
			if (cc.Command is EditRetrieveTagCommand) return OnEditRetrieveTagCommand(cc);
			if (cc.Command is MenuAvailableTagsCommand) return OnMenuAvailableTagsCommand(cc);
			if (cc.Command is ToolsUploadTermbaseTermCommand) return OnToolsUploadTermbaseTermCommand(cc);
			return base.OnCommand(cc);
		}
		protected virtual bool OnToolsUploadStringsCommand(CommandContext cc)
		{
			if (cc.InUpdate)
			{
				// The pane uploads the segment it shows, so it needs a view to have taken one from.
				cc.Enabled = Project != null && LastView != null;
				return true;
			}
			// With no translation-memory provider the command is aborted before anything is
			// written into the view.
			if (MdiEditor.AssureTranslationMemoryProvider() == null)
			{
				cc.Aborted = true;
				return true;
			}
			
			// Order matters: the translation is written into the view first, UploadString then
			// reads the same Original and NewTranslation, and LoadData refreshes the pane last.
			InsertTranslation();
			UploadString();
			LoadData();
			return true;
		}
		protected virtual bool OnEditRetrieveSuggestionCommand(CommandContext cc)
		{
			if (cc.InUpdate)
			{
				cc.Enabled = mTable != null && this.mTable.RowCount > 0;
				return true;
			}
			// The Edit menu gives no row: the selected suggestion, else the first.
			int index = cc.Argument is int ? (int)cc.Argument : (mTable.CurrentCell == null ? 0 : mTable.CurrentCell.RowIndex);
			// With Control held, the suggestion is appended to the current translation instead of
			// replacing it.
			RetrieveSuggestion(index, ((ModifierKeys & Keys.Control) == Keys.Control));
			return true;
		}
		protected virtual bool OnEditRetrieveDictionaryTermCommand(CommandContext cc)
		{
			// Looked up by name on every call; the execute branch relies on the update branch
			// having enabled the command only when this pane and its table exist.
			DictionaryPaneView view = RootEditor.FindPaneView("Dictionary") as DictionaryPaneView;
			if (cc.InUpdate)
			{
				cc.Enabled = view != null && view.Table != null && view.Table.RowCount > 0;
				return true;
			}
			// The Edit menu gives no entry: the dictionary pane's selected one.
			int index = cc.Argument is int ? (int)cc.Argument : (view.Table.CurrentCell == null ? 0 : view.Table.CurrentCell.RowIndex);
			// The indexer supplies the entry's word, which becomes the current word of the
			// translation editor's box view.
			TranslatedXml.TextControl.BoxView.CurrentWord = view[index];
			return true;
		}
		protected virtual bool OnEditRetrieveTagCommand(CommandContext cc)
		{
			// The Original setter keeps the loaded source in OriginalXml.Tag; the cast gives null
			// when no TokenizedString is stored there.
			TokenizedString tags = OriginalXml.Tag as TokenizedString;
			if (cc.InUpdate)
			{
				cc.Enabled = tags != null && !tags.IsEmpty && tags.Tags.Count > 0
					&& TranslatedXml != null
					&& TranslatedXml.TextControl != null && TranslatedXml.TextControl.BoxView != null
					&& TranslatedXml.TextControl.BoxView.BoxSelection != null
					&& TranslatedXml.TextControl.BoxView.BoxSelection.PrimaryBlockBox != null
					&& TranslatedXml.TextControl.BoxView.BoxSelection.PrimaryBlockBox.SourceElement != null;
				return true;
			}

			// The cast unboxes, so a present argument must be a boxed int. When there is no
			// argument, id becomes 1 but is not used, because the null test below selects all
			// tags.
			int id = (int)(cc.Argument ?? 1);
			// The argument names the tag to copy (0 for the line feed, ID 10); -1, or no argument,
			// copies all of them.
			IEnumerable<ITagToken> chosen = (cc.Argument == null || id < 0) ? tags.Tags : tags.Tags.Where(t => ((ISubTagToken)t).ID == (id == 0 ? 10 : id));
			// Opening, standalone and opening-closing tags go before the selection and closing
			// tags after it, so the selected text ends up wrapped.
			KeyValuePair<string, string> wrappers = GenerateTagWrappers(chosen);
			// Nothing is done when no tag was chosen or the chosen ones are of a type
			// GenerateTagWrappers drops.
			if (wrappers.Key.Length > 0 || wrappers.Value.Length > 0)
			{
				TranslatedXml.TextControl.BoxView.RunWrapSelectedTextOperation(wrappers.Key, wrappers.Value, "Transfer Tag");
			}

			return true;
		}
		/// <summary>
		/// Concatenates each tag's Xliff text in enumeration order into a left and a right string.
		/// For example, an opening tag A, a standalone tag B and a closing tag A give left = A-open
		/// followed by B, and right = A-close. Tag types not listed below add nothing.
		/// </summary>
		private KeyValuePair<string, string> GenerateTagWrappers(IEnumerable<ITagToken> enumerator)
		{
			StringBuilder left = new StringBuilder();
			StringBuilder right = new StringBuilder();
			foreach (ITagToken tag in enumerator)
			{
				string tagString = tag.Xliff;
				switch (tag.Type)
				{
					case TagType.OpeningTag:
					case TagType.Standalone:
					case TagType.OpeningClosingTag:
						left.Append(tagString);
						break;
					case TagType.ClosingTag:
						right.Append(tagString);
						break;
					default:
						break;
				}
			}
			return new KeyValuePair<string, string>(left.ToString(), right.ToString());
		}
		protected bool OnViewOpenSuggestionsPaneCommand(CommandContext cc)
		{
			// Outside the pane the handler returns false, so the router can look for another
			// handler. Inside the pane it reports the command as checked and, when run, sends
			// focus back to the tracked view.
			if (!ContainsFocus) return false;
			if (cc.InUpdate)
			{
				cc.Checked = true;
				cc.Enabled = true;
				return true;
			}
			// A view that is a pane view is focused through SelectPrimary; otherwise a plain
			// Control.Select is used.
			if (LastView != null)
			{
				var lastView = LastView as IPaneView;
				if (lastView != null)
				{
					lastView.SelectPrimary();
					return true;
				}
				var source = LastView as Control;
				if (source != null)
				source.Select();
			}
			return true;
		}

		protected virtual bool OnEditInsertTranslationCommand(CommandContext cc)
		{
			if (cc.InUpdate)
			{
				cc.Enabled = CanInsert;
				return true;
			}

			// A tag mismatch aborts the insert, so nothing is written to the view.
			if (ReportTagMismatch())
			{
				cc.Aborted = true;
				return true;
			}
			InsertTranslation();
			return true;
		}

		protected virtual bool OnMenuAvailableTagsCommand(CommandContext cc)
		{
			// Read as TokenizedString, and tags.Tags is used without a null check.
			TokenizedString tags = Original as TokenizedString;
			if (cc.InUpdate)
			{
				cc.Enabled = tags.Tags.Count > 0;
				// The drop-down is rebuilt on every update. Existing copy-tag items are removed
				// and new ones are inserted where the first of them stood, or at the top (index 0)
				// when there were none.
				if (cc.Sender is ToolStripDropDownButton)
				{
					ToolStripDropDownButton owner = cc.Sender as ToolStripDropDownButton;
					if (cc.Enabled)
					{
						System.Type type = typeof(EditRetrieveTagCommand);
						int index = Command.IndexOfCommand(type, owner.DropDownItems);
						if (index >= 0)
						{
							Command.RemoveCommand(type, owner.DropDownItems);
						}
						else
						{
							index = 0;
						}

						foreach (ITagToken tag in UniqueById(tags.Tags))
						{
							TagToken iTag = (TagToken)tag;
							// ID 10 is passed as argument 0, and OnEditRetrieveTagCommand maps 0
							// back to ID 10.
							int tagid = (iTag.ID==10)?0:iTag.ID;
							string buttonString = string.Format("Copy tag {0}", iTag.ID);
							Command cmd;
							cmd = new TELTATRO.LingoMdiEditorApi.EditRetrieveTagCommand();
							cmd.InsertAt(index++, this, owner.DropDownItems, tagid, buttonString);
						}

						// copy all tags
						Command cmd2;
						cmd2 = new TELTATRO.LingoMdiEditorApi.EditRetrieveTagCommand();
						// Argument -1 makes OnEditRetrieveTagCommand take every tag.
						cmd2.InsertAt(index++, this, owner.DropDownItems, -1, "Copy all tags");
					}
				}

				return true;
			}
			return true;
		}

		/// <summary>
		/// Sorts a copy with the default comparer, so the tokens must be comparable or List.Sort
		/// throws. A null list yields nothing.
		/// </summary>
		private IEnumerable<ITagToken> UniqueById(IEnumerable<ITagToken> iList)
		{
			if (iList != null) {
				List<ITagToken> tagList = new List<ITagToken>(iList);
				tagList.Sort();
				int lastId = -1;

					// Skips a tag whose ID equals the previous one; sorted, tags of one ID are
					// adjacent, so each ID is kept once.
					foreach(ITagToken it in tagList) {
						if (((ISubTagToken)it).ID == lastId)
							continue;
						lastId = ((ISubTagToken)it).ID;
						yield return it;
				}
			}
		}
		/// <summary>
		/// Always enabled. A tag mismatch stops the whole step, including the move. The translation
		/// is inserted and uploaded only when CanInsert holds; then the view moves to the next
		/// segment and Highlight reloads the pane for it.
		/// </summary>
		private bool OnEditInsertTranslationMoveDownCommand(CommandContext cc)
		{
			if (cc.InUpdate)
			{
				cc.Enabled = true;
				return true;
			}

			if (ReportTagMismatch())
			{
				cc.Aborted = true;
				return true;
			}

			if (CanInsert) {
				InsertTranslation();
				UploadString();
			}
			if (LastView != null) LastView.MoveNext();
			Highlight();

			return true;
		}
		/// <summary>
		/// Returns true when the tags of Original and NewTranslation differ. Every mismatch
		/// increments WarningCount, but the dialog is shown only when the count leaves 1 over
		/// kMaxWarningCount: count 1 shows it, counts 2 to 5 do not, count 6 shows it again.
		/// </summary>
		protected virtual bool ReportTagMismatch()
		{
			if (Original.MatchesTagsWith(NewTranslation))
			{
				return false;
			}

			WarningCount++;
			if (WarningCount % kMaxWarningCount == 1)
			{
				// Only counts that leave 1 over five get here, and 147 leaves 2, so this never
				// restarts the counter: it keeps counting, one dialog per five mismatches.
				if (WarningCount == 147) { WarningCount = 1; }
				ShowOnceDialog.RunOKDialog(this, "The tags in the translation and in the original do not match.", "TagMismatchReportDialog");
			}
			return true;
		}
		/// <summary>
		/// Gathers the selected texts and the whole selection from both editors, lets the dialog
		/// edit them, then stores the term pairs in the chosen termbase. A missing editor part
		/// gives an empty list and a null selection, so the dialog still opens.
		/// </summary>
		protected bool OnToolsUploadTermbaseTermCommand(CommandContext cc)
		{
			ITermbaseAdminController tac = RootEditor.TermbaseAdminController;
			if (cc.InUpdate)
			{
				cc.Enabled = tac != null && tac.Count > 0;
				return true;
			}

			StringList originalSelections = (OriginalXml == null || OriginalXml.TextControl == null || OriginalXml.TextControl.BoxView == null) ? new StringList() : OriginalXml.TextControl.BoxView.GetMultipleSelectedText();
			GenericSelection originalWholeSelection = (OriginalXml == null || OriginalXml.TextControl == null || OriginalXml.TextControl.BoxView == null) ? null : OriginalXml.TextControl.BoxView.GenericSelection;

			StringList translationSelections = (TranslatedXml == null || TranslatedXml.TextControl == null || TranslatedXml.TextControl.BoxView == null) ? new StringList() : TranslatedXml.TextControl.BoxView.GetMultipleSelectedText();
			GenericSelection translationWholeSelection = (TranslatedXml == null || TranslatedXml.TextControl == null || TranslatedXml.TextControl.BoxView == null) ? null : TranslatedXml.TextControl.BoxView.GenericSelection;

			using (var nd = new AddMultipleTermsDialog())
			{
				nd.TermbaseAdminController = tac;
				// An empty segment is replaced by an empty TokenizedString in the pane's language,
				// so the dialog always gets a context.
				nd.SourceContext = Original.Length > 0 ? Original : new TokenizedString(SourceLanguage);
				nd.TargetContext = NewTranslation.Length > 0 ? NewTranslation : new TokenizedString(TargetLanguage);
				nd.SourceSelection = originalWholeSelection;
				nd.TargetSelection = translationWholeSelection;
				nd.SourceTerms = originalSelections;
				nd.TargetTerms = translationSelections;
				nd.Language1 = SourceLanguage;
				nd.Language2 = TargetLanguage;
				DialogResult r = nd.Run(this);
				if (r == DialogResult.Cancel) return true;

				// Terms are paired by position up to the shorter list. For example, 3 source terms
				// and 2 target terms give 2 pairs, and the third source term is not stored.
				for (int i = 0; i < nd.SourceTerms.Count && i < nd.TargetTerms.Count; i++)
				{
					string sourceTerm = nd.SourceTerms[i];
					string targetTerm = nd.TargetTerms[i];
					// The dialog hands back tagged strings; they are parsed so the termbase
					// receives their DisplayString.
					var sourceTerm2 = TokenizedString.CreateFromTagged(sourceTerm);
					var targetTerm2 = TokenizedString.CreateFromTagged(targetTerm);

					var source = new TermbaseTerm(nd.Language1, sourceTerm2.DisplayString, nd.SourceContext.DisplayString);
					var target = new TermbaseTerm(nd.Language2, targetTerm2.DisplayString, nd.TargetContext.DisplayString);
					nd.DestinationTermbase.Add(source, target);
				}

				// If the destination termbase is open in an editor, that editor is reloaded so it
				// shows the new entries.
				Editor termbaseEditor = RootEditor.FindContainedEditor(nd.DestinationTermbase.DatabaseWrapper.SourceUrl);
				if (termbaseEditor != null) {
					CommandRouter.TryInvoke(termbaseEditor, this, new FileReloadCommand());
				}
			}

			return true;
		}
		/// <summary>
		/// Same steps as the move-down command, but the view moves to the previous segment.
		/// </summary>
		bool OnEditInsertTranslationMoveUpCommand(CommandContext cc)
		{
			if (cc.InUpdate)
			{
				cc.Enabled = true;
				return true;
			}

			if (ReportTagMismatch())
			{
				cc.Aborted = true;
				return true;
			}

			if (CanInsert) {
				InsertTranslation();
				UploadString();
			}
			if (LastView != null) LastView.MovePrevious();
			Highlight();
			return true;
		}
		/// <summary>
		/// Clears the status line and reloads the pane from LastView before capturing the view's
		/// current selection. When the translation document holds a single text node, it is
		/// selected so that typing replaces it. Focus then goes to the translation editor.
		/// </summary>
		void Highlight()
		{
			MdiEditor.ExecContext.SetStatus(string.Empty);
			if (LastView == null) return;
			LoadData();
			LastViewSelection = LastView.GetSelectedTranslatedSelection();
			if (TranslatedXml.TextControl.BoxDocument == null) return;
			System.Xml.XmlNode rootNode = TranslatedXml.TextControl.BoxDocument.RootNode;
			if (rootNode.ChildNodes.Count == 1 && rootNode.FirstChild.NodeType == System.Xml.XmlNodeType.Text)
			{
				TranslatedXml.TextControl.BoxView.SetSelection(rootNode.FirstChild);
			}
			TranslatedXml.TextControl.BoxView.Select();
		}
		/// <summary>
		/// Writes NewTranslation into LastView at the stored selection, propagating it when the
		/// project's AutoPropagateCurrent is set; without a project it is not propagated. Callers
		/// guard this with CanInsert or an enabled command, since LastView is used unchecked.
		/// Setting Modified to 0 makes NewTranslation return the cached value instead of re-parsing
		/// the editor.
		/// </summary>
		protected virtual void InsertTranslation()
		{
			LastView.SetSelectedTranslatedText(NewTranslation, LastViewSelection, Project != null && Project.AutoPropagateCurrent);
			TranslatedXml.Modified = 0;
		}
		/// <summary>
		/// Skips the upload when there is no translation memory, when either side is empty, or when
		/// the translation equals the source. Otherwise it sends one pair at rank 100 in Force
		/// overwrite mode, puts the outcome in the status line and reloads the memory's editor when
		/// one is open.
		/// </summary>
		void UploadString()
		{
			if (TranslationMemory == null) return;
			ITokenizedString original = Original;
			ITokenizedString translated = NewTranslation;

			if (translated.IsEmpty || original.IsEmpty) return;

			if (original.Equals(translated))
				return;

			OverwriteMode mode = OverwriteMode.Force;
			BatchUploadController uploader = new BatchUploadController(SourceLanguage, TargetLanguage, TranslationMemory, mode);
			ITranslationSuggestion ut = new TranslationSuggestion(original, translated, 100);
			uploader.TranslationsToUpload = new ITranslationSuggestion[] { ut };
			uploader.Upload();
			string text;
			switch (uploader.UploadInfo.Status)
			{
				case UploadStatus.UpdatedExactMatchSegment:
					text = string.Format("Replaced \"{0}\"", uploader.UploadInfo.TranslationMemorySegment.DisplayString);
					break;
				case UploadStatus.AddedToTM:
					text = "Added to TM";
					break;
				case UploadStatus.Updated:
					text = "Updated segment";
					break;
				case UploadStatus.Conflict:
					text = string.Format("Found conflict: \"{0}\"", uploader.UploadInfo.TranslationMemorySegment);
					break;
				case UploadStatus.AlreadyEqual:
					text = "Already in TM";
					break;
				default:
					text = uploader.UploadInfo.Status.ToString();
					break;
			}
			// The memory's editor is reloaded only when it is open and is not the active editor.
			Editor tmEditor = RootEditor.FindContainedEditor(TranslationMemory.ConnectionUrl);
			if ((tmEditor != null) && (RootEditor.FindActiveContainedEditor() != tmEditor))
			{
				CommandRouter.TryInvoke(tmEditor, this, new FileReloadCommand());
			}
			MdiEditor.ExecContext.SetStatus(text);
		}

		/// <summary>
		/// The setter returns early when the value is unchanged, both values being null or equal,
		/// so the editor is not reloaded for nothing. After a non-null value is loaded, Modified is
		/// raised, so the next read of NewTranslation re-parses the segment from the editor.
		/// </summary>
		public ITokenizedString SelectedTokenizedString
		{
			get { return NewTranslation; }
			set
			{
				if (NewTranslation == null && value == null) return;
				if (NewTranslation != null && NewTranslation.Equals(value)) return;
				NewTranslation = value;
				if (value != null)
				{
					TranslatedXml.Modified++;
				}
			}
		}
		public bool ReadOnly
		{
			get { return false; }
		}
		public string WholeSegmentText
		{
			get { return NewTranslation.DisplayString; }
		}
		/// <summary>
		/// Goes through the NewTranslation setter, which loads the segment into the translation
		/// editor; Modified is left as it is.
		/// </summary>
		public void SetWholeSegment(ITokenizedString whole)
		{
			NewTranslation = whole;
		}

		#region Properties
		protected XmlControlTextEditor TranslatedXml { get; set; }
		protected XmlControlTextEditor OriginalXml { get; set; }
		/// <summary>
		/// An object from the view, compared by reference in InitiateUpdate to detect that the
		/// view's selection has moved.
		/// </summary>
		protected object LastViewSelection { get; set; }
		/// <summary>
		/// Nesting counter raised by LoadData. While it is above 0, InitiateUpdate and the table's
		/// SelectionChanged handler do nothing, so loading suggestions does not feed back into the
		/// pane.
		/// </summary>
		protected int InLoading { get; set; }
		protected Control OriginalPaneTitle { get; set; }
		protected Control TranslationPaneTitle { get; set; }
		protected int WarningCount { get; set; }
		/// <summary>
		/// When true, Init creates no suggestions table, label or outer splitter, and mTable stays
		/// null.
		/// </summary>
		protected virtual bool IsEditOnly
		{
			get { return false; }
		}
		public CustomDataGridView Table
		{
			get { return mTable; }
		}

		/// <summary>
		/// A new view clears mReferenceUrl, so ReferenceUrl is derived again from the new view's
		/// editor.
		/// </summary>
		protected ILingoTranslationView LastView
		{
			get { return mLastView; }
			set
			{
				if (mLastView == value)
					return;

				mLastView = value;
				mReferenceUrl = null;
			}
		}
		public MdiEditor MdiEditor
		{
			get { return (MdiEditor)OwnerEditor.RootEditor; }
		}
		/// <summary>
		/// For one brand a project must be loaded before suggestions are shown; for any other brand
		/// this is always true.
		/// </summary>
		protected virtual bool HasLoadedProject
		{
			get
			{
				if (Branding.Name == Brand.Telnotro)
					return mLastProject != null;
				return true;
			}
		}
		/// <summary>
		/// Takes the CurrentUrl of the editor that holds LastView and adds the extension "xlf". The
		/// result is cached; a null result is not, so it is tried again on the next read.
		/// </summary>
		private IUrl ReferenceUrl
		{
			get
			{
				if (mReferenceUrl == null)
				{
					if (LastView == null)
						return null;
					Editor editor = CommandRouter.FindEditor(LastView as Control);
					if (editor == null)
						return null;
					mReferenceUrl = editor.CurrentUrl.AddExtension("xlf");
				}
				return mReferenceUrl;
			}
		}
		#endregion

		public LingoProject Project
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return (LingoProject)MdiEditor.GetCurrentProject(); }
		}
		public override string RegistryRoot
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return "SuggestionsPaneView"; }
		}
		public CustomToolStrip Toolstrip
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return mToolstrip; }
		}

		protected ITranslationMemoryController TranslationMemory
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return MdiEditor.TranslationMemory; }
		}
		/// <summary>
		/// Inserting needs a tracked, writable view, a stored selection and a non-empty
		/// translation.
		/// </summary>
		protected virtual bool CanInsert
		{
			get { return LastView != null && LastViewSelection != null && !LastView.ReadOnly && !NewTranslation.IsEmpty; }
		}
		protected virtual bool HasChangesToSave
		{
			get { return TranslatedXml.HasChangesToSave(); }
		}

		#region New Title and Translation
		/// <summary>
		/// The getter re-parses the editor's tagged segment when nothing is cached or the editor
		/// has been modified. The setter stores the value and loads its Xliff text into the editor
		/// with the target language and ReferenceUrl; null loads an empty string. The setter leaves
		/// Modified alone.
		/// </summary>
		protected ITokenizedString NewTranslation
		{
			get
			{
				if (mNewTranslation == null || TranslatedXml.Modified != 0)
				{
					string tagged = TranslatedXml.TextControl.GetSegment();
					mNewTranslation = TokenizedString.Create(tagged);
				}
				return mNewTranslation;
			}
			set
			{
				mNewTranslation = value;
				string xliff = value == null ? string.Empty : value.XliffString;
				TranslatedXml.TextControl.LoadSegment(xliff, TargetLanguage, ReferenceUrl);
			}
		}
		/// <summary>
		/// The source is kept in OriginalXml.Tag. The getter returns TokenizedString.Empty when
		/// there is none. The setter does not reload an equal value, and for null it loads an empty
		/// segment and clears Tag.
		/// </summary>
		protected virtual ITokenizedString Original
		{
			get
			{
				ITokenizedString s = OriginalXml.Tag as ITokenizedString;
				if (s == null)
					return TokenizedString.Empty;
				return s;
			}
			set
			{
				if (value == null)
				{
					OriginalXml.TextControl.LoadSegment(string.Empty);
				}
				else
				{
					if (value.Equals(Original))
						return;
					OriginalXml.TextControl.LoadSegment(value.XliffString, SourceLanguage, ReferenceUrl);
				}
				OriginalXml.Tag = value;
			}
		}
		#endregion

		/// <summary>
		/// Minimum rank for LoadData to take the top suggestion on its own; 100 when no project is
		/// loaded.
		/// </summary>
		int AcceptFuzzyThreshold
		{
			get
			{
				if (Project == null)
					return 100;
				return Project.AcceptFuzzyThreshold;
			}
		}

		/// <summary>
		/// Falls back to the shared registry default, then "en".
		/// </summary>
		protected virtual string SourceLanguage
		{
			get
			{
				if (Project != null)
					return Project.SourceLanguage;

				return Registry.Shared.GetString("DefaultLanguages/SourceLanguage", "en");
			}
		}
		/// <summary>
		/// Tries the project, then the active localization editor, then the shared registry
		/// default, then "es".
		/// </summary>
		protected virtual string TargetLanguage
		{
			get
			{
				if (Project != null)
					return Project.Language;
				if (RootEditor != null)
				{
					LocalizationEditorKit.LocalizationEditor locEditor = RootEditor.FindActiveContainedEditor() as LocalizationEditorKit.LocalizationEditor;
					if (locEditor != null)
						return locEditor.TargetLanguage;
				}
				return Registry.Shared.GetString("DefaultLanguages/TargetLanguage", "es");

			}
		}

		/// <summary>
		/// Init is virtual and runs here, so an override runs before a derived class's constructor
		/// body.
		/// </summary>
		public SuggestionsPaneView()
		{
			Init();
			this.HelpSystemCSHID = "Suggestions_Window_Pane";

		}
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
		protected virtual void BuildContextMenu(ContextMenuStrip ms)
		{
			new EditInsertTranslationCommand().AddTo(this, ms);
			Command.AddSeparatorTo(ms);
			new ViewToggleShowSpaceCommand().AddTo(this, ms);
			if (LingoProject.SupportsTermbase)
			{
				Command.AddSeparatorTo(ms);
				new ToolsUploadTermbaseTermCommand().AddTo(this, ms);
			}
		}

		protected virtual void BuildToolStrip(ToolStrip ts)
		{
			new EditInsertTranslationCommand().AddTo(this, ts);
			new MenuAvailableTagsCommand().AddTo(this, ts);
			if (LingoProject.SupportsTermbase)
			{
				new ToolsUploadTermbaseTermCommand().AddTo(this, ts);
			}
			Command.AddSeparatorTo(ts);
			new ViewToggleShowSpaceCommand().AddTo(this, ts);
		}

		/// <summary>
		/// Builds the layout. The toolstrip is at the top. The inner splitter holds the source
		/// editor in Panel1 and the translation editor in Panel2. In full mode the inner splitter
		/// sits in the outer splitter's Panel1, with the suggestions table in Panel2.
		/// </summary>
		public virtual void Init()
		{
			this.SuspendLayout();
			this.MinimumSize = new Size(50, 50);
			LocalContextMenu = true;
			if (!this.IsEditOnly)
			{
				this.mTableLabel = new Label();
				this.mTableLabel.Text = "Suggestions";
				this.mTableLabel.Dock = DockStyle.Top;
				this.mTableLabel.BackColor = SystemColors.ButtonFace;
				this.mTableLabel.ForeColor = SystemColors.ControlText;
				this.mTableLabel.AutoSize = false;
				this.mTableLabel.Height = this.mTableLabel.Font.Height + 3;
				this.mTableLabel.TextAlign = ContentAlignment.MiddleLeft;
			}
			OriginalPaneTitle = InitSourcePaneTitle();
			TranslationPaneTitle = InitTranslationPaneTitle();

			if (!this.IsEditOnly)
			{
				this.mOuterSplitter = new CustomSplitContainer();
				this.mOuterSplitter.Dock = DockStyle.Fill;
				this.mOuterSplitter.Orientation = Orientation.Horizontal;
				this.mOuterSplitter.RegistryName = RegistryRoot + "_1";
				this.Controls.Add(this.mOuterSplitter);
			}
			this.mXmlControlSplitter = new CustomSplitContainer();
			this.mXmlControlSplitter.Dock = DockStyle.Fill;
			this.mXmlControlSplitter.Orientation = Orientation.Horizontal;
			this.mXmlControlSplitter.RegistryName = RegistryRoot + "_2";
			if (!this.IsEditOnly)
			{
				this.mOuterSplitter.Panel1.Controls.Add(this.mXmlControlSplitter);
			}
			else
			{
				this.Controls.Add(this.mXmlControlSplitter);
			}

			if (!this.IsEditOnly)
			{
				this.mTable = new SuggestionsDataGridView();
				this.mTable.Dock = DockStyle.Fill;
				this.mTable.BorderStyle = BorderStyle.Fixed3D;
				this.mTable.CellDoubleClick += new DataGridViewCellEventHandler(mTable_CellDoubleClick);
				this.mTable.CellClick += new DataGridViewCellEventHandler(mTable_CellClick);
				this.mTable.SelectionChanged += new EventHandler(mTable_SelectionChanged);

				this.mOuterSplitter.Panel2.Controls.Add(this.mTable);
				this.mOuterSplitter.Panel2.Controls.Add(this.mTableLabel);
			}
			this.TranslatedXml = new XmlControlTextEditor();
			TranslatedXml.CanUseToolStrips = false;
			TranslatedXml.Init(null, null, true);
			TranslatedXml.CanSave = false;
			TranslatedXml.CanAutoReload = false;
			InitTranslationBox(TranslatedXml.TextControl);
			this.TranslatedXml.Dock = DockStyle.Fill;
			// The title is added after the filling editor; WinForms docks controls in reverse
			// order of addition, so the top title takes its strip first and the editor fills the
			// rest.
			this.mXmlControlSplitter.Panel2.Controls.Add(this.TranslatedXml);
			this.mXmlControlSplitter.Panel2.Controls.Add(this.TranslationPaneTitle);

			TranslatedXml.Run();
			this.OriginalXml = new XmlControlTextEditor();
			OriginalXml.CanUseToolStrips = false;
			OriginalXml.Init(null, null, true);
			OriginalXml.CanSave = false;
			InitOriginalBox(OriginalXml.TextControl);
			this.OriginalXml.Dock = DockStyle.Fill;
			this.mXmlControlSplitter.Panel1.Controls.Add(this.OriginalXml);
			this.mXmlControlSplitter.Panel1.Controls.Add(this.OriginalPaneTitle);
			OriginalXml.Run();

			this.mToolstrip = new CustomToolStrip();
			this.mToolstrip.Dock = DockStyle.Top;
			this.mToolstrip.AllowDrop = false;
			this.mToolstrip.AllowItemReorder = false;
			this.mToolstrip.AllowMerge = false;
			this.mToolstrip.GripStyle = ToolStripGripStyle.Hidden;
			CustomToolStripProfessionalRenderer r = new CustomToolStripProfessionalRenderer();
			r.EnableRenderToolStripBorder = false;
			r.EnableRenderToolStripBackground = true;
			r.EnableRoundBorder = false;
			this.mToolstrip.Renderer = r;

			// Added last, so it is docked first and stays above the splitters.
			this.Controls.Add(mToolstrip);

			if (this.mOuterSplitter != null)
			{
				this.mOuterSplitter.LoadSettings(0.5f);
			}
			if (this.mXmlControlSplitter != null)
			{
				this.mXmlControlSplitter.LoadSettings(0.5f);
			}
			if (!this.IsEditOnly)
			{
				this.mTable.Init();
				this.mTable.ContextMenuStrip = NewContextMenuStrip();
			}
			// Both edit panels get the same menu as the table; NewEditPanelContextMenuStrip builds
			// it the same way.
			this.OriginalXml.ContextMenuStrip = NewEditPanelContextMenuStrip();
			this.TranslatedXml.ContextMenuStrip = NewEditPanelContextMenuStrip();
			BuildToolStrip(mToolstrip);
			this.ResumeLayout();
		}
		protected virtual Control InitSourcePaneTitle()
		{
			Label title;
			title = new Label();
			title.Text = "Source";
			title.Dock = DockStyle.Top;
			title.BackColor = SystemColors.ButtonFace;
			title.ForeColor = SystemColors.ControlText;
			title.AutoSize = false;
			title.Height = title.Font.Height + 3;
			title.TextAlign = ContentAlignment.MiddleLeft;
			return title;
		}
		protected virtual Control InitTranslationPaneTitle()
		{
			Label title;
			title = new Label();
			title.Text = "Translation";
			title.Dock = DockStyle.Top;
			title.BackColor = SystemColors.ButtonFace;
			title.ForeColor = SystemColors.ControlText;
			title.AutoSize = false;
			title.TextAlign = ContentAlignment.MiddleLeft;
			title.Height = title.Font.Height + 3;
			return title;
		}
		protected virtual void InitTranslationBox(BoxViewHostControl boxViewHostControl)
		{

			boxViewHostControl.InitAsTextEditSegmentOnly();
			boxViewHostControl.LayoutSettings.ShowTags = true;
			boxViewHostControl.LayoutSettings.ShowInnerTagsOnly = true;
			boxViewHostControl.ViewSettings.ReadOnly = false;
			boxViewHostControl.ViewSettings.EnableIntelliSense = false;
		}
		protected virtual void InitOriginalBox(BoxViewHostControl boxViewHostControl)
		{
			boxViewHostControl.InitAsReadOnly();
			boxViewHostControl.LayoutSettings.ShowTags = true;
			boxViewHostControl.LayoutSettings.ShowInnerTagsOnly = true;
			boxViewHostControl.LayoutSettings.ShowMarkers = true;
			boxViewHostControl.ViewSettings.ShowBlocks = false;
			boxViewHostControl.ViewSettings.Selectable = true;
			boxViewHostControl.ViewSettings.EnableIntelliSense = false;

		}
		public ContextMenuStrip NewContextMenuStrip()
		{
			ContextMenuStrip ms = Command.NewContextMenuStrip(this);
			BuildContextMenu(ms);
			return ms;
		}
		public ContextMenuStrip NewEditPanelContextMenuStrip()
		{
			ContextMenuStrip ms = Command.NewContextMenuStrip(this);
			BuildContextMenu(ms);
			return ms;
		}
		/// <summary>
		/// InitiateUpdate runs first so the view and selection are current before Highlight reloads
		/// from them.
		/// </summary>
		public override void SelectPrimary()
		{
			this.InitiateUpdate();
			this.TranslatedXml.SelectPrimary();
			this.Highlight();
		}
		#region LoadData
		/// <summary>
		/// Replaces Original and NewTranslation only when the source segment changed, so edits to
		/// the translation of the same segment survive a reload. The finally block lowers InLoading
		/// even when a call throws.
		/// </summary>
		protected virtual void LoadData()
		{
			if (MdiEditor.AssureTranslationMemoryProvider() == null) return; // user cancel

			try
			{
				InLoading++;
				ITokenizedString originalValue = LastView.GetSelectedSourceText();
				ITokenizedString translationValue = LastView.GetSelectedTranslatedText();

				if (Original == null || !Original.Equals(originalValue))
				{
					Original = originalValue;
					NewTranslation = translationValue;
				}
				if (!IsEditOnly && originalValue != null)
				{
					IList<ITranslationSuggestion> sug = TranslationMemory.Suggest(SourceLanguage, originalValue, TargetLanguage);
					mTable.LoadSuggestions(sug);

					// The top suggestion is taken on its own only when the translation still
					// equals the source and its rank reaches AcceptFuzzyThreshold. With a
					// threshold of 100, a rank of 100 is taken and a rank of 95 is not.
					if ((mTable.RowCount > 0) && originalValue.Equals(NewTranslation) && (sug[0].Rank >= AcceptFuzzyThreshold))
					{
						var firstTranslated = mTable.SelectedRows[0].Cells["Translation"].Tag as ITokenizedString;
						NewTranslation = firstTranslated;
					}
				}
				// The editor now matches the loaded value, so NewTranslation keeps returning the
				// cached one.
				TranslatedXml.Modified = 0;
			}
			finally
			{
				InLoading--;
			}
		}

		/// <summary>
		/// Decides what the pane shows for the focused control. It checks in order for a loaded
		/// project, a translation memory and memory errors, each of which puts a note in the table.
		/// It then tracks the focused view and its selection, and reloads data only when the view
		/// or the selection changed and any pending edit was settled.
		/// </summary>
		public virtual void InitiateUpdate()
		{
			if (InLoading > 0) return;
			if (mLastProject != Project)
			{
				mLastProject = Project;
			}
			if (!HasLoadedProject)
			{
				mTable.Rows.Clear();
				SetEmptyNote("(no project loaded)");
				return;
			}
			if (mTable != null)
			{
				MdiEditor.AssureTranslationMemoryProvider();
				if (TranslationMemory == null)
				{
					mTable.Rows.Clear();
					SetEmptyNote("(no translation memory available)");
					return;
				}
				if (TranslationMemory.LastException != null)
				{
					SetEmptyNote(TranslationMemory.LastExceptionString);
					return;
				}
			}
			// While focus is inside the pane only the toolbar is refreshed, so working in the pane
			// does not reload it.
			if (ContainsFocus)
			{
				mToolstrip.UpdateUI();
				return;
			}
			ResetEmptyNote();

			bool newindex = false;
			ILingoTranslationView view = FindView(Win32Wrapper.FocusedControl);
			if (view == null)
			{
				if (LastView == null)
				{
					SetEmptyNote("(no selection available)");
				}
				return;
			}

			if (view != LastView)
			{
				Control viewControl = view as Control;
				// Removing the handler before adding it keeps one subscription per view, even when
				// the pane returns to a view it tracked before.
				viewControl.Disposed -= LastViewDisposed;
				viewControl.Disposed += LastViewDisposed;

				// When the user cancels the save prompt, the old view stays tracked and nothing is
				// reloaded.
				if (PromptToSave(true))
				{
					LastView = view;
					if (LastView != null)
						LastViewSelection = view.GetSelectedTranslatedSelection();
					newindex = true;
				}
			}
			else
			{
				if ((LastView != null) && (LastViewSelection != LastView.GetSelectedTranslatedSelection()))
				{
					if (PromptToSave(true))
					{
						LastViewSelection = view.GetSelectedTranslatedSelection();
						newindex = true;
					}
				}
			}
			// LastView cannot be null here: PromptToSave returns false only when CanInsert holds,
			// and CanInsert needs a LastView.
			if (LastView.ReadOnly)
			{
				SetEmptyNote("(not translatable)");
				return;
			}
			ITokenizedString lastSelectedSource = LastView.GetSelectedSourceText();
			if (lastSelectedSource == null)
			{
				SetEmptyNote("(no selection available)");
				return;
			}
			else
			{
				if (newindex)
				{
					ResetEmptyNote();

					LoadData();
				}
			}
			mToolstrip.UpdateUI();
		}

		/// <summary>
		/// Stops tracking a view once its control is disposed, so LastView never refers to a
		/// disposed control.
		/// </summary>
		private void LastViewDisposed(object sender, EventArgs e)
		{
			Control source = (Control)sender;
			source.Disposed -= LastViewDisposed;
			if ((Control)LastView == source)
				LastView = null;
		}

		/// <summary>
		/// Walks from the control up through its parents and returns the first
		/// ILingoTranslationView, or null at the top.
		/// </summary>
		private ILingoTranslationView FindView(Control x)
		{
			while (x != null)
			{
				if (x is ILingoTranslationView) return (ILingoTranslationView)x;
				x = x.Parent;
			}
			return null;
		}
		/// <summary>
		/// Depth-first search through child controls for the first ILingoTranslationView.
		/// </summary>
		private ILingoTranslationView FindViewDownwards(Control x)
		{
			foreach (Control y in x.Controls)
			{
				if (y is ILingoTranslationView) return (ILingoTranslationView)y;
				ILingoTranslationView z = FindViewDownwards(y);
				if (z != null) return z;
			}
			return null;
		}

		/// <summary>
		/// Returns true when there is nothing to insert or no change to save. Otherwise it asks
		/// whether to accept the translation, and returns false only when the user cancels. Yes
		/// routes EditInsertTranslationCommand, so the tag check runs before the insert.
		/// </summary>
		protected bool PromptToSave(bool allowCancel)
		{
			if (!CanInsert)return true;
			if (!HasChangesToSave)return true;
			UA.Format("Accept translation?");
			if (allowCancel)
			{
				DialogResult r = UA.ConfirmYesNoCancel();
				if (r == DialogResult.Cancel) return false;
				if (r == DialogResult.Yes)
					CommandRouter.TryInvoke(this, this, new EditInsertTranslationCommand());
			}
			else
			{
				if (UA.ConfirmYesNo())
					CommandRouter.TryInvoke(this, this, new EditInsertTranslationCommand());
			}
			return true;
		}
		/// <summary>
		/// Returning false keeps the editor open when the user cancels the prompt.
		/// </summary>
		public bool EditorWillClose(Editor ed)
		{
			return PromptToSave(true);
		}
		public override bool PerformClose()
		{
			if (!PromptToSave(true))
				return false;
			return base.PerformClose();
		}
		#endregion

		#region Ui Events
		/// <summary>
		/// Both splitters turn vertical when half the width is at least the height. With integer
		/// division, 400 by 200 gives 200, which is vertical, while 399 by 200 gives 199, which is
		/// horizontal. Exceptions from changing the orientation are swallowed.
		/// </summary>
		protected override void OnLayout(LayoutEventArgs e)
		{
			if (mOuterSplitter != null)
			{
				try
				{
					if ((Width / 2) >= Height)
					{
						mOuterSplitter.Orientation = Orientation.Vertical;
					}
					else
					{
						mOuterSplitter.Orientation = Orientation.Horizontal;
					}
				}
				catch (Exception)
				{
				}
			}
			if (mXmlControlSplitter != null)
			{
				try
				{
					if ((Width / 2) >= Height)
					{
						mXmlControlSplitter.Orientation = Orientation.Vertical;
					}
					else
					{
						mXmlControlSplitter.Orientation = Orientation.Horizontal;
					}
				}
				catch (Exception)
				{
				}
			}
			base.OnLayout(e);
		}
		protected override bool ProcessKeyPreview(ref Message m)
		{
			// In full mode, releasing Tab moves focus between the translation editor and the
			// suggestions table, and the key is consumed.
			if (!IsEditOnly && m.Msg == (int)Win32.WM.KEYUP && (int)m.WParam == (int)Keys.Tab)
			{
				if (this.TranslatedXml.ContainsFocus)
				{
					this.mTable.Select();
				}
				else
				{
					this.TranslatedXml.SelectPrimary();
				}
				return true;
			}
			return base.ProcessKeyPreview(ref m);
		}

		/// <summary>
		/// Rows past the end are ignored. The suggestion is read from the Tag of the row's
		/// "Translation" cell, and is either appended to or replaces NewTranslation, which reloads
		/// the editor.
		/// </summary>
		void RetrieveSuggestion(int i, bool append)
		{
			if (i >= mTable.RowCount) return;
			ITokenizedString translation = (ITokenizedString)mTable.Rows[i].Cells["Translation"].Tag;

			if (append)
			{
				NewTranslation = NewTranslation.Append(translation);
				return;
			}

			NewTranslation = translation;
		}
		private void mTable_SelectionChanged(object sender, EventArgs e)
		{
			// A click on a row is taken by mTable_CellClick, so it is not taken (appended) twice.
			if (InLoading > 0 || MouseButtons != MouseButtons.None) return;
			SuggestionsDataGridView table = sender as SuggestionsDataGridView;
			if (table.SelectedRows.Count < 1) return;
			RetrieveSuggestion(table.SelectedRows[0].Index, (ModifierKeys & Keys.Control) == Keys.Control);
		}

		void mTable_CellClick(object sender, DataGridViewCellEventArgs e)
		{
			// A header click has row index -1 and is ignored.
			if (e.RowIndex < 0 || e.RowIndex >= this.mTable.RowCount) return;
			RetrieveSuggestion(e.RowIndex, (ModifierKeys & Keys.Control) == Keys.Control);
		}

		/// <summary>
		/// The first click of a double-click has already raised CellClick, which took the row.
		/// </summary>
		void mTable_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
		{

		}
		#endregion
	}
}
