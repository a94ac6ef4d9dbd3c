/*
 * Covers the text segment type, undoable operations, XLIFF files and the editor windows.
 * TokenizedString tests check conversions between the XLIFF, tagged and display forms and compare
 * tags. OperationTests drive OperationManager with a small Change that writes into a one-element
 * array, and XliffTests read and save a hand-written file. SegmentBoxTests and LingoEditorTests
 * drive the segment box, the grids and the main window through CommandRouter, then check the grids
 * or the saved .xlf. LingoEditorTests keeps one main window per test, built on first use by Open,
 * and a prompt responder that records every message in mSaid and answers with mAnswer.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.GridViewEditorKit;
using TELTATRO.TextUtilitiesKit;
using TELTATRO.XliffKit;
using TELTATRO.XmlEditorKit;
using TELTATRO.XmlTextKit;
using Xunit;

namespace Tests {
	public class TokenizedStringTests {
		[Fact]
		public void XliffAndTaggedFormsKeepTheirTags() {
			// The g pair wraps "Save" and x is an empty placeholder; the display form drops both
			// and decodes &amp;.
			var ts = TokenizedString.CreateFromXliff("Click <g id=\"1\">Save</g> now<x id=\"2\"/> &amp; go");
			Assert.Equal("Click Save now & go", ts.DisplayString);
			Assert.Equal("Click <g id=\"1\">Save</g> now<x id=\"2\"/> &amp; go", ts.XliffString);
			// Counting distinct IDs gives 2 whether the opening and closing parts of g are one
			// token or two.
			Assert.Equal(2, ((TokenizedString)ts).Tags.Select(t => ((TELTATRO.XmlTextApi.ISubTagToken)t).ID).Distinct().Count());

			// Native markup becomes bpt/ept carrying the code, and comes back as it was.
			var tagged = TokenizedString.CreateFromTagged("a <b class=\"x\">bold</b> word");
			Assert.Equal("a bold word", tagged.DisplayString);
			Assert.Contains("<bpt id=\"1\">&lt;b class=\"x\"&gt;</bpt>", tagged.XliffString);
			Assert.Equal("a <b class=\"x\">bold</b> word", TokenizedString.CreateFromXliff(tagged.XliffString).TaggedString);

			// Plain text that is not markup stays text.
			Assert.Equal("a < b", TokenizedString.Create("a < b").DisplayString);
		}

		[Fact]
		public void TagChecksCompareTagsAndNesting() {
			var source = TokenizedString.CreateFromXliff("<g id=\"1\">One</g> <x id=\"2\"/>two");
			// Tags may appear in another order in the translation: x comes first here.
			Assert.True(source.MatchesTagsWith(TokenizedString.CreateFromXliff("<x id=\"2\"/>Eins <g id=\"1\">zwei</g>")));
			// A translation without the x tag does not match.
			Assert.False(source.MatchesTagsWith(TokenizedString.CreateFromXliff("<g id=\"1\">Eins</g> zwei")));
			Assert.True(source.IsWellFormed);
			// b is opened, then i, but b is closed before i, so the pairs cross.
			var crossed = TokenizedString.CreateFromXliff("<bpt id=\"1\">[b]</bpt>a<bpt id=\"2\">[i]</bpt>b<ept id=\"1\">[/b]</ept>c<ept id=\"2\">[/i]</ept>");
			Assert.False(crossed.IsWellFormed);
			// Tag matching compares only the set of tags, so a crossed source still matches a
			// properly nested translation; nesting is checked by IsWellFormed alone.
			Assert.True(crossed.MatchesTagsWith(TokenizedString.CreateFromXliff("<bpt id=\"2\">[i]</bpt><bpt id=\"1\">[b]</bpt>x<ept id=\"1\">[/b]</ept><ept id=\"2\">[/i]</ept>")));
		}

		[Fact]
		public void SplitAndAppendGiveTheSegmentBack() {
			var s = TokenizedString.CreateFromXliff("Hello <g id=\"1\">big</g> world<x id=\"3\"/>");
			// Offset 6 is just after "Hello ", so the right part starts at "big" and carries both
			// the g pair and the x placeholder.
			var left = s.Substring(0, 6);
			var right = s.Substring(6, s.Length - 6);
			Assert.Equal("Hello ", left.XliffString);
			Assert.Equal("<g id=\"1\">big</g> world<x id=\"3\"/>", right.XliffString);
			// Appending the halves gives a value equal to the original, with the same hash code.
			Assert.Equal(s, left.Append(right));
			Assert.Equal(s.GetHashCode(), left.Append(right).GetHashCode());
		}
	}

	public class OperationTests {
		/// <summary>
		/// Records the Modified count that OperationManager keeps on its owner.
		/// </summary>
		class Counter : IModifiable {
			public int Modified { get; set; }
		}

		/// <summary>
		/// Writes into a one-element array so that the test sees each change. Do throws on a
		/// negative value before touching the cell, which makes it a change that fails.
		/// </summary>
		class SetChange : Change {
			readonly int[] mCell;
			readonly int mValue;
			int mOld;
			public SetChange(int[] cell, int value) { mCell = cell; mValue = value; }
			public override void Do() {
				if (mValue < 0)
					throw new InvalidOperationException("bad value");
				// The old value is taken on each Do, so Undo restores what the cell held before
				// the latest Do.
				mOld = mCell[0];
				mCell[0] = mValue;
			}
			public override void Undo() { mCell[0] = mOld; }
		}

		[Fact]
		public void InnerOperationsUndoWithTheOuterOne() {
			var owner = new Counter();
			var manager = new OperationManager(owner);
			int[] a = { 0 }, b = { 0 };

			Operation outer = manager.StartOperation("Revert");
			outer.AddChange(new SetChange(a, 1));
			// The inner operation is started while the outer one is open, so it is nested inside
			// it.
			Operation inner = manager.StartOperation("Translation");
			inner.AddChange(new SetChange(b, 2));
			// The nested run applies its change at once but does not yet count as a modification.
			inner.Run();
			Assert.Equal(2, b[0]);
			Assert.Equal(0, owner.Modified);
			// Running the outer operation counts one modification for both, and the undo entry is
			// named after the outer one.
			outer.Run();
			Assert.Equal(1, a[0]);
			Assert.Equal(1, owner.Modified);
			Assert.Equal("Revert", manager.UndoName);

			// One Undo reverts the outer and the nested change together and takes Modified back to
			// 0.
			manager.Undo();
			Assert.Equal(0, a[0]);
			Assert.Equal(0, b[0]);
			Assert.Equal(0, owner.Modified);
			manager.Redo();
			Assert.Equal(1, a[0]);
			Assert.Equal(2, b[0]);
		}

		[Fact]
		public void FailedOperationIsUndoneAndReported() {
			var owner = new Counter();
			var manager = new OperationManager(owner);
			int[] a = { 5 };
			string reported = null;
			UserAgent.Responder = (message, buttons) => { reported = message; return DialogResult.OK; };
			try {
				Operation op = manager.StartOperation("Set");
				op.AddChange(new SetChange(a, 7));
				// The second change throws in Do, after the first has set the cell to 7.
				op.AddChange(new SetChange(a, -1));
				// The failure is caught, the first change is undone, and the message goes to
				// UserAgent.Responder.
				op.TryRunWithUI();
			} finally {
				UserAgent.Responder = null;
			}
			Assert.Equal(5, a[0]);
			// Nothing of the failed operation is left to undo, and the owner is not counted as
			// modified.
			Assert.False(manager.CanUndo);
			Assert.Equal(0, owner.Modified);
			Assert.Contains("bad value", reported);
		}
	}

	public class XliffTests : IDisposable {
		/// <summary>
		/// Each test gets its own folder, removed again by Dispose.
		/// </summary>
		readonly string mDir = Path.Combine(Path.GetTempPath(), "xlftest" + Guid.NewGuid().ToString("N"));

		public XliffTests() {
			Directory.CreateDirectory(mDir);
		}

		public void Dispose() {
			Directory.Delete(mDir, true);
		}

		[Fact]
		public void TranslatedTargetsAndStatesAreSavedInTheFile() {
			string txt = Path.Combine(mDir, "a.txt");
			File.WriteAllText(txt, "One\nTwo\n");
			// The XLIFF lies next to the text file with ".xlf" appended to its name. Unit 1 has no
			// target, unit 2 is translated, and unit 3 is split into two segments whose target
			// holds only the first.
			File.WriteAllText(txt + ".xlf",
				"<?xml version=\"1.0\"?><xliff version=\"1.2\" xmlns=\"urn:oasis:names:tc:xliff:document:1.2\"><file original=\"a.txt\" source-language=\"en\" target-language=\"de\" datatype=\"plaintext\"><body>" +
				"<trans-unit id=\"1\"><source>One <g id=\"1\">b</g></source></trans-unit>" +
				"<trans-unit id=\"2\"><source>Two</source><target state=\"translated\">Zwei</target></trans-unit>" +
				"<trans-unit id=\"3\"><source>S1. S2.</source><seg-source><mrk mtype=\"seg\" mid=\"1\">S1.</mrk> <mrk mtype=\"seg\" mid=\"2\">S2.</mrk></seg-source><target><mrk mtype=\"seg\" mid=\"1\">T1.</mrk></target></trans-unit>" +
				"</body></file></xliff>");

			XliffFile x = XliffFile.GetXliff(new Url(txt), "en", "de");
			// Original is resolved against the folder of the text file, giving its full path.
			Assert.Equal(txt, x.Original.ToFileSystemPath());
			var units = x.TranslationUnits.ToList();
			Assert.Equal(3, units.Count);
			// A unit without a target gets a copy of its source to translate.
			Assert.Equal("One <g id=\"1\">b</g>", units[0].Target.Segments[0].TokenizedString.XliffString);
			Assert.Equal(TargetState.Neutral, units[0].Target.State);
			Assert.Equal(TargetState.Translated, units[1].Target.State);
			// Segments are paired by their mid; the source segment without a target gets a copy of
			// its source, which is why "S2." appears.
			var pairs = Segment.AlignSegments(units[2].Source.Segments, units[2].Target.Segments).ToList();
			Assert.Equal(new[] { "T1.", "S2." }, pairs.Select(p => p.Value.DisplayString));

			units[0].Target.Segments[0].TokenizedString = TokenizedString.CreateFromXliff("Eins <g id=\"1\">b</g>");
			units[0].Target.State = TargetState.NeedsReviewTranslation;
			// Setting the aligned value writes into unit 3's target, which is saved with two
			// segments.
			pairs[1].Value.TokenizedString = TokenizedString.Create("T2.");
			x.Save();

			var again = XliffFile.GetXliff(new Url(txt), "en", "de").TranslationUnits.ToList();
			Assert.Equal("Eins <g id=\"1\">b</g>", again[0].Target.Segments[0].TokenizedString.XliffString);
			Assert.Equal(TargetState.NeedsReviewTranslation, again[0].Target.State);
			Assert.Equal(new[] { "T1.", "T2." }, again[2].Target.Segments.Select(s => s.DisplayString));
			// For a text file with no .xlf next to it, GetXliff returns null.
			Assert.Null(XliffFile.GetXliff(new Url(Path.Combine(mDir, "none.txt")), "en", "de"));
		}
	}

	[Collection("UI")]
	public class SegmentBoxTests {
		/// <summary>
		/// A minimal grid editor with a single Translation column, used by the tests below.
		/// </summary>
		class Grid : GridViewEditor {
			protected override void LoadColumns(GridViewPaneView view) {
				view.Columns.Add("Translation", "Translation");
			}
		}

		[Fact]
		public void TypingInTheBoxKeepsTheTagsAndCopiesTagsIn() {
			var editor = new XmlControlTextEditor();
			editor.CanUseToolStrips = false;
			// The editor is set up without tool strips, made a segment-only box and run before any
			// segment is loaded.
			editor.Init(null, null, true);
			editor.TextControl.InitAsTextEditSegmentOnly();
			editor.Run();
			int changed = 0;
			editor.TextControl.LoadSegment("Open <g id=\"1\">file</g><x id=\"2\"/>", "de", null);
			BoxView view = editor.TextControl.BoxView;
			view.ContentChanged += (s, e) => changed++;
			// The box shows tags as numbered marks, so the g pair becomes <1>…</1> and x becomes
			// <2/>.
			Assert.Equal("Open <1>file</1><2/>", view.DisplayText);

			// The four characters of "Open" are selected and replaced; the tags after them stay in
			// place.
			view.SelectText(0, 4);
			view.InsertText("Öffne");
			Assert.Equal("Öffne <g id=\"1\">file</g><x id=\"2\"/>", editor.TextControl.GetSegment());
			Assert.True(changed > 0);
			Assert.True(editor.Modified > 0);

			// Copying the source's tags wraps the selection in them.
			view.SelectText(0, 5);
			// Wraps the first five characters, "Öffne", in the given begin and end tags as one
			// operation named "Transfer Tag".
			view.RunWrapSelectedTextOperation("<bpt id=\"3\">&lt;b&gt;</bpt>", "<ept id=\"3\">&lt;/b&gt;</ept>", "Transfer Tag");
			Assert.Equal("<bpt id=\"3\">&lt;b&gt;</bpt>Öffne<ept id=\"3\">&lt;/b&gt;</ept> <g id=\"1\">file</g><x id=\"2\"/>", editor.TextControl.GetSegment());

			// An empty segment is loaded as one non-breaking space and reads back as empty.
			editor.TextControl.LoadSegment("\u00A0", "de", null);
			Assert.Equal(string.Empty, editor.TextControl.GetSegment());
			editor.Dispose();
		}

		[Fact]
		public void ReplaceAllInTheBoxLeavesTheTagsAndFindWalksTheGrid() {
			var editor = new XmlControlTextEditor();
			editor.CanUseToolStrips = false;
			editor.Init(null, null, true);
			editor.TextControl.InitAsTextEditSegmentOnly();
			editor.Run();
			editor.TextControl.LoadSegment("a1 <g id=\"1\">a1</g> A1", "de", null);
			var fc = new FindAndReplaceContext { Phrase = "a1", ReplacePhrase = "b2" };
			// The search ignores case by default, so "A1" is replaced too: three replacements, one
			// of them inside the g pair.
			Assert.Equal(3, editor.TextControl.BoxView.ReplaceAll(fc));
			Assert.Equal("b2 <g id=\"1\">b2</g> b2", editor.TextControl.GetSegment());
			fc.MatchCase = true;
			fc.Phrase = "b2";
			// With MatchCase on, Find starts from the beginning and must still hit the lower-case
			// "b2".
			editor.TextControl.BoxView.SelectText(0, 0);
			Assert.NotNull(editor.TextControl.BoxView.Find(fc));
			editor.Dispose();

			var grid = new Grid();
			grid.Init();
			grid.Open(null);
			GridViewPaneView view = grid.GridView;
			// Only searchable columns are searched, and without the new-row line the grid holds
			// exactly the three rows added.
			view.SetSearchable(view.Columns["Translation"], true);
			view.SupportsReplace = true;
			view.AllowUserToAddRows = false;
			foreach (string t in new[] { "one cat", "dog", "cat cat" }) {
				int i = view.Rows.Add();
				view["Translation", i].Value = t;
			}
			var cats = new FindAndReplaceContext { Phrase = "CAT", ReplacePhrase = "bird" };
			// The search is case-insensitive ("CAT" finds "cat"); the second element of the path
			// is the row. The first Find stops at row 0 and the second skips "dog" to row 2.
			Assert.Equal(0, view.Find(cats).NodeRange.FromPath[1]);
			Assert.Equal(2, view.Find(cats).NodeRange.FromPath[1]);
			Assert.True(view.Rows[2].Selected);
			// After the last match Find returns null rather than wrapping round.
			Assert.Null(view.Find(cats));
			// The two matches in "cat cat" and the one in "one cat" are replaced: three in all.
			Assert.Equal(3, view.ReplaceAll(cats));
			Assert.Equal(new object[] { "one bird", "dog", "bird bird" }, view.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["Translation"].Value));
			// A single Undo restores every row, so Replace All is one operation.
			Assert.True(CommandRouter.TryInvoke(grid, null, new EditUndoCommand()));
			Assert.Equal("cat cat", view["Translation", 2].Value);
			Assert.Equal("one cat", view["Translation", 0].Value);
			grid.Dispose();
		}

		[Fact]
		public void JoinedCellsCloseUpAndComeBackOnUndo() {
			var grid = new Grid();
			grid.Init();
			grid.Open(null);
			GridViewPaneView view = grid.GridView;
			// Cell selection lets two cells of the one column be selected and joined.
			view.SelectionMode = DataGridViewSelectionMode.CellSelect;
			view.AllowUserToAddRows = false;
			foreach (string t in new[] { "A", "B", "C", "D" }) {
				int i = view.Rows.Add();
				view["Translation", i].Value = t;
			}
			view.ClearSelection();
			view["Translation", 1].Selected = true;
			view["Translation", 2].Selected = true;
			Operation op = grid.StartOperation("Join");
			// The join merges the two selected cells, and the second change removes the cells the
			// join emptied. Both are in one operation so that one Undo reverts them.
			var join = new TELTATRO.AlignFileEditorKit.JoinAlignFileEditorChange(view.SelectedCells);
			op.AddChange(join);
			op.AddChange(new TELTATRO.AlignFileEditorKit.RemoveBlankAlignFileEditorChange(join.CellsToDelete));
			op.Run();
			string Cell(int r) => Convert.ToString(view["Translation", r].Value);
			// The cells below move up, leaving the last cell empty; Convert.ToString shows that
			// empty value as "".
			Assert.Equal(new[] { "A", "B C", "D", "" }, Enumerable.Range(0, 4).Select(Cell));
			grid.OperationManager.Undo();
			Assert.Equal(new[] { "A", "B", "C", "D" }, Enumerable.Range(0, 4).Select(Cell));
			grid.Dispose();
		}

		[Fact]
		public void RowSetsAreUndoableAndCounted() {
			var editor = new Grid();
			editor.Init();
			editor.Open(null);
			GridViewPaneView grid = editor.GridView;
			grid.Rows.Add();
			// A set with no open operation runs as its own undoable step and counts one
			// modification.
			grid.RunSetOperation(0, "Translation", "Hallo");
			Assert.Equal("Hallo", grid["Translation", 0].Value);
			Assert.Equal(1, editor.Modified);

			Operation op = editor.StartOperation("Accept");
			// Inside an open operation the set is only recorded, so the cell keeps "Hallo" until
			// the operation runs.
			grid.RunSetOperation(0, "Translation", "Welt");
			Assert.Equal("Hallo", grid["Translation", 0].Value);
			op.Run();
			Assert.Equal("Welt", grid["Translation", 0].Value);

			Assert.True(CommandRouter.TryInvoke(editor, null, new EditUndoCommand()));
			Assert.Equal("Hallo", grid["Translation", 0].Value);
			Assert.True(CommandRouter.TryInvoke(editor, null, new EditUndoCommand()));
			// The second Undo takes back the first set, leaving the cell null and Modified at 0;
			// the third finds nothing to undo.
			Assert.Null(grid["Translation", 0].Value);
			Assert.Equal(0, editor.Modified);
			Assert.False(CommandRouter.TryInvoke(editor, null, new EditUndoCommand()));

			// While DisableOperations is above zero, a set changes the cell directly and records
			// nothing to undo. The increment and decrement must stay paired.
			grid.DisableOperations++;
			grid.RunSetOperation(0, "Translation", "Geladen");
			grid.DisableOperations--;
			Assert.Equal("Geladen", grid["Translation", 0].Value);
			Assert.False(editor.OperationManager.CanUndo);
			editor.Dispose();
		}
	}
}

namespace Tests {
	using System.Collections.Generic;
	using TELTATRO.LingoEditorKit;
	using TELTATRO.LingoMdiEditorApi;
	using TELTATRO.LingoMdiEditorKit;
	using TELTATRO.LingoProjectKit;
	using TELTATRO.LingoTranslationMemoryInterfaceKit;

	[Collection("UI")]
	public class LingoEditorTests : IDisposable {
		/// <summary>
		/// Each test has its own folder, deleted by Dispose.
		/// </summary>
		readonly string mDir = Path.Combine(Path.GetTempPath(), "lingoed" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// Created on the first call to Open and reused by every later call in the same test.
		/// </summary>
		LingoMdiEditor mMain;
		Form mForm;

		/// <summary>
		/// The responder is cleared for other tests. Disposing the form also disposes the main
		/// editor, which is one of its controls.
		/// </summary>
		public void Dispose() {
			UserAgent.Responder = null;
			if (mForm != null)
				mForm.Dispose();
			Directory.Delete(mDir, true);
		}

		/// <summary>A project holding one text file and its XLIFF of count units ("Segment 1"...).</summary>
		IUrl MakeProject(int count, Func<int, string> source = null) {
			// By default segment i reads "Segment i". A given function's text goes into the XLIFF
			// unchanged, so it may contain inline tags.
			source = source ?? (i => "Segment " + i);
			string dir = Path.Combine(mDir, "P.lingo");
			Directory.CreateDirectory(Path.Combine(dir, "Source"));
			Directory.CreateDirectory(Path.Combine(dir, "Target"));
			File.WriteAllText(Path.Combine(dir, "Source", "a.txt"), "x");
			File.WriteAllText(Path.Combine(dir, "Target", "a.txt"), "x");
			// Units are numbered from 1; with a count of 0 the body stays empty.
			var units = string.Concat(Enumerable.Range(1, count).Select(i => "<trans-unit id=\"" + i + "\"><source>" + source(i) + "</source></trans-unit>"));
			File.WriteAllText(Path.Combine(dir, "Target", "a.txt.xlf"),
				"<?xml version=\"1.0\"?><xliff version=\"1.2\" xmlns=\"urn:oasis:names:tc:xliff:document:1.2\"><file original=\"a.txt\" source-language=\"en\" target-language=\"de\" datatype=\"plaintext\"><body>"
				+ units + "</body></file></xliff>");
			// The project file lists the one file pair and its segment count.
			File.WriteAllText(Path.Combine(dir, "P.liproj"), "<LingoProject xml:lang='de' SourceLanguage='en'>" +
				"<ProjectFile Source='Source/a.txt' Target='Target/a.txt' segmentCount='" + count + "'/></LingoProject>");
			return new Url(Path.Combine(dir, "P.liproj"));
		}

		IUrl Target {
			// The target text file; its XLIFF is this path with ".xlf" appended.
			get { return new Url(Path.Combine(mDir, "P.lingo", "Target", "a.txt")); }
		}

		/// <summary>Opens the project in the main window, then its file as File List > Open does.</summary>
		readonly List<string> mSaid = new List<string>();

		/// <summary>
		/// The answer to every prompt until Answer sets another one.
		/// </summary>
		DialogResult mAnswer = DialogResult.Yes;

		void Answer(DialogResult answer) {
			mAnswer = answer;
		}

		LingoXliffEditor Open(IUrl project) {
			// The responder is set on every call, so each test's prompts are recorded and
			// answered.
			UserAgent.Responder = (m, b) => { mSaid.Add(m); return mAnswer; };
			// Only the first call creates and shows the window and opens the project; later calls
			// ignore the argument, which is why Open(null) can reopen the file.
			if (mMain == null) {
				mMain = new LingoMdiEditor();
				mForm = new Form { Width = 1000, Height = 700 };
				mMain.Dock = DockStyle.Fill;
				mForm.Controls.Add(mMain);
				mForm.Show();
				mMain.OpenEditorForUrl(project);
			}
			mMain.OpenEditorForUrl(Target);
			// Single throws unless exactly one XLIFF editor is open.
			return (LingoXliffEditor)mMain.ContainedEditors.Single(e => e is LingoXliffEditor);
		}

		static BaseLingoEditorPaneView Pane(LingoEditor editor) {
			// All yields controls in pre-order, so this is the first pane found depth-first.
			return All(editor).OfType<BaseLingoEditorPaneView>().First();
		}

		static IEnumerable<Control> All(Control c) {
			foreach (Control child in c.Controls) {
				yield return child;
				foreach (Control d in All(child))
					yield return d;
			}
		}

		static string Cell(DataGridView grid, string column, int row) {
			// Convert.ToString turns a null cell into "" and any other value into text.
			return Convert.ToString(grid[column, row].Value);
		}

		[Fact]
		public void OpeningAFileShowsItsSegmentsSideBySide() {
			var editor = Open(MakeProject(3));
			Assert.Equal(3, editor.SourceSegmentTable.RowCount);
			Assert.Equal(3, editor.TargetSegmentTable.RowCount);
			Assert.Equal("Segment 2", Cell(editor.SourceSegmentTable, "Source", 1));
			Assert.Equal("Segment 2", Cell(editor.TargetSegmentTable, "Translation", 1));
			var pane = Pane(editor);
			editor.SourceSegmentTable.ClearSelection();
			editor.SourceSegmentTable.Rows[1].Selected = true;
			// Selecting a source row also selects the same target row and loads both boxes.
			Assert.True(editor.TargetSegmentTable.Rows[1].Selected);
			Assert.Equal("Segment 2", pane.SourceSegmentEditor.TextControl.GetSegment());
			Assert.Equal("Segment 2", pane.TargetSegmentEditor.TextControl.GetSegment());
			// Previous Segment with no row selected goes to the last row, as Next Segment goes to the first.
			editor.SourceSegmentTable.ClearSelection();
			Assert.True(CommandRouter.TryInvoke(pane, pane, new EditMoveUpCommand()));
			// Row 2 is the last of the three rows.
			Assert.True(editor.TargetSegmentTable.Rows[2].Selected);
		}

		static void Select(LingoEditor editor, int row) {
			// The selection is cleared first so that only the given row is selected.
			editor.SourceSegmentTable.ClearSelection();
			editor.SourceSegmentTable.Rows[row].Selected = true;
		}

		static string Xliff(IUrl url) {
			return File.ReadAllText(url.ToFileSystemPath() + ".xlf");
		}

		[Fact]
		public void TypedTranslationIsAcceptedPropagatedSavedAndReopened() {
			// Segment 3 has the same source as segment 1, so accepting row 0 can fill row 2.
			var editor = Open(MakeProject(4, i => i == 3 ? "Segment 1" : "Segment " + i));
			var pane = Pane(editor);
			Select(editor, 0);
			BoxView box = pane.TargetSegmentEditor.TextControl.BoxView;
			// The nine characters of "Segment 1" are replaced.
			box.SelectText(0, 9);
			box.InsertText("Abschnitt 1");
			// Typing writes the row, as one undoable step.
			Assert.Equal("Abschnitt 1", Cell(editor.TargetSegmentTable, "Translation", 0));
			Assert.True(CommandRouter.TryInvoke(editor, editor, new EditUndoCommand()));
			Assert.Equal("Segment 1", Cell(editor.TargetSegmentTable, "Translation", 0));
			// The menus' update pass asks the box whether Cut is enabled: its content has not changed.
			int changed = 0;
			box.ContentChanged += (s, e) => changed++;
			// The query is only a state update; no ContentChanged event may fire.
			CommandRouter.QueryState(box, box, new EditCutCommand(), null, false);
			Assert.Equal(0, changed);
			Assert.True(CommandRouter.TryInvoke(editor, editor, new EditRedoCommand()));
			Assert.Equal("Abschnitt 1", Cell(editor.TargetSegmentTable, "Translation", 0));

			// Accept and Move Next confirms the row, fills the later identical segment and moves on.
			Assert.True(CommandRouter.TryInvoke(pane, pane, new EditInsertTranslationMoveDownCommand()));
			Assert.Equal(SegmentStatus.Approved, editor.TargetSegmentTable["SegmentStatus", 0].Value);
			// The later segment with the same source gets the translation with the InPreview
			// status, and the selection moves on to row 1.
			Assert.Equal("Abschnitt 1", Cell(editor.TargetSegmentTable, "Translation", 2));
			Assert.Equal(SegmentStatus.InPreview, editor.TargetSegmentTable["SegmentStatus", 2].Value);
			Assert.True(editor.TargetSegmentTable.Rows[1].Selected);
			Assert.Equal("Segment 2", pane.TargetSegmentEditor.TextControl.GetSegment());
			// The box in place shows it, so the typing focus stays (this runtime drops it with a new box).
			Assert.Same(box, pane.TargetSegmentEditor.TextControl.BoxView);

			Assert.True(CommandRouter.TryInvoke(mMain, mMain, new FileSaveCommand()));
			Assert.Equal(0, editor.Modified);
			string xlf = Xliff(Target);
			// The accepted row is saved as needs-review-translation and the filled one as
			// translated; the project records the file as in progress.
			Assert.Contains("state=\"needs-review-translation\">Abschnitt 1</target>", xlf);
			Assert.Contains("state=\"translated\">Abschnitt 1</target>", xlf);
			Assert.Equal("in-progress", editor.Project.GetTranslationStatus(Target).Code);

			Assert.True(mMain.CloseEditor(editor));
			// The window stays open, so Open(null) reopens the same file, and
			// needs-review-translation is read back as Approved.
			editor = Open(null);
			Assert.Equal("Abschnitt 1", Cell(editor.TargetSegmentTable, "Translation", 0));
			Assert.Equal(SegmentStatus.Approved, editor.TargetSegmentTable["SegmentStatus", 0].Value);
		}

		static void Type(BaseLingoEditorPaneView pane, string text) {
			BoxView box = pane.TargetSegmentEditor.TextControl.BoxView;
			// Replaces the whole text of the target box, tag marks included.
			box.SelectText(0, box.DisplayText.Length);
			box.InsertText(text);
		}

		[Fact]
		public void PagesOfAHundredAskToSaveOrDiscardChanges() {
			var editor = Open(MakeProject(150));
			var pane = Pane(editor);
			// Pages hold 100 rows, so 150 segments make two pages: 100 rows and then 50. Page
			// indexes start at 0.
			Assert.Equal(100, editor.SourceSegmentTable.RowCount);
			Assert.Equal(2, editor.PageCount);
			Assert.False(CommandRouter.QueryState(editor, editor, new NavigatePreviousPageCommand(), null, false).Enabled);
			Assert.Equal("of 2", CommandRouter.QueryState(editor, editor, new NavigatePageCountCommand(), null, false).Caption);

			Assert.True(CommandRouter.TryInvoke(editor, editor, new NavigateNextPageCommand()));
			Assert.Equal(1, editor.CurrentPage);
			Assert.Equal(50, editor.SourceSegmentTable.RowCount);
			// The second page starts at segment 101.
			Assert.Equal("Segment 101", Cell(editor.SourceSegmentTable, "Source", 0));
			Assert.Equal("Segment 101", pane.SourceSegmentEditor.TextControl.GetSegment());
			Assert.False(CommandRouter.QueryState(editor, editor, new NavigateNextPageCommand(), null, false).Enabled);
			Assert.False(CommandRouter.QueryState(editor, editor, new NavigateLastPageCommand(), null, false).Enabled);

			// A changed page: Cancel stays, No drops the change, Yes saves it.
			Type(pane, "Eins");
			Answer(DialogResult.Cancel);
			// With Cancel the command returns false and the page stays.
			Assert.False(CommandRouter.TryInvoke(editor, editor, new NavigateFirstPageCommand()));
			Assert.Equal(1, editor.CurrentPage);
			Answer(DialogResult.No);
			// The page index argument counts from 1: index 1 leads to page 0. With No the typed
			// change is dropped.
			Assert.True(CommandRouter.TryInvoke(editor, editor, new NavigatePageIndexCommand(), 1));
			Assert.Equal(0, editor.CurrentPage);
			Assert.True(CommandRouter.TryInvoke(editor, editor, new NavigateLastPageCommand()));
			// The row shows the source copy again, so the dropped change was never saved.
			Assert.Equal("Segment 101", Cell(editor.TargetSegmentTable, "Translation", 0));
			Type(pane, "Eins");
			Answer(DialogResult.Yes);
			// With Yes the page is saved before moving, and the editor is no longer modified.
			Assert.True(CommandRouter.TryInvoke(editor, editor, new NavigatePreviousPageCommand()));
			Assert.Equal(0, editor.CurrentPage);
			Assert.Contains(">Eins</target>", Xliff(Target));
			Assert.Equal(0, editor.Modified);
			// Ctrl+PageDown goes to the last page, Ctrl+PageUp to the first (issue 77).
			Assert.True(mMain.LookupAccelerator(Keys.Control | Keys.Next));
			Assert.Equal(1, editor.CurrentPage);
			Assert.True(mMain.LookupAccelerator(Keys.Control | Keys.Prior));
			Assert.Equal(0, editor.CurrentPage);
		}

		[Fact]
		public void JoinedAndSplitSegmentsAreSavedAndUndone() {
			var editor = Open(MakeProject(4));
			editor.SourceSegmentTable.ClearSelection();
			editor.SourceSegmentTable.Rows[1].Selected = true;
			editor.SourceSegmentTable.Rows[2].Selected = true;
			// Selecting two source rows selects the same rows in the target grid.
			Assert.True(editor.TargetSegmentTable.Rows[2].Selected);
			Assert.True(CommandRouter.TryInvoke(editor, editor, new EditJoinSegmentsCommand()));
			Assert.Equal(3, editor.SourceSegmentTable.RowCount);
			// The joined row holds both sources and both translations, separated by a space; the
			// rows below move up.
			Assert.Equal("Segment 2 Segment 3", Cell(editor.SourceSegmentTable, "Source", 1));
			Assert.Equal("Segment 2 Segment 3", Cell(editor.TargetSegmentTable, "Translation", 1));
			Assert.Equal("Segment 4", Cell(editor.SourceSegmentTable, "Source", 2));
			Assert.True(CommandRouter.TryInvoke(editor, editor, new EditUndoCommand()));
			Assert.Equal(4, editor.SourceSegmentTable.RowCount);
			Assert.Equal("Segment 3", Cell(editor.TargetSegmentTable, "Translation", 2));
			Assert.True(CommandRouter.TryInvoke(editor, editor, new EditRedoCommand()));
			Assert.True(CommandRouter.TryInvoke(mMain, mMain, new FileSaveCommand()));
			Assert.Contains("<source>Segment 2 Segment 3</source>", Xliff(Target));

			// Split at the point chosen in the dialog: the right part goes to the row below, the rows below move down.
			Split(editor, 1, 10);
			string[] Column(DataGridView grid, string name) => grid.Rows.Cast<DataGridViewRow>().Select(r => Cell(grid, name, r.Index)).ToArray();
			Assert.Equal(new[] { "Segment 1", "Segment 2", "Segment 3", "Segment 4" }, Column(editor.SourceSegmentTable, "Source"));
			Assert.Equal(new[] { "Segment 1", "Segment 2 Segment 3", "", "Segment 4" }, Column(editor.TargetSegmentTable, "Translation"));
			Assert.True(CommandRouter.TryInvoke(editor, editor, new EditUndoCommand()));
			Assert.Equal(new[] { "Segment 1", "Segment 2 Segment 3", "Segment 4" }, Column(editor.SourceSegmentTable, "Source"));
			Assert.True(CommandRouter.TryInvoke(editor, editor, new EditRedoCommand()));
			Assert.True(CommandRouter.TryInvoke(mMain, mMain, new FileSaveCommand()));
			Assert.Contains("<source>Segment 3</source>", Xliff(Target));
			Assert.Contains("<source>Segment 4</source>", Xliff(Target));

			// The last row as well: its right part gets a row of its own, which the undo takes off again.
			Split(editor, 3, 8);
			Assert.Equal(new[] { "Segment 1", "Segment 2", "Segment 3", "Segment", "4" }, Column(editor.SourceSegmentTable, "Source"));
			Assert.True(CommandRouter.TryInvoke(editor, editor, new EditUndoCommand()));
			Assert.Equal(new[] { "Segment 1", "Segment 2", "Segment 3", "Segment 4" }, Column(editor.SourceSegmentTable, "Source"));
			Assert.Equal(4, editor.TargetSegmentTable.RowCount);
			Assert.True(CommandRouter.TryInvoke(editor, editor, new EditRedoCommand()));
			Assert.True(CommandRouter.TryInvoke(mMain, mMain, new FileSaveCommand()));
			// The left unit keeps its whole translation as needs-translation; "4||" means the new
			// unit has an empty target with no state.
			Assert.Equal(new[] { "Segment |Segment 4|needs-translation", "4||" }, Units().Skip(3));
		}

		[Fact]
		public void UndoOfASplitLeavesTheWholeSourceInTheBox() {
			var editor = Open(MakeProject(3));
			Split(editor, 2, 8);
			Assert.True(CommandRouter.TryInvoke(editor, editor, new EditUndoCommand()));
			// After the undo the pane's original segment is the whole source again, not the left
			// part.
			Assert.Equal("Segment 3", Pane(editor).Original.XliffString);
		}

		[Fact]
		public void SaveIsEnabledAfterASaveAndAnUndo() {
			var editor = Open(MakeProject(3));
			Split(editor, 2, 8);
			Assert.True(CommandRouter.TryInvoke(mMain, mMain, new FileSaveCommand()));
			Assert.True(CommandRouter.TryInvoke(editor, editor, new EditUndoCommand()));
			// The undo leaves the content different from what was saved, so Save must be enabled.
			Assert.True(CommandRouter.QueryState(mMain, mMain, new FileSaveCommand(), null, false).Enabled);
		}

		/// <summary>A new edit after Save and Undo leaves the content other than the saved one: Save stays enabled and closing asks (issue 33).</summary>
		[Fact]
		public void ClosingAsksAfterASaveAnUndoAndANewEdit() {
			var editor = Open(MakeProject(6));
			// Row 4 is "Segment 5", so the cut at 8 gives "Segment" and "5".
			Split(editor, 4, 8);
			Assert.True(CommandRouter.TryInvoke(mMain, mMain, new FileSaveCommand()));
			Assert.True(CommandRouter.TryInvoke(editor, editor, new EditUndoCommand()));
			Select(editor, 1);
			editor.SourceSegmentTable.Rows[2].Selected = true;
			Assert.True(CommandRouter.TryInvoke(editor, editor, new EditJoinSegmentsCommand()));
			Assert.True(CommandRouter.QueryState(mMain, mMain, new FileSaveCommand(), null, false).Enabled);
			Answer(DialogResult.Cancel);
			// The command is handled even though the prompt is cancelled; the prompt shows that
			// closing asked to save.
			Assert.True(CommandRouter.TryInvoke(mMain, mMain, new FileCloseCommand()));
			Assert.Contains(mSaid, m => m.StartsWith("Save changes"));
		}

		/// <summary>Edit > Split on a row, split at the point given in the dialog.</summary>
		internal static void Split(LingoEditor editor, int row, int point) {
			// The row is selected before the command, which splits the selected row.
			Select(editor, row);
			// The test's responder is set aside while the command runs and restored afterwards.
			var responder = UserAgent.Responder;
			UserAgent.Responder = null;
			// The split dialog is modal, so a timer on the UI thread's message loop finds it while
			// it is shown. It sets the point and the OK result, which closes the dialog and lets
			// TryInvoke return.
			var timer = new Timer { Interval = 50 };
			timer.Tick += (s, e) => {
				foreach (SplitSegmentDialog dialog in System.Windows.Forms.Application.OpenForms.OfType<SplitSegmentDialog>().ToList()) {
					// The timer is stopped on the first tick that finds the dialog, so each split
					// is answered once.
					timer.Stop();
					dialog.SplitPoint = point;
					dialog.DialogResult = DialogResult.OK;
				}
			};
			timer.Start();
			Assert.True(CommandRouter.TryInvoke(editor, editor, new EditSplitSegmentCommand()));
			timer.Dispose();
			UserAgent.Responder = responder;
		}

		/// <summary>The saved units of the file, in order: "source|target|state".</summary>
		List<string> Units() {
			var doc = new XmlDocument();
			doc.LoadXml(Xliff(Target));
			// u["source"] finds the child by its name, which here has no prefix under the default
			// namespace.
			return doc.GetElementsByTagName("trans-unit").Cast<XmlElement>().Select(u => u["source"].InnerText + "|" + (u["target"] == null ? "" : u["target"].InnerText + "|" + u["target"].GetAttribute("state"))).ToList();
		}

		/// <summary>A project whose segment n is translated as "Done" and accepted.</summary>
		IUrl MakeProjectAccepting(int count, int n) {
			IUrl project = MakeProject(count);
			string xlf = Target.ToFileSystemPath() + ".xlf";
			// The closing </source> in the pattern makes it match segment n only, so n = 1 does
			// not also match segment 10.
			File.WriteAllText(xlf, File.ReadAllText(xlf).Replace("<source>Segment " + n + "</source>", "<source>Segment " + n + "</source><target state=\"needs-review-translation\">Done</target>"));
			return project;
		}

		[Fact]
		public void ASplitSegmentsPartsStandInItsPlaceAndTheStatusesStayWithTheirSegments() {
			var editor = Open(MakeProjectAccepting(150, 2));
			// Splitting row 0 at 8 gives "Segment" and "1", and the accepted segment 2 moves down
			// to row 2 with its status.
			Split(editor, 0, 8);
			Assert.Equal("Segment", Pane(editor).SourceSegmentEditor.TextControl.GetSegment().TrimEnd());
			Assert.Equal(SegmentStatus.Approved, Pane(editor).RowStatusByColor(editor.TargetSegmentTable.Rows[2]));
			Assert.True(CommandRouter.TryInvoke(mMain, mMain, new FileSaveCommand()));
			var units = Units();
			// The first part keeps the whole translation with no state, the new unit is empty, and
			// segment 2 keeps its accepted state.
			Assert.Equal(new[] { "Segment |Segment 1|", "1||", "Segment 2|Done|needs-review-translation", "Segment 3|Segment 3|needs-translation" }, units.Take(4));
			// Units after the split stay in order across both pages: the 149 sources from segment
			// 2 to segment 150.
			Assert.Equal(Enumerable.Range(2, 149).Select(i => "Segment " + i), units.Skip(2).Select(u => u.Split('|')[0]));
		}

		[Fact]
		public void JoinedSegmentsLeaveNoUnitAndTheStatusesStayWithTheirSegments() {
			var editor = Open(MakeProjectAccepting(4, 3));
			Select(editor, 0);
			editor.SourceSegmentTable.Rows[1].Selected = true;
			Assert.True(CommandRouter.TryInvoke(editor, editor, new EditJoinSegmentsCommand()));
			Assert.Equal(SegmentStatus.Approved, Pane(editor).RowStatusByColor(editor.TargetSegmentTable.Rows[1]));
			Assert.True(CommandRouter.TryInvoke(mMain, mMain, new FileSaveCommand()));
			// Joining rows 0 and 1 leaves three units, none of them empty, and segment 3 keeps its
			// accepted state.
			Assert.Equal(new[] { "Segment 1 Segment 2|Segment 1 Segment 2|", "Segment 3|Done|needs-review-translation", "Segment 4|Segment 4|needs-translation" }, Units());
		}

		[Fact]
		public void FindNextStopsAtEachHitOfASegmentAndFindInFilesSearchesEveryPage() {
			// "The dog runs in the park." has "The" at offset 0 and "the" at offset 16. Segment
			// 142 is on page 1, row 41 (100 + 41 + 1).
			var editor = Open(MakeProject(150, i => i == 2 ? "The dog runs in the park." : i == 142 ? "In the house number 142 today." : "Segment " + i));
			Assert.True(CommandRouter.TryInvoke(mMain, mMain, new EditFindCommand()));
			var pane = (FindAndReplacePaneView)mMain.FindPaneView(FindAndReplacePaneView.PaneName);
			FindAndReplacePaneViews.CurrentFindAndReplaceable = editor;
			pane.FindBox.Text = "the";
			// Both hits in the source segment, then both in its translation (a copy of the source).
			foreach (var box in new[] { Pane(editor).SourceSegmentEditor, Pane(editor).TargetSegmentEditor }.Select(e => e.TextControl.BoxView))
				foreach (int start in new[] { 0, 16 }) {
					Assert.NotNull(pane.FindNext());
					Assert.True(editor.SourceSegmentTable.Rows[1].Selected);
					Assert.Equal(start, box.SelectionStart);
				}
			// No other segment on page 0 contains "the", so the next hit is segment 142 on the
			// second page.
			Assert.NotNull(pane.FindNext());
			Assert.Equal(1, editor.CurrentPage);
			Assert.True(editor.SourceSegmentTable.Rows[41].Selected);

			pane.FindBox.Text = "number 142 ";
			pane.FindInFiles();
			// The results name the file, the column and the segment number; the trailing space in
			// "number 142 " is part of the phrase.
			Assert.Equal(new[] { "a.txt Source 142", "a.txt Translation 142" }, pane.Results.Items.Cast<ListViewItem>().Select(i => i.Text + " " + i.SubItems[1].Text).ToArray());
			Assert.True(CommandRouter.TryInvoke(editor, editor, new NavigateFirstPageCommand()));
			pane.Results.Items[1].Selected = true;
			// Opening the result goes back from the first page to page 1 and selects row 41 in the
			// target grid.
			pane.OpenSelected();
			Assert.Equal(1, editor.CurrentPage);
			Assert.True(editor.TargetSegmentTable.Rows[41].Selected);
			// The source grid shows the rows the target grid scrolled to.
			Assert.Equal(editor.TargetSegmentTable.VerticalScrollingOffset, editor.SourceSegmentTable.VerticalScrollingOffset);
			Assert.Equal(editor.TargetSegmentTable.FirstDisplayedScrollingRowIndex, editor.SourceSegmentTable.FirstDisplayedScrollingRowIndex);
		}

		[Fact]
		public void FindInAFileWithNoSegmentsFindsNothing() {
			// A file with no units; FindNext must return null and not fail on the empty grids.
			var editor = Open(MakeProject(0));
			Assert.True(CommandRouter.TryInvoke(mMain, mMain, new EditFindCommand()));
			var pane = (FindAndReplacePaneView)mMain.FindPaneView(FindAndReplacePaneView.PaneName);
			FindAndReplacePaneViews.CurrentFindAndReplaceable = editor;
			pane.FindBox.Text = "dog";
			Assert.Null(pane.FindNext());
		}

		[Fact]
		public void TheFindPaneFindsReplacesAllAcrossPagesAndFindsInTheProjectsFiles() {
			IUrl project = MakeProject(150);
			string dir = Path.Combine(mDir, "P.lingo");
			File.WriteAllText(Path.Combine(dir, "Source", "b.txt"), "x");
			File.WriteAllText(Path.Combine(dir, "Target", "b.txt"), "x");
			// "Segment 2<" matches only the source of segment 2, since "<" follows it directly;
			// b.txt is otherwise a copy of a.txt.
			File.WriteAllText(Path.Combine(dir, "Target", "b.txt.xlf"), Xliff(Target).Replace("a.txt", "b.txt").Replace("Segment 2<", "Segment 42 again<"));
			File.WriteAllText(project.ToFileSystemPath(), File.ReadAllText(project.ToFileSystemPath()).Replace("</LingoProject>", "<ProjectFile Source='Source/b.txt' Target='Target/b.txt' segmentCount='150'/></LingoProject>"));
			var editor = Open(project);
			Assert.True(CommandRouter.TryInvoke(mMain, mMain, new EditFindCommand()));
			var pane = (FindAndReplacePaneView)mMain.FindPaneView(FindAndReplacePaneView.PaneName);
			// As when the user works in the file's grid.
			FindAndReplacePaneViews.CurrentFindAndReplaceable = editor;
			pane.FindBox.Text = "Segment 120";
			// Segment 120 is page 1, row 19 (100 + 19 + 1); the first hit is in the source, which
			// cannot be replaced.
			Assert.False(pane.FindNext().CanReplace);
			Assert.Equal(1, editor.CurrentPage);
			Assert.True(editor.SourceSegmentTable.Rows[19].Selected);
			// The next match is the copy in the target, which can be replaced.
			Assert.True(pane.FindNext().CanReplace);
			pane.ReplaceBox.Text = "Satz 120";
			pane.Replace();
			Assert.Equal("Satz 120", Cell(editor.TargetSegmentTable, "Translation", 19));
			Assert.Equal("Segment 120", Cell(editor.SourceSegmentTable, "Source", 19));

			// Replace all on every page saves the file; the source stays.
			Answer(DialogResult.Yes);
			pane.FindBox.Text = "Segment";
			pane.ReplaceBox.Text = "Abschnitt";
			// Of the 150 target copies, segment 120 already reads "Satz 120", leaving 149
			// replacements. The Yes answer lets pages be saved as the replacement moves across
			// them.
			Assert.Equal(149, pane.ReplaceAll());
			Assert.Contains("149", pane.StatusText);
			Assert.Equal(0, editor.Modified);
			string xlf = Xliff(Target);
			Assert.Equal(149, xlf.Split(new[] { ">Abschnitt " }, StringSplitOptions.None).Length - 1);
			Assert.Contains(">Satz 120</target>", xlf);
			// Every source keeps "Segment"; only the targets changed.
			Assert.Equal(150, xlf.Split(new[] { "<source>Segment " }, StringSplitOptions.None).Length - 1);

			pane.FindBox.Text = "Segment 42";
			pane.FindInFiles();
			// In a.txt only the source of segment 42 still matches. In b.txt, segment 2 ("Segment
			// 42 again") and segment 42 match in both columns.
			Assert.Equal(new[] { "a.txt Source 42", "b.txt Source 2", "b.txt Source 42", "b.txt Translation 2", "b.txt Translation 42" }, pane.Results.Items.Cast<ListViewItem>().Select(i => i.Text + " " + i.SubItems[1].Text).ToArray());
			Assert.Single(mMain.ContainedEditors.OfType<LingoXliffEditor>());
			pane.Results.Items[3].Selected = true;
			// Opening the fourth result, b.txt's translation of segment 2, opens b.txt as another
			// editor and selects row 1.
			pane.OpenSelected();
			var b = (LingoXliffEditor)mMain.FindActiveContainedEditor();
			Assert.Equal("b.txt", b.CurrentUrl.Name);
			Assert.True(b.TargetSegmentTable.Rows[1].Selected);
			Assert.Equal("Segment 42 again", Cell(b.TargetSegmentTable, "Translation", 1));
		}

		[Fact]
		public void StatusesAreColouredKeptInTheFileAndTheFileStatusIsSetFromTheToolbar() {
			IUrl project = MakeProject(3);
			string xlf = Target.ToFileSystemPath() + ".xlf";
			// Segment 2 gets a needs-review-translation target, which the editor shows as
			// Approved.
			File.WriteAllText(xlf, File.ReadAllText(xlf).Replace("<source>Segment 2</source>", "<source>Segment 2</source><target state=\"needs-review-translation\">Zwei</target>"));
			var editor = Open(project);
			var pane = Pane(editor);
			Assert.Equal(SegmentStatus.Approved, editor.TargetSegmentTable["SegmentStatus", 1].Value);
			Assert.Equal(SegmentStatus.Approved, pane.RowStatusByColor(editor.TargetSegmentTable.Rows[1]));
			Assert.Equal(SegmentStatus.NotStarted, pane.RowStatusByColor(editor.TargetSegmentTable.Rows[0]));

			// The Status combo lists the file statuses and shows the file's; a choice is saved in the project.
			var state = CommandRouter.QueryState(editor, editor, new MenuTranslationStatusCommand(), null, true);
			Assert.Equal("untranslated", ((FileTranslationStatus)state.Value).Code);
			// The combo lists four file statuses, and the file starts as untranslated.
			Assert.Equal(4, state.Items.Count);
			Assert.True(CommandRouter.TryInvoke(editor, editor, new MenuTranslationStatusCommand(), FileTranslationStatus.StatusWithCode("translated")));
			// A fresh LingoProject read from the file sees the choice, so the status was saved to
			// the project file.
			Assert.Equal("translated", LingoProject.Create(project).GetTranslationStatus(Target).Code);
			Assert.True(CommandRouter.QueryState(editor, editor, new MenuTranslationStatusCommand(), FileTranslationStatus.StatusWithCode("translated"), false).Checked);
			editor.Project.SetTranslationStatus(Target, FileTranslationStatus.StatusWithCode("bundled"));
			// Once the file is bundled, the status combo is disabled.
			Assert.False(CommandRouter.QueryState(editor, editor, new MenuTranslationStatusCommand(), null, false).Enabled);
		}

		[Fact]
		public void AcceptChecksTheTagsAndTagsCanBeCopiedOrTheSourceRestored() {
			// Segment 1 has a g pair and an x placeholder; segment 2 has two bpt/ept pairs.
			var editor = Open(MakeProject(2, i => i == 1 ? "Click <g id=\"1\">Save</g> now<x id=\"2\"/>" : "<bpt id=\"1\">[b]</bpt>x<ept id=\"1\">[/b]</ept> <bpt id=\"2\">[i]</bpt>y<ept id=\"2\">[/i]</ept>"));
			var pane = Pane(editor);
			Select(editor, 0);
			Type(pane, "Jetzt speichern");
			Answer(DialogResult.OK);
			// The typed text has no tags, so Accept reports the mismatch, keeps the status and
			// stays on row 0.
			Assert.False(CommandRouter.TryInvoke(pane, pane, new EditInsertTranslationMoveDownCommand()));
			Assert.Contains("do not match", mSaid.Last());
			Assert.NotEqual(SegmentStatus.Approved, editor.TargetSegmentTable["SegmentStatus", 0].Value);
			Assert.True(editor.TargetSegmentTable.Rows[0].Selected);

			// The Tags drop-down offers each tag of the source and all of them.
			var tagsButton = new ToolStripDropDownButton();
			CommandRouter.QueryState(pane, tagsButton, new MenuAvailableTagsCommand(), null, true);
			Assert.Equal(new[] { "Copy tag 1", "Copy tag 2", "Add All Tags" }, tagsButton.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));

			// Copy tag 1 wraps the selected word; all tags adds the rest.
			BoxView box = pane.TargetSegmentEditor.TextControl.BoxView;
			// The selection covers "speichern", which tag 1 then wraps.
			box.SelectText(6, 15);
			Assert.True(CommandRouter.TryInvoke(pane, pane, new EditRetrieveTagCommand(), 1));
			Assert.Equal("Jetzt <g id=\"1\">speichern</g>", pane.TargetSegmentEditor.TextControl.GetSegment());
			// With the caret at the end, tag 2 (the x placeholder) is inserted there; the tags
			// then match and Accept succeeds.
			box.SelectText(box.DisplayText.Length, box.DisplayText.Length);
			Assert.True(CommandRouter.TryInvoke(pane, pane, new EditRetrieveTagCommand(), 2));
			Assert.Equal("Jetzt <g id=\"1\">speichern</g><x id=\"2\"/>", pane.TargetSegmentEditor.TextControl.GetSegment());
			Assert.True(CommandRouter.TryInvoke(pane, pane, new EditInsertTranslationMoveDownCommand()));
			Assert.Equal(SegmentStatus.Approved, editor.TargetSegmentTable["SegmentStatus", 0].Value);

			// Tags that are all there but cross each other are refused as well; Accept and Go Back moves up.
			Select(editor, 1);
			// All four tags are present but the pairs cross, so the check reports the order.
			pane.TargetSegmentEditor.TextControl.LoadSegment("<bpt id=\"1\">[b]</bpt>x<bpt id=\"2\">[i]</bpt>y<ept id=\"1\">[/b]</ept><ept id=\"2\">[/i]</ept>", "de", null);
			Assert.False(CommandRouter.TryInvoke(pane, pane, new EditInsertTranslationMoveUpCommand()));
			Assert.Contains("out of order", mSaid.Last());
			// The same tags properly nested, in the other order, are accepted; the display text
			// becomes "y x" and the selection moves up to row 0.
			pane.TargetSegmentEditor.TextControl.LoadSegment("<bpt id=\"2\">[i]</bpt>y<ept id=\"2\">[/i]</ept> <bpt id=\"1\">[b]</bpt>x<ept id=\"1\">[/b]</ept>", "de", null);
			Assert.True(CommandRouter.TryInvoke(pane, pane, new EditInsertTranslationMoveUpCommand()));
			Assert.Equal(SegmentStatus.Approved, editor.TargetSegmentTable["SegmentStatus", 1].Value);
			Assert.Equal("y x", Cell(editor.TargetSegmentTable, "Translation", 1));
			Assert.True(editor.TargetSegmentTable.Rows[0].Selected);

			// Revert to source puts the source back and the status to not started, as one step.
			Select(editor, 0);
			// The source is copied back and the status reset in one step, so one Undo restores
			// Approved.
			Assert.True(CommandRouter.TryInvoke(pane, pane, new EditCopySourceCommand()));
			Assert.Equal("Click Save now", Cell(editor.TargetSegmentTable, "Translation", 0));
			Assert.Equal(SegmentStatus.NotStarted, editor.TargetSegmentTable["SegmentStatus", 0].Value);
			Assert.True(CommandRouter.TryInvoke(editor, editor, new EditUndoCommand()));
			Assert.Equal(SegmentStatus.Approved, editor.TargetSegmentTable["SegmentStatus", 0].Value);
		}

		[Fact]
		public void AHalfTypedTagMarkDoesNotThrowAndThePairedMarksAreKept() {
			// The display text has the mark </1> at offsets 19 to 22.
			var editor = Open(MakeProject(1, i => "Replace the <g id=\"1\">bulb</g> every winter."));
			var pane = Pane(editor);
			Select(editor, 0);
			BoxView box = pane.TargetSegmentEditor.TextControl.BoxView;
			// BackSpace just after </1>.
			box.SelectText(22, 1);
			box.InsertText("");
			// Type replaces everything with text that ends in a half-typed mark; the closing mark
			// then comes as typed text and pairs with it.
			Type(pane, "Sostituisci la <1>");
			box.InsertText("lampadina</1>.");
			Assert.Equal("Sostituisci la <g id=\"1\">lampadina</g>.", pane.TargetSegmentEditor.TextControl.GetSegment());
			// The grid shows the display text, without the tag marks.
			Assert.Equal("Sostituisci la lampadina.", Cell(editor.TargetSegmentTable, "Translation", 0));
		}

		/// <summary>A tag mark whose other half is typed after the row was left and selected again pairs up into the row's tag.</summary>
		[Fact]
		public void ATagMarkCompletedAfterTheRowWasLeftIsATag() {
			var editor = Open(MakeProject(2, i => "Replace the <g id=\"1\">bulb</g> every winter."));
			var pane = Pane(editor);
			Select(editor, 0);
			// The opening mark is typed and the row is left and selected again before the closing
			// mark is typed at the end.
			Type(pane, "Cambia la <1>lampadina");
			Select(editor, 1);
			Select(editor, 0);
			BoxView box = pane.TargetSegmentEditor.TextControl.BoxView;
			box.SelectText(box.DisplayText.Length, 0);
			box.InsertText("</1> ogni anno.");
			Assert.Equal("Cambia la <g id=\"1\">lampadina</g> ogni anno.", pane.TargetSegmentEditor.TextControl.GetSegment());
			Assert.Equal("Cambia la lampadina ogni anno.", Cell(editor.TargetSegmentTable, "Translation", 0));
		}

		/// <summary>Suggest (Translate menu) fills the file's untranslated segments from exact matches of the memory; the editor shows them as changes to save.</summary>
		[Fact]
		public void SuggestFillsUntranslatedSegmentsFromExactMatches() {
			// The setting is kept so that finally can restore it after the memory is attached.
			string kept = Registry.Shared.GetString("TranslationMemory", null);
			var tm = TranslationMemoryController.Create(new Url(Path.Combine(mDir, "tm.lidb")));
			// The memory gets a single en to de pair for "Segment 2" and is closed before the
			// window attaches it.
			new BatchUploadController("en", "de", tm, OverwriteMode.Default) {
				TranslationsToUpload = new[] { new TranslationSuggestion(TokenizedString.CreateFromXliff("Segment 2"), TokenizedString.CreateFromXliff("Abschnitt 2"), 0) }
			}.Upload();
			((LingoTranslationMemoryController)tm).Close();
			try {
				var editor = Open(MakeProject(3));
				Assert.True(mMain.AttachTranslationMemory(tm.ConnectionUrl));
				editor.UpdateUI();
				// The toolbar item bound to Upload All Strings becomes enabled once a memory is
				// attached.
				Assert.True(All(editor).OfType<ToolStrip>().SelectMany(s => s.Items.Cast<ToolStripItem>()).Single(i => i.Tag is CommandBinding && ((CommandBinding)i.Tag).Command is TELTATRO.LingoMdiEditorApi.ToolsUploadAllStringsCommand).Enabled);
				Assert.True(CommandRouter.TryInvoke(editor, editor, new ToolsSuggestStringsCommand()));
				// Only segment 2 has an exact match: one segment of two words.
				Assert.Equal("Applied 1 segments with 2 words from the translation memory", mSaid.Last());
				Assert.Equal(new[] { "Segment 1", "Abschnitt 2", "Segment 3" }, Enumerable.Range(0, 3).Select(i => Cell(editor.TargetSegmentTable, "Translation", i)));
				Assert.Equal(SegmentStatus.Translated, editor.TargetSegmentTable["SegmentStatus", 1].Value);
				Assert.True(CommandRouter.TryInvoke(mMain, mMain, new FileSaveCommand()));
				Assert.Contains("state=\"translated\">Abschnitt 2</target>", Xliff(Target));
			} finally {
				((LingoTranslationMemoryController)mMain.TranslationMemory)?.Close();
				Registry.Shared.Set("TranslationMemory", kept);
			}
		}

		/// <summary>Verify checks the tags of the translated segments as Accept does and names those that differ from their source.</summary>
		[Fact]
		public void VerifyReportsTranslationsWhoseTagsDifferFromTheSource() {
			var editor = Open(MakeProject(3, i => "Click <g id=\"1\">Save</g> " + i));
			// Row 0 keeps the tag, row 2 loses it, and row 1 stays an untouched copy of its
			// source.
			editor.TargetSegmentTable.RunSetOperation(0, "Translation", TokenizedString.CreateFromXliff("<g id=\"1\">Speichern</g> 1"));
			editor.TargetSegmentTable.RunSetOperation(2, "Translation", TokenizedString.CreateFromXliff("Speichern 3"));
			Answer(DialogResult.OK);
			Assert.True(CommandRouter.TryInvoke(mMain, mMain, new ToolsVerifyStringsCommand()));
			// Segments are numbered from 1 in the report, so row 2 is "Segment 3".
			Assert.Equal("Segment 3: the tags in the translation and in the original do not match.", mSaid.Last());
			editor.TargetSegmentTable.RunSetOperation(2, "Translation", TokenizedString.CreateFromXliff("<g id=\"1\">Speichern</g> 3"));
			Assert.True(CommandRouter.TryInvoke(editor, editor, new ToolsVerifyStringsCommand()));
			// Only the two rows that were set count as translated; the untouched copy in row 1 is
			// not checked.
			Assert.Equal("The tags of all 2 translated segments match their source.", mSaid.Last());
		}
	}
}
