using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.GridViewEditorKit;
using TELTATRO.TextUtilitiesKit;
using TELTATRO.XmlTextApi;

namespace TELTATRO.XmlTextKit {
	/// <summary>
	/// A segment held as an XML element (the root) whose content is XLIFF inline markup. The
	/// views of its layouts show and edit it.
	/// </summary>
	public class BoxDocument : IDisposable {
		public enum Mode {
			ReadOnly,
			Editable
		}

		readonly List<BoxLayout> mLayouts = new List<BoxLayout>();
		XmlDocument mXml;

		public BoxDocument(Mode mode) {
			DocumentMode = mode;
		}

		public Mode DocumentMode { get; private set; }

		public List<BoxLayout> BoxLayouts {
			get { return mLayouts; }
		}

		public IUrl SourceUrl { get; set; }
		public string Language { get; set; }
		public bool EnableHtmlPatches { get; set; }
		public ExecContext ExecContext { get; set; }

		public XmlNode RootNode {
			get { return mXml == null ? null : mXml.DocumentElement; }
		}

		public virtual BoxLayout GetLayout(BoxLayoutSettings settings) {
			foreach (BoxLayout layout in BoxLayouts)
				if (layout.Settings.Equals(settings))
					return layout;
			BoxLayout newLayout = new BoxLayout(this, settings);
			BoxLayouts.Add(newLayout);
			return newLayout;
		}

		/// <summary>A document whose root holds the segment's inline markup.</summary>
		public static XmlDocument SegmentXml(string xliff) {
			XmlDocument doc = new XmlDocument();
			doc.PreserveWhitespace = true;
			doc.AppendChild(doc.CreateElement("seg"));
			try {
				doc.DocumentElement.InnerXml = xliff ?? string.Empty;
			} catch (XmlException) {
				doc.DocumentElement.InnerText = xliff;
			}
			return doc;
		}

		public void Load(IUrl url) {
			XmlDocument doc = new XmlDocument();
			doc.PreserveWhitespace = true;
			doc.Load(url.ToFileSystemPath());
			SourceUrl = url;
			Load(doc);
		}

		public void Load(XmlDocument doc) {
			mXml = doc;
		}

		public void Dispose() {
			foreach (BoxLayout layout in mLayouts)
				foreach (BoxView view in layout.BoxViews.ToList())
					view.Layout = null;
			mLayouts.Clear();
			mXml = null;
		}
	}

	/// <summary>How a document is shown.</summary>
	public class BoxLayoutSettings {
		public bool ShowTags { get; set; }
		public bool ShowInnerTagsOnly { get; set; }
		public bool ShowMarkers { get; set; }

		public override bool Equals(object obj) {
			BoxLayoutSettings o = obj as BoxLayoutSettings;
			return o != null && o.ShowTags == ShowTags && o.ShowInnerTagsOnly == ShowInnerTagsOnly && o.ShowMarkers == ShowMarkers;
		}

		public override int GetHashCode() {
			return (ShowTags ? 1 : 0) | (ShowInnerTagsOnly ? 2 : 0) | (ShowMarkers ? 4 : 0);
		}

		public BoxLayoutSettings Clone() {
			return (BoxLayoutSettings)MemberwiseClone();
		}
	}

	/// <summary>A document laid out with one set of settings, shown by its views.</summary>
	public class BoxLayout {
		readonly List<BoxView> mViews = new List<BoxView>();

		public BoxLayout(BoxDocument doc, BoxLayoutSettings settings) {
			Owner = doc;
			Settings = settings;
		}

		public BoxDocument Owner { get; set; }
		public BoxLayoutSettings Settings { get; private set; }

		public List<BoxView> BoxViews {
			get { return mViews; }
		}

		public virtual BoxView AddView() {
			BoxView view = new BoxView(this);
			BoxViews.Add(view);
			return view;
		}
	}

	/// <summary>The part of the document the selection is in.</summary>
	public class BlockBox {
		public BlockBox(XmlNode element) {
			SourceElement = element;
		}

		public XmlNode SourceElement { get; private set; }
	}

	public class BoxSelection {
		internal BoxSelection(BoxView view) {
			View = view;
		}

		public BoxView View { get; private set; }

		public BlockBox PrimaryBlockBox {
			get {
				BoxDocument doc = View.Document;
				return doc == null || doc.RootNode == null ? null : new BlockBox(doc.RootNode);
			}
		}

		/// <summary>The misspelt word at the caret; there is no spell checker, so none.</summary>
		public object PrimarySpellError {
			get { return null; }
		}
	}

	/// <summary>
	/// Shows a segment as editable text. Each inline tag stands in the text as a mark with its ID:
	/// &lt;1&gt; opens, &lt;/1&gt; closes, &lt;1/&gt; stands alone. Every edit writes the text back
	/// into the document as XLIFF markup and raises ContentChanged.
	/// </summary>
	public class BoxView : UserControl, IResponder, IFindAndReplaceable {
		static readonly Regex sMark = new Regex("<(/?)(\\d+)(/?)>");
		const char kSpaceMark = '\u00B7';
		const char kNbspMark = '\u00B0';

		readonly RichTextBox mText;
		readonly Dictionary<string, TagToken> mTags = new Dictionary<string, TagToken>();
		readonly Dictionary<string, TagToken> mSourceTags = new Dictionary<string, TagToken>();
		readonly OperationManager mOperations = new OperationManager(null);
		int mLoading;
		bool mShowSpaces;

		public BoxView(BoxLayout layout) {
			Layout = layout;
			mText = new RichTextBox();
			mText.Dock = DockStyle.Fill;
			mText.BorderStyle = BorderStyle.None;
			mText.DetectUrls = false;
			mText.HideSelection = false;
			mText.AcceptsTab = false;
			mText.TextChanged += (s, e) => {
				if (mLoading == 0)
					WriteBack();
			};
			mText.MouseDown += (s, e) => {
				if (e.Button == MouseButtons.Right) {
					BuildContextMenu();
					mText.ContextMenuStrip = ContextMenuStrip;
				}
			};
			mText.Click += (s, e) => OnClick(e);
			Controls.Add(mText);
		}

		public event EventHandler ContentChanged;

		public BoxLayout Layout { get; internal set; }

		public BoxDocument Document {
			get { return Layout == null ? null : Layout.Owner; }
		}

		public BoxViewHostControl BoxViewHostControl {
			get { return Parent as BoxViewHostControl; }
		}

		/// <summary>The grid editor the view belongs to, which holds the accelerators.</summary>
		public GridViewEditor Editor {
			get {
				for (Control c = Parent; c != null; c = c.Parent) {
					if (c is GridViewEditor)
						return (GridViewEditor)c;
					Editor e = c as Editor;
					if (e != null && e.OwnerEditor is GridViewEditor)
						return (GridViewEditor)e.OwnerEditor;
				}
				return null;
			}
		}

		public OperationManager OperationManager {
			get { return mOperations; }
		}

		public BoxSelection BoxSelection {
			get { return new BoxSelection(this); }
		}

		public bool ReadOnly {
			get { return mText.ReadOnly; }
			set { mText.ReadOnly = value; }
		}

		public override Color BackColor {
			get { return base.BackColor; }
			set {
				base.BackColor = value;
				if (mText != null)
					mText.BackColor = value;
			}
		}

		public new bool Focused {
			get { return mText.Focused; }
		}

		public new void Focus() {
			mText.Focus();
		}

		public new void Select() {
			mText.Select();
		}

		/// <summary>The text shown, tag marks included.</summary>
		public string DisplayText {
			get { return FromShown(mText.Text); }
		}

		public bool ShowSpaces {
			get { return mShowSpaces; }
			set {
				if (mShowSpaces == value)
					return;
				string text = DisplayText;
				mShowSpaces = value;
				Show(text);
			}
		}

		string ToShown(string s) {
			return mShowSpaces ? s.Replace(' ', kSpaceMark).Replace('\u00A0', kNbspMark) : s;
		}

		string FromShown(string s) {
			return mShowSpaces ? s.Replace(kSpaceMark, ' ').Replace(kNbspMark, '\u00A0') : s;
		}

		void Show(string text) {
			mLoading++;
			try {
				mText.Text = ToShown(text);
			} finally {
				mLoading--;
			}
		}

		static string MarkFor(TagToken t) {
			switch (t.Type) {
				case TagType.Open: return "<" + t.ID + ">";
				case TagType.Close: return "</" + t.ID + ">";
			}
			return "<" + t.ID + "/>";
		}

		string Render(string xliff) {
			TokenizedString ts = TokenizedString.CreateFromXliff(xliff) as TokenizedString;
			StringBuilder sb = new StringBuilder();
			foreach (object token in ts.Tokens) {
				TagToken tag = token as TagToken;
				if (tag == null) {
					sb.Append((string)token);
					continue;
				}
				string mark = MarkFor(tag);
				mTags[mark] = tag;
				sb.Append(mark);
			}
			return sb.ToString();
		}

		/// <summary>The document's content shown anew; the typing history starts over.</summary>
		public void Reload() {
			mTags.Clear();
			XmlNode root = Document == null ? null : Document.RootNode;
			Show(root == null ? string.Empty : Render(root.InnerXml));
			mText.ClearUndo();
			mOperations.Clear();
		}

		/// <summary>
		/// The tags of the row's source: a mark the segment shown has no tag for stands for the
		/// source's tag, so that it still pairs up after the row was left with it written as text.
		/// </summary>
		public void SetSourceTags(string xliff) {
			mSourceTags.Clear();
			foreach (TagToken tag in ((TokenizedString)TokenizedString.CreateFromXliff(xliff)).Tags)
				mSourceTags[MarkFor(tag)] = tag;
		}

		/// <summary>The text with its marks turned back into XLIFF markup.</summary>
		string ToXliff(string text) {
			StringBuilder sb = new StringBuilder();
			int pos = 0;
			foreach (Match m in sMark.Matches(text)) {
				TagToken tag;
				if (!mTags.TryGetValue(m.Value, out tag) && !mSourceTags.TryGetValue(m.Value, out tag))
					continue;
				sb.Append(Escape(text.Substring(pos, m.Index - pos)));
				sb.Append(tag.Xliff);
				pos = m.Index + m.Length;
			}
			sb.Append(Escape(text.Substring(pos)));
			return sb.ToString();
		}

		static string Escape(string s) {
			return s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
		}

		void WriteBack() {
			XmlNode root = Document == null ? null : Document.RootNode;
			if (root != null)
				try {
					root.InnerXml = ToXliff(DisplayText);
				} catch (XmlException) {
					// A tag mark whose other half is not typed yet stays text until the pair is complete
					// (the source's tags pair it up also after the row was left).
					root.InnerText = DisplayText;
				}
			OnContentChanged();
		}

		public virtual void OnContentChanged() {
			if (ContentChanged != null)
				ContentChanged(this, EventArgs.Empty);
		}

		/// <summary>Replaces the selection (the caret when nothing is selected) with text and marks.</summary>
		void ReplaceSelection(string shown) {
			mText.SelectedText = ToShown(shown);
		}

		/// <summary>Puts the tags of open before the selection and those of close after it.</summary>
		public void RunWrapSelectedTextOperation(string open, string close, string operationName) {
			if (ReadOnly)
				return;
			// Rendered together, so that an element's start and end (a g tag) make one pair of tags.
			const string selectionMark = "\uE000";
			string selected = FromShown(mText.SelectedText);
			ReplaceSelection(Render(open + selectionMark + close).Replace(selectionMark, selected));
		}

		/// <summary>The word at the caret, or the selected text.</summary>
		public string CurrentWord {
			get {
				if (mText.SelectionLength > 0)
					return FromShown(mText.SelectedText);
				int start, length;
				WordAt(mText.SelectionStart, out start, out length);
				return FromShown(mText.Text.Substring(start, length));
			}
			set {
				if (ReadOnly)
					return;
				if (mText.SelectionLength == 0) {
					int start, length;
					WordAt(mText.SelectionStart, out start, out length);
					mText.Select(start, length);
				}
				ReplaceSelection(value ?? string.Empty);
			}
		}

		void WordAt(int caret, out int start, out int length) {
			string t = mText.Text;
			start = Math.Min(caret, t.Length);
			int end = start;
			while (start > 0 && char.IsLetterOrDigit(t[start - 1]))
				start--;
			while (end < t.Length && char.IsLetterOrDigit(t[end]))
				end++;
			length = end - start;
		}

		/// <summary>The selected text without tag marks, one entry per line selected.</summary>
		public StringList GetMultipleSelectedText() {
			StringList list = new StringList();
			foreach (string line in FromShown(mText.SelectedText).Split('\n')) {
				string plain = sMark.Replace(line, m => mTags.ContainsKey(m.Value) ? string.Empty : m.Value).Trim();
				if (plain.Length > 0)
					list.Add(plain);
			}
			return list;
		}

		/// <summary>Selects the text of a node of the document; the root selects all.</summary>
		public void SetSelection(XmlNode node) {
			if (node == null || Document == null || node == Document.RootNode) {
				mText.SelectAll();
				return;
			}
			int i = mText.Text.IndexOf(ToShown(node.InnerText), StringComparison.Ordinal);
			if (i >= 0)
				mText.Select(i, node.InnerText.Length);
		}

		public GenericSelection GenericSelection {
			get { return new GenericSelection(mText.SelectionStart, mText.SelectionLength, FromShown(mText.SelectedText)); }
		}

		public void SelectText(int start, int length) {
			mText.Select(start, length);
		}

		public int SelectionStart {
			get { return mText.SelectionStart; }
		}

		public int SelectionLength {
			get { return mText.SelectionLength; }
		}

		/// <summary>Types text at the caret as the user would.</summary>
		public void InsertText(string text) {
			if (!ReadOnly)
				ReplaceSelection(text);
		}

		FindSelection mCurrentFind;

		/// <summary>Selects the next match after the caret (or the selection); null when there is none.</summary>
		public FindSelection Find(FindAndReplaceContext fc) {
			string text = mText.Text;
			int start = Math.Min(text.Length, mText.SelectionStart + (mCurrentFind != null ? mText.SelectionLength : 0));
			Match m = fc.Pattern.Match(FromShown(text), start);
			if (!m.Success || m.Length == 0) {
				mCurrentFind = null;
				return null;
			}
			mText.Select(m.Index, m.Length);
			mCurrentFind = new FindSelection(new NodeRange { FromPath = new int[] { 0 }, FromOffset = m.Index, Length = m.Length }) { CanReplace = !ReadOnly };
			return mCurrentFind;
		}

		/// <summary>Replaces the selected match, else the next one.</summary>
		public void Replace(FindAndReplaceContext fc) {
			if (ReadOnly)
				return;
			Match m = fc.Pattern.Match(FromShown(mText.SelectedText));
			if (mText.SelectionLength == 0 || !m.Success || m.Length != mText.SelectionLength) {
				if (Find(fc) == null)
					return;
			}
			ReplaceSelection(fc.ReplacePhrase ?? string.Empty);
			mCurrentFind = null;
		}

		/// <summary>Replaces every match in the text (tag marks are left alone); the number replaced.</summary>
		public int ReplaceAll(FindAndReplaceContext fc) {
			if (ReadOnly)
				return 0;
			string text = DisplayText;
			int count = 0;
			StringBuilder sb = new StringBuilder();
			int pos = 0;
			foreach (Match mark in sMark.Matches(text).Cast<Match>().Where(x => mTags.ContainsKey(x.Value)).Concat(new Match[] { null })) {
				int end = mark == null ? text.Length : mark.Index;
				string part = text.Substring(pos, end - pos);
				count += fc.Pattern.Matches(part).Cast<Match>().Count(x => x.Length > 0);
				sb.Append(fc.Pattern.Replace(part, fc.ReplacePhrase ?? string.Empty));
				if (mark != null) {
					sb.Append(mark.Value);
					pos = mark.Index + mark.Length;
				}
			}
			if (count > 0) {
				mText.SelectAll();
				ReplaceSelection(sb.ToString());
			}
			mCurrentFind = null;
			return count;
		}

		public FindSelection GetCurrentFindSelection() {
			return mCurrentFind;
		}

		public void ClearCurrentFindSelection() {
			mCurrentFind = null;
		}

		public void SetStartFindSelection() {
			mCurrentFind = null;
		}

		public IFindAndReplaceable NextFindAndReplaceable { get; set; }

		public void StopTooltipTimer() {
			// The view shows no tooltips, so there is no timer to stop.
		}

		public void BuildSpellCheckMenu(object spellError, ContextMenuStrip menu) {
			// There is no spell checker, so there are no suggestions to list.
		}

		protected virtual void BuildContextMenu() {
			ContextMenuStrip = Command.NewContextMenuStrip(this);
			if (!ReadOnly)
				new EditCutCommand().AddTo(this, ContextMenuStrip);
			new EditCopyCommand().AddTo(this, ContextMenuStrip);
			new EditCopyXmlAsTextCommand().AddTo(this, ContextMenuStrip);
			if (!ReadOnly)
				new EditPasteCommand().AddTo(this, ContextMenuStrip);
		}

		public virtual bool OnCommand(CommandContext cc) {
			if (cc.Command is EditCutCommand)
				return OnEditCutCommand(cc);
			if (cc.Command is EditCopyCommand)
				return OnEditCopyCommand(cc);
			if (cc.Command is EditPasteCommand)
				return OnEditPasteCommand(cc);
			if (cc.Command is EditCopyXmlAsTextCommand)
				return OnEditCopyXmlAsTextCommand(cc);
			if (cc.Command is EditDeleteCommand) {
				if (cc.InUpdate)
					cc.Enabled = !ReadOnly && (mText.SelectionLength > 0 || mText.SelectionStart < mText.TextLength);
				else {
					if (mText.SelectionLength == 0)
						mText.Select(mText.SelectionStart, 1);
					ReplaceSelection(string.Empty);
				}
				return true;
			}
			if (cc.Command is EditUndoCommand && !ReadOnly && mText.CanUndo) {
				// With nothing to undo in the box, the editor's own steps are undone.
				if (!cc.InUpdate)
					mText.Undo();
				return true;
			}
			if (cc.Command is EditRedoCommand && !ReadOnly && mText.CanRedo) {
				// With nothing to redo in the box, the editor's own steps are redone.
				if (!cc.InUpdate)
					mText.Redo();
				return true;
			}
			if (cc.Command is ViewToggleShowSpaceCommand) {
				if (cc.InUpdate)
					cc.Checked = ShowSpaces;
				else
					ShowSpaces = !ShowSpaces;
				return true;
			}
			return false;
		}

		public virtual bool OnEditCutCommand(CommandContext cc) {
			if (cc.InUpdate) {
				cc.Enabled = !ReadOnly && mText.SelectionLength > 0;
				return true;
			}
			Clipboard.SetText(FromShown(mText.SelectedText));
			ReplaceSelection(string.Empty);
			return true;
		}

		public virtual bool OnEditCopyCommand(CommandContext cc) {
			if (cc.InUpdate) {
				cc.Enabled = mText.SelectionLength > 0;
				return true;
			}
			Clipboard.SetText(FromShown(mText.SelectedText));
			return true;
		}

		public virtual bool OnEditPasteCommand(CommandContext cc) {
			if (cc.InUpdate) {
				cc.Enabled = !ReadOnly && Clipboard.ContainsText();
				return true;
			}
			ReplaceSelection(Clipboard.GetText());
			return true;
		}

		protected virtual bool OnEditCopyXmlAsTextCommand(CommandContext cc) {
			if (cc.InUpdate) {
				cc.Enabled = mText.SelectionLength > 0;
				return true;
			}
			Clipboard.SetText(ToXliff(FromShown(mText.SelectedText)));
			return true;
		}

		public virtual IResponder GetNextResponder() {
			return CommandRouter.FindResponder(Parent);
		}

		public virtual IResponder GetFirstResponder() {
			return this;
		}
	}

	public class BoxViewSettings {
		public bool ShowBlocks { get; set; }
		public bool ReadOnly { get; set; }
		public bool EnableIntelliSense { get; set; }
		public bool Selectable { get; set; }
	}

	/// <summary>Holds the view of a segment document and loads segments into it.</summary>
	public class BoxViewHostControl : UserControl {
		readonly BoxLayoutSettings mLayoutSettings = new BoxLayoutSettings();
		readonly BoxViewSettings mViewSettings = new BoxViewSettings { Selectable = true };
		BoxView mView;

		public BoxDocument BoxDocument { get; set; }

		public BoxView BoxView {
			get { return mView; }
		}

		public BoxLayoutSettings LayoutSettings {
			get { return mLayoutSettings; }
		}

		public BoxViewSettings ViewSettings {
			get { return mViewSettings; }
		}

		public IUrl ReferenceUrl { get; set; }
		public ExecContext ExecContext { get; set; }

		/// <summary>One editable segment, tags shown as marks.</summary>
		public void InitAsTextEditSegmentOnly() {
			mLayoutSettings.ShowTags = true;
			mLayoutSettings.ShowInnerTagsOnly = true;
			mViewSettings.ReadOnly = false;
			mViewSettings.ShowBlocks = false;
		}

		public void InitAsReadOnly() {
			mViewSettings.ReadOnly = true;
			if (mView != null)
				mView.ReadOnly = true;
		}

		public void LoadSegment(string xliff) {
			LoadSegment(xliff, null, ReferenceUrl);
		}

		public void LoadSegment(string xliff, string language, IUrl referenceUrl) {
			ReferenceUrl = referenceUrl;
			// The lone non-breaking space an empty segment is shown as loads as empty, so typed text does not keep it.
			LoadDocument(BoxDocument.SegmentXml(xliff == "\u00A0" ? string.Empty : xliff));
			if (BoxDocument != null)
				BoxDocument.Language = language;
		}

		/// <summary>The segment as XLIFF inline markup.</summary>
		public string GetSegment() {
			if (BoxDocument == null || BoxDocument.RootNode == null)
				return string.Empty;
			return TokenizedString.CreateFromXliff(BoxDocument.RootNode.InnerXml).XliffString;
		}

		public virtual void LoadDocument(BoxDocument doc) {
			BoxDocument = doc;
			BoxView view = mView;
			if (view != null && view.Document != doc) {
				// The view in place shows the new document, also when the old one was disposed:
				// replacing it would drop the keyboard focus while the user types from segment to
				// segment (Mono loses it for good).
				if (view.Layout != null)
					view.Layout.BoxViews.Remove(view);
				BoxLayout layout = doc.GetLayout(mLayoutSettings.Clone());
				layout.BoxViews.Add(view);
				view.Layout = layout;
			}
			if (view == null || view.Layout == null) {
				if (view != null) {
					Controls.Remove(view);
					view.Dispose();
				}
				view = doc.GetLayout(mLayoutSettings.Clone()).AddView();
				view.Dock = DockStyle.Fill;
				Controls.Add(view);
				mView = view;
			}
			view.ReadOnly = mViewSettings.ReadOnly;
			view.Reload();
		}

		public virtual void LoadDocument(IUrl path) {
			ReferenceUrl = path;
			BoxDocument doc = new BoxDocument(BoxDocument.Mode.ReadOnly);
			doc.ExecContext = ExecContext;
			doc.Load(path);
			LoadDocument(doc);
		}

		/// <summary>Shows an XML document; the document and view in place are kept and reloaded.</summary>
		public virtual void LoadDocument(XmlDocument xmldoc) {
			if (BoxDocument != null && mView != null && mView.Document == BoxDocument) {
				BoxDocument.SourceUrl = ReferenceUrl;
				BoxDocument.Load(xmldoc);
				mView.ReadOnly = mViewSettings.ReadOnly;
				mView.Reload();
				return;
			}
			BoxDocument doc = new BoxDocument(mViewSettings.ReadOnly ? BoxDocument.Mode.ReadOnly : BoxDocument.Mode.Editable);
			doc.ExecContext = ExecContext;
			doc.SourceUrl = ReferenceUrl;
			doc.Load(xmldoc);
			LoadDocument(doc);
		}
	}
}
