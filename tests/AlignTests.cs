/*
 * UI tests of the alignment editor. An AlignMdiEditor is docked in a shown Form, and each test
 * builds a project in its own temp folder through command routing. The tests then read grid cells,
 * select cells and run or query commands as a user would. UserAgent.Responder is static and
 * answers every message box, so tests set it to record messages and pick answers. The shared "UI"
 * collection keeps these tests from running in parallel with the other UI tests that change it.
 * Dispose answers No to any remaining question, so closing never saves, then clears the responder
 * and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using B3.AlignMdiEditorKit;
using TELTATRO.AlignFileEditorKit;
using TELTATRO.AlignMdiEditorApi;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.LingoMdiEditorApi;
using TELTATRO.LingoTranslationMemoryInterfaceKit;
using TELTATRO.TextUtilitiesKit;
using Xunit;

namespace Tests {
	[Collection("UI")]
	public class AlignTests : IDisposable {
		/// <summary>
		/// A new folder for each test instance (xUnit creates one per test), so runs never see each
		/// other's files.
		/// </summary>
		readonly string mDir = Path.Combine(Path.GetTempPath(), "aligntest" + Guid.NewGuid().ToString("N"));
		readonly AlignMdiEditor mMain = new AlignMdiEditor();
		readonly Form mForm = new Form();

		public AlignTests() {
			Directory.CreateDirectory(mDir);
			mMain.Dock = DockStyle.Fill;
			mForm.Controls.Add(mMain);
			mForm.Show();
		}

		/// <summary>
		/// The No answer comes first because closing a changed project asks whether to save; with
		/// No it closes unsaved, with no dialog left open.
		/// </summary>
		public void Dispose() {
			UserAgent.Responder = (m, b) => DialogResult.No;
			mMain.CloseCurrentProject();
			// An attached memory is closed before its folder, which may be mDir, is deleted.
			var tm = mMain.TranslationMemory as LingoTranslationMemoryController;
			if (tm != null)
				tm.Close();
			UserAgent.Responder = null;
			mForm.Dispose();
			Directory.Delete(mDir, true);
		}

		/// <summary>
		/// The name may contain folders, which are created. For example, "en/guide.htm" becomes
		/// mDir\en\guide.htm, and that full path is returned.
		/// </summary>
		string Write(string name, string text) {
			string path = Path.Combine(mDir, name);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, text);
			return path;
		}

		/// <summary>
		/// The keys are the names the align-project command reads its settings by; the languages
		/// are always en to fr, and the project file is always placed in mDir.
		/// </summary>
		PropertyBag Bag(string source, string target, string project) {
			var bag = new PropertyBag(DialogPropertyPath.Delimiter);
			bag["attribute_SourceFile"] = source;
			bag["attribute_TargetFile"] = target;
			bag["attribute_SourceLanguage"] = "en";
			bag["attribute_TargetLanguage"] = "fr";
			bag["attribute_ProjectFile"] = Path.Combine(mDir, project);
			return bag;
		}

		/// <summary>Aligns a two-paragraph English topic with its French translation (one sentence a paragraph).</summary>
		AlignFileEditor NewProject() {
			// The source has three sentences in two paragraphs, and the target one sentence in
			// each of three paragraphs. Segmentation gives three rows on each side, in matching
			// order.
			string en = Write("en/guide.htm", "<html><body><p>Open the file. Save it.</p><p>Close the window.</p></body></html>");
			string fr = Write("fr/guide.htm", "<html><body><p>Ouvrez le fichier.</p><p>Enregistrez-le.</p><p>Fermez la fenêtre.</p></body></html>");
			// TryInvoke is true only when the command was handled; the new alignment is then the
			// active editor.
			Assert.True(CommandRouter.TryInvoke(mMain, mMain, new FileAlignProjectCommand(), Bag(en, fr, "guide.lialign")));
			return (AlignFileEditor)mMain.FindActiveContainedEditor();
		}

		static string[] Column(AlignFileEditor editor, string column) {
			// Cell values in grid order; an empty Status cell reads as null.
			return editor.PaneView.GridView.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[column].Value).ToArray();
		}

		/// <summary>
		/// Cells are written "Column:row", so "Target:2" selects the third target cell. The
		/// selection is cleared first, so only the listed cells end up selected.
		/// </summary>
		static void Select(AlignFileEditor editor, params string[] cells) {
			DataGridView grid = editor.PaneView.GridView;
			grid.ClearSelection();
			foreach (string cell in cells)
				grid[cell.Split(':')[0], int.Parse(cell.Split(':')[1])].Selected = true;
		}

		static bool Run(AlignFileEditor editor, Command command) {
			// The editor is both target and context; false when the command is not handled.
			return CommandRouter.TryInvoke(editor, editor, command);
		}

		static bool Enabled(AlignFileEditor editor, Command command) {
			// Queries the command's state without running it.
			return CommandRouter.QueryState(editor, editor, command, null, false).Enabled;
		}

		[Fact]
		public void NewAlignProjectShowsBothFilesSegmentedSideBySideAndOpensAgainFromItsFile() {
			// After the shift-up at Target:2, the target rows read Ouvrez, Fermez, Enregistrez,
			// and that order is saved. Undo and Redo then change and restore the grid, and
			// reopening the project file shows the saved order.
			AlignFileEditor editor = NewProject();
			Assert.Equal("en", editor.SourceLanguage);
			Assert.Equal("fr", editor.TargetFile.Language);
			Assert.Equal(new[] { "Open the file.", "Save it.", "Close the window." }, Column(editor, "Source"));
			Assert.Equal(new[] { "Ouvrez le fichier.", "Enregistrez-le.", "Fermez la fenêtre." }, Column(editor, "Target"));

			Select(editor, "Target:2");
			Assert.True(Run(editor, new EditAlignShiftUpCommand()));
			Assert.True(CommandRouter.TryInvoke(editor, editor, new FileSaveCommand()));
			// an Undo after the Save leaves the grid other than the file: Save stays enabled, the title has its "*" (issue 37)
			Assert.True(Run(editor, new EditUndoCommand()));
			Assert.True(Enabled(editor, new FileSaveCommand()));
			Assert.EndsWith("*", editor.Title);
			Assert.True(Run(editor, new EditRedoCommand()));
			mMain.CloseCurrentProject();
			Assert.Empty(mMain.ContainedEditors);

			// Opening the .lialign file brings back the alignment; its current url is the source
			// topic.
			mMain.OpenEditorForUrl(new Url(Path.Combine(mDir, "guide.lialign")));
			editor = (AlignFileEditor)mMain.FindActiveContainedEditor();
			Assert.Equal("guide.htm", editor.CurrentUrl.Name);
			Assert.Equal(new[] { "Ouvrez le fichier.", "Fermez la fenêtre.", "Enregistrez-le." }, Column(editor, "Target"));
		}

		[Fact]
		public void AFileThatIsNotWellFormedMakesNoProjectAndAChangedAlignmentIsSavedOnlyWhenTheUserSaysSo() {
			var said = new List<string>();
			var answer = DialogResult.OK;
			// The lambda captures the variable answer, so each later assignment changes the reply
			// to the next question.
			UserAgent.Responder = (m, b) => { said.Add(m); return answer; };
			// The <p> is never closed, so the file is not well-formed XML.
			string bad = Write("bad.htm", "<html><body><p>Not closed.</body></html>");
			Assert.False(CommandRouter.TryInvoke(mMain, mMain, new FileAlignProjectCommand(), Bag(bad, bad, "bad.lialign")));
			Assert.StartsWith("Unable to create the align project", said.Single());
			// The failed command writes no project file and leaves no project open.
			Assert.False(File.Exists(Path.Combine(mDir, "bad.lialign")));
			Assert.Null(mMain.GetCurrentProject());

			AlignFileEditor editor = NewProject();
			Select(editor, "Source:0");
			// Shift down moves "Open the file." one row lower, so "Save it." becomes the first
			// source row.
			Assert.True(Run(editor, new EditAlignShiftDownCommand()));
			answer = DialogResult.Cancel;
			// Cancel to the save question stops the close, so the project stays open.
			mMain.CloseCurrentProject();
			Assert.NotNull(mMain.GetCurrentProject());
			// Yes saves and closes; reopening shows the shifted order from the file.
			answer = DialogResult.Yes;
			mMain.CloseCurrentProject();
			Assert.Null(mMain.GetCurrentProject());
			mMain.OpenEditorForUrl(new Url(Path.Combine(mDir, "guide.lialign")));
			Assert.Equal("Save it.", Column((AlignFileEditor)mMain.FindActiveContainedEditor(), "Source")[0]);
		}

		[Fact]
		public void TheWizardTakesTwoFilesTheirLanguagesAndNamesTheProjectAfterTheSource() {
			string en = Write("a.txt", "Hello.");
			string fr = Write("b.txt", "Bonjour.");
			string warned = null;
			// Only the last message is kept, since each click is checked right after it.
			UserAgent.Responder = (m, b) => { warned = m; return DialogResult.OK; };
			using (var wizard = new NewAlignProjectWizardDialog()) {
				wizard.Show();
				// The wizard's buttons are within the dialog.
				Assert.InRange(wizard.FinishButton.Parent.Right - wizard.FinishButton.Right, 0, wizard.ClientSize.Width);
				Assert.InRange(wizard.FinishButton.Right, 0, wizard.ClientSize.Width);
				Dialog page = wizard.CurrentPage;
				// Typed a letter at a time, the project's name follows the source's.
				foreach (char c in en)
					page.Controls["attribute_SourceFile"].Text += c;
				((ComboBox)page.Controls["attribute_SourceLanguage"]).SelectedValue = "en";
				((ComboBox)page.Controls["attribute_TargetLanguage"]).SelectedValue = "en";
				((Button)wizard.AcceptButton).PerformClick();
				Assert.Equal("Choose the translated file to align.", warned);
				page.Controls["attribute_TargetFile"].Text = fr;
				((Button)wizard.AcceptButton).PerformClick();
				Assert.Equal("The source and target language must differ.", warned);
				((ComboBox)page.Controls["attribute_TargetLanguage"]).SelectedValue = "fr";
				((Button)wizard.AcceptButton).PerformClick();
				Assert.Equal(DialogResult.OK, wizard.DialogResult);
				// The project file takes the source's name and folder: a.txt gives a.lialign.
				Assert.Equal(Path.Combine(mDir, "a.lialign"), wizard.PropertyBag.GetString("attribute_ProjectFile"));
				Assert.Equal("fr", wizard.PropertyBag.GetString("attribute_TargetLanguage"));
			}
		}

		[Fact]
		public void ShiftSwapAddRemoveSplitAndJoinEachChangeThePairsInOneUndoableStep() {
			AlignFileEditor editor = NewProject();
			string[] source = Column(editor, "Source");
			string[] target = Column(editor, "Target");

			Select(editor, "Target:0");
			// Shift down on Target:0 exchanges it with the row below: Ouvrez, Enregistrez, Fermez
			// becomes Enregistrez, Ouvrez, Fermez.
			Assert.True(Run(editor, new EditAlignShiftDownCommand()));
			Assert.Equal(new[] { "Enregistrez-le.", "Ouvrez le fichier.", "Fermez la fenêtre." }, Column(editor, "Target"));
			Assert.True(Run(editor, new EditUndoCommand()));
			Assert.Equal(target, Column(editor, "Target"));

			Select(editor, "Source:0", "Source:2");
			// The two selected source cells exchange places; the middle row is untouched.
			Assert.True(Run(editor, new EditAlignSwapCellsCommand()));
			Assert.Equal(new[] { "Close the window.", "Save it.", "Open the file." }, Column(editor, "Source"));
			Assert.True(Run(editor, new EditUndoCommand()));
			Assert.Equal(source, Column(editor, "Source"));

			// Add puts an empty row below the selected one; Remove takes the empty cell out again.
			Select(editor, "Source:0");
			// The new row is empty in both columns, so the later pairs stay aligned.
			Assert.True(Run(editor, new EditAddCellCommand()));
			Assert.Equal(new[] { "Open the file.", "", "Save it.", "Close the window." }, Column(editor, "Source"));
			Assert.Equal(new[] { "Ouvrez le fichier.", "", "Enregistrez-le.", "Fermez la fenêtre." }, Column(editor, "Target"));
			Select(editor, "Source:1", "Target:1");
			Assert.True(Run(editor, new EditRemoveCellCommand()));
			Assert.Equal(source, Column(editor, "Source"));
			Assert.Equal(target, Column(editor, "Target"));
			// The first Undo brings back the removed empty row (4 rows); the second removes the
			// row Add made.
			Assert.True(Run(editor, new EditUndoCommand()));
			Assert.Equal(4, editor.PaneView.GridView.RowCount);
			Assert.True(Run(editor, new EditUndoCommand()));
			Assert.Equal(source, Column(editor, "Source"));

			// Join the last two targets: the rows below move up and the empty last row goes.
			Select(editor, "Target:1", "Target:2");
			// The two targets are joined with one space, the rows below move up, and the last
			// target is left empty.
			Assert.True(Run(editor, new EditJoinSegmentsCommand()));
			Assert.Equal(new[] { "Ouvrez le fichier.", "Enregistrez-le. Fermez la fenêtre.", "" }, Column(editor, "Target"));

			// Split the first source at its space after "Open the": the right part goes to a new row below.
			Select(editor, "Source:0");
			// The split dialog is modal, so Run blocks in its message loop. A Windows Forms timer
			// ticks on that loop, finds the open dialog and answers it. The split point 9 is the
			// length of "Open the " (4 letters, space, 3 letters, space).
			var timer = new Timer { Interval = 50 };
			timer.Tick += (s, e) => {
				foreach (SplitSegmentDialog dialog in System.Windows.Forms.Application.OpenForms.OfType<SplitSegmentDialog>().ToList()) {
					// Stopped on the first dialog found, so a later tick cannot act on another
					// dialog.
					timer.Stop();
					dialog.SplitPoint = 9;
					dialog.DialogResult = DialogResult.OK;
				}
			};
			timer.Start();
			Assert.True(Run(editor, new EditSplitSegmentCommand()));
			timer.Dispose();
			Assert.Equal(new[] { "Open the ", "file.", "Save it.", "Close the window." }, Column(editor, "Source"));
			// The split adds an empty target row below, so "Enregistrez-le. Fermez la fenêtre."
			// moves to row 2.
			Assert.Equal(new[] { "Ouvrez le fichier.", "", "Enregistrez-le. Fermez la fenêtre.", "" }, Column(editor, "Target"));
			Assert.True(Run(editor, new EditUndoCommand()));
			Assert.Equal(source, Column(editor, "Source"));
			// Redo splits the whole segment again.
			Assert.True(Run(editor, new EditRedoCommand()));
			Assert.Equal(new[] { "Open the ", "file.", "Save it.", "Close the window." }, Column(editor, "Source"));
			// Two Undos remove the split and the join; every earlier edit was already undone, so
			// nothing is left to undo.
			Assert.True(Run(editor, new EditUndoCommand()));
			Assert.True(Run(editor, new EditUndoCommand()));
			Assert.Equal(target, Column(editor, "Target"));
			Assert.False(Enabled(editor, new EditUndoCommand()));
		}

		[Fact]
		public void EachEditIsOfferedOnlyForCellsItCanChange() {
			AlignFileEditor editor = NewProject();
			Select(editor, "Source:0");
			// Row 0 has no row above it; a single cell cannot be joined, and Remove refuses a cell
			// that is not empty.
			Assert.False(Enabled(editor, new EditAlignShiftUpCommand()));
			Assert.True(Enabled(editor, new EditAlignShiftDownCommand()));
			Assert.False(Enabled(editor, new EditRemoveCellCommand()));
			Assert.False(Enabled(editor, new EditJoinSegmentsCommand()));
			Assert.True(Enabled(editor, new EditSplitSegmentCommand()));
			// The last row has no row below it.
			Select(editor, "Source:2");
			Assert.False(Enabled(editor, new EditAlignShiftDownCommand()));
			// Cells in different columns cannot be swapped, and a split needs exactly one cell.
			Select(editor, "Source:0", "Target:1");
			Assert.False(Enabled(editor, new EditAlignSwapCellsCommand()));
			Assert.False(Enabled(editor, new EditSplitSegmentCommand()));
			// A join needs cells of one text column; a Status cell stops it.
			Select(editor, "Source:0", "Status:0");
			Assert.False(Enabled(editor, new EditJoinSegmentsCommand()));
		}

		[Fact]
		public void UploadPutsThePairsInTheMemoryAndMarksTheRowsUploaded() {
			AlignFileEditor editor = NewProject();
			var messages = new List<string>();
			// Every question is cancelled, and every message is kept for the checks below.
			UserAgent.Responder = (m, b) => { messages.Add(m); return DialogResult.Cancel; };
			// An empty setting leaves no memory attached, so the upload has nothing to write to.
			Registry.Shared.Set("TranslationMemory", "");
			Select(editor, "Source:0");
			// With no memory and the question cancelled, nothing is uploaded and the user is told where to get one.
			Assert.False(Run(editor, new ToolsUploadStringsCommand()));
			Assert.Contains(messages, m => m.StartsWith("Please choose or install one") || m.Contains("Translation menu"));

			Assert.True(mMain.AttachTranslationMemory(new Url(Path.Combine(mDir, "memory.lidb"))));
			// Only the selected row 0 is uploaded and marked.
			Assert.True(Run(editor, new ToolsUploadStringsCommand()));
			Assert.Equal(new[] { "Uploaded", null, null }, Column(editor, "Status"));
			// Upload All writes the two other rows and leaves row 0 unchanged, hence 2 new and 1
			// left.
			Assert.True(Run(editor, new ToolsUploadAllStringsCommand()));
			Assert.Equal(new[] { "Uploaded", "Uploaded", "Uploaded" }, Column(editor, "Status"));
			Assert.Contains("Uploaded 2 new segments, updated 0 segments.  Left 1 unchanged. 0 corrected from translation memory.", messages);
			// With every row marked, Upload All has nothing left and is disabled.
			Assert.False(Enabled(editor, new ToolsUploadAllStringsCommand()));

			ITranslationMemoryController tm = mMain.TranslationMemory;
			Assert.Equal("Enregistrez-le.", tm.Suggest("en", new TokenizedString("Save it."), "fr").First().TargetSegment.DisplayString);
			// The uploaded pair is found as an exact match, rank 100.
			Assert.Equal(100, tm.Suggest("en", new TokenizedString("Close the window."), "fr").First().Rank);

			// The marks are one undoable step.
			Assert.True(Run(editor, new EditUndoCommand()));
			Assert.Equal(new[] { "Uploaded", null, null }, Column(editor, "Status"));
		}

		[Fact]
		public void TheFileMapListsThePairsOfTwoFoldersOfTheChosenType() {
			Write("en/a.htm", "<html><body><p>One.</p></body></html>");
			Write("en/b.txt", "Two.");
			Write("en/c.txt", "Three.");
			// only.txt has no file of the same name in fr, so it forms no pair and is not listed.
			Write("en/only.txt", "No translation.");
			Write("fr/a.htm", "<html><body><p>Un.</p></body></html>");
			Write("fr/b.txt", "Deux.");
			Write("fr/c.txt", "Trois.");
			// Passing folders instead of files makes a project of every pair found in them.
			Assert.True(CommandRouter.TryInvoke(mMain, mMain, new FileAlignProjectCommand(), Bag(Path.Combine(mDir, "en"), Path.Combine(mDir, "fr"), "folders.lialign")));
			var map = (FileMapPaneView)mMain.FindPaneView(AlignMdiEditor.FileMapPaneName);
			Assert.Equal(new[] { "a.htm", "b.txt", "c.txt" }, map.List.Items.Cast<ListViewItem>().Select(i => i.Text));

			// The filter is passed as the command's argument; only the .txt pairs stay listed.
			Assert.True(CommandRouter.TryInvoke(mMain, mMain, new ViewFilterFilesCommand(), "txt"));
			Assert.Equal(new[] { "b.txt", "c.txt" }, map.List.Items.Cast<ListViewItem>().Select(i => i.Text));
			// The state query reports the filter now in force.
			CommandContext state = CommandRouter.QueryState(mMain, mMain, new ViewFilterFilesCommand(), null, true);
			Assert.Equal("txt", state.Value);

			map.List.Items[1].Selected = true;
			map.List.Items[1].Focused = true;
			// The second listed item is c.txt after filtering, so its pair's alignment opens.
			mMain.OpenEditorForUrl(((AlignFilePair)map.List.Items[1].Tag).SourceFile.Url);
			var editor = (AlignFileEditor)mMain.FindActiveContainedEditor();
			Assert.Equal(new[] { "Trois." }, Column(editor, "Target"));
		}
	}
}
