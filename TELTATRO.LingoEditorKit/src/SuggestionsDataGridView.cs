/*
 * Read-only grid of translation-memory suggestions, showing match rank, source and translation.
 * Init builds the columns and a context menu once. LoadSuggestions refills the rows and keeps the
 * menu's Delete entry only while there are suggestions. Each row carries its suggestion in Tag,
 * and its source and translation cells carry their segments. Cut, copy and paste are disabled, and
 * the Delete key goes to EditDeleteSuggestionCommand.
 */
using System.Windows.Forms;
using System.Linq;
using System.Collections.Generic;

using TELTATRO.AppKit;

namespace TELTATRO.LingoEditorKit {
public class SuggestionsDataGridView : CustomDataGridView {
    public SuggestionsDataGridView () {
        Init ();
    }

    public void Init () {
        // Layout is resumed in finally, so a failure while building columns cannot leave it
        // suspended.
        try {
            SuspendLayout ();
            Rows.Clear();
            Columns.Clear();
            AllowUserToAddRows = false;
            AllowUserToDeleteRows = false;
            AllowUserToOrderColumns = false;
            AllowUserToResizeColumns = true;
            AllowUserToResizeRows = false;
            BackgroundColor = System.Drawing.Color.White;
            RowHeadersVisible = true;	// use to display @Index value.
            DisplayRowIndeces = true;
            SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            MultiSelect = false;
            // Rows grow to fit wrapped text, so long segments are shown in full. The source and
            // translation columns share the remaining width.
            AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            DefaultCellStyle = new DataGridViewCellStyle () { WrapMode = DataGridViewTriState.True };

            var rank = new DataGridViewTextBoxColumn ();
            rank.Name = "Rank";
            rank.HeaderText = "% Match";
            rank.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            rank.Resizable = DataGridViewTriState.True;
            rank.SortMode = DataGridViewColumnSortMode.NotSortable;
            rank.ReadOnly = true;
            Columns.Add (rank);

            var source = new DataGridViewTextBoxColumn ();
            source.Name = "Source";
            source.HeaderText = "Source";
            source.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            source.Resizable = DataGridViewTriState.True;
            source.SortMode = DataGridViewColumnSortMode.NotSortable;
            source.ReadOnly = true;
            Columns.Add (source);

            var translation = new DataGridViewTextBoxColumn ();
            translation.Name = "Translation";
            translation.HeaderText = "Translation";
            translation.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            translation.Resizable = DataGridViewTriState.True;
            translation.SortMode = DataGridViewColumnSortMode.NotSortable;
            translation.ReadOnly = true;
            Columns.Add (translation);
            BuildContextMenu ();
        } finally {
            ResumeLayout ();
        }
    }

    public void LoadSuggestions (IEnumerable<ITranslationSuggestion> result) {
        Rows.Clear();
        // Count() enumerates the sequence, and foreach enumerates it again. An empty result shows
        // the note and removes Delete from the menu.
        if (result == null || result.Count() == 0) {
            SetEmptyNote ("(no suggestions found)");
            RebuildContextMenu (false);
            return;
        }
        try {
            RebuildContextMenu (true);
            // The load counter is raised while rows are added and lowered in finally, even if
            // filling a row throws.
            mInLoad++;
            foreach (var r in result) {
                ResetEmptyNote ();
                var i = Rows.Add();
                var row = Rows[i];
                // Keeping the suggestion and its segments in tags lets commands reach them from
                // the selected row.
                row.Tag = r;
                row.Cells["Rank"].Value = r.Rank;
                row.Cells["Source"].Value = r.SourceSegment.DisplayString;
                row.Cells["Translation"].Value = r.TargetSegment.DisplayString;
                row.Cells["Source"].Tag = r.SourceSegment;
                row.Cells["Translation"].Tag = r.TargetSegment;
            }
        } finally {
            mInLoad--;
        }
    }

    /// <summary>
    /// Cut, copy and paste are shown disabled. If invoked anyway, they report the command as
    /// handled and do nothing.
    /// </summary>
    protected override bool OnEditCutCommand (CommandContext cc) {
        if (cc.InUpdate) {
            cc.Enabled = false;
            return true;
        }
        return true;
    } // end of OnEditCutCommand()

    protected override bool OnEditCopyCommand (CommandContext cc) {
        if (cc.InUpdate) {
            cc.Enabled = false;
            return true;
        }
        return true;
    } // end of OnEditCopyCommand()

    protected override bool OnEditPasteCommand (CommandContext cc) {
        if (cc.InUpdate) {
            cc.Enabled = false;
            return true;
        }
        return true;
    } // end of OnEditPasteCommand()

    /// <summary>
    /// Returning false means this grid does not handle the general Delete command.
    /// </summary>
    protected override bool OnEditDeleteCommand (CommandContext cc) {
            // No command
        return false;
    } // end of OnEditDeleteCommand()

    /// <summary>
    /// The Delete key runs the context menu's Delete, whose shortcut it shows.
    /// </summary>
    protected override bool ProcessCmdKey (ref Message msg, Keys keyData) {
        // If the router does not run the command, the key falls through to base handling.
        if (keyData == Keys.Delete && CommandRouter.TryInvoke (this, this, new EditDeleteSuggestionCommand ()))
            return true;
        return base.ProcessCmdKey (ref msg, keyData);
    }
    /// <summary>
    /// The menu is created only when none exists, so calling Init again keeps the existing menu.
    /// </summary>
    protected virtual void BuildContextMenu () {
        if (ContextMenuStrip != null)
            return;
        var menu = new ContextMenuStrip ();
        menu.Items.Clear();
        new EditDeleteSuggestionCommand ().AddTo (this, menu);
        ContextMenuStrip = menu;
    }

    /// <summary>
    /// Without a menu there is nothing to rebuild. Otherwise the items are cleared, and Delete is
    /// added back only when suggestions are present.
    /// </summary>
    private void RebuildContextMenu (bool hasSuggestionsAndCanDelete) {
        if (ContextMenuStrip == null)
            return;
        ContextMenuStrip.Items.Clear();
        if (hasSuggestionsAndCanDelete) {
            new EditDeleteSuggestionCommand ().AddTo (this, ContextMenuStrip);
        }
    }
}
} // end of namespace TELTATRO.LingoEditorKit
