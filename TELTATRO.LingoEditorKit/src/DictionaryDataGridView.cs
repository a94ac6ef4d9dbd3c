/*
 * Shows dictionary lookup results as a read-only grid with term, dictionary, class and path
 * columns. The constructor builds the columns through Init, and LoadTerms then replaces every row
 * with one row per term. Cells are filled by column name, so the names set in Init must match the
 * ones LoadTerms uses.
 */
using System.Windows.Forms;
using System.Collections.Generic;

using TELTATRO.AppKit;

namespace TELTATRO.LingoEditorKit {
public class DictionaryDataGridView : CustomDataGridView {
    public DictionaryDataGridView () {
        Init ();
    }

    /// <summary>
    /// Clears both rows and columns before adding columns, so calling it again resets the grid to
    /// the four data columns plus the filler instead of adding duplicates. Users can select only
    /// one whole row at a time.
    /// </summary>
    public void Init () {
        Rows.Clear();
        Columns.Clear();
        AllowUserToAddRows = false;
        AllowUserToDeleteRows = false;
        AllowUserToOrderColumns = true;
        AllowUserToResizeColumns = true;
        AllowUserToResizeRows = false;
        BackgroundColor = System.Drawing.Color.White;
        RowHeadersVisible = true;	// use to display @Index value.
        DisplayRowIndeces = true;
        SelectionMode = DataGridViewSelectionMode.FullRowSelect;
        MultiSelect = false;

        var t = new DataGridViewTextBoxColumn ();
        t.Name = "Term";
        t.HeaderText = "Term";
        t.AutoSizeMode = DataGridViewAutoSizeColumnMode.NotSet;
        t.Resizable = DataGridViewTriState.True;
        t.ReadOnly = true;
        Columns.Add (t);

        var d = new DataGridViewTextBoxColumn ();
        d.Name = "Dictionary";
        d.HeaderText = "Dictionary";
        d.AutoSizeMode = DataGridViewAutoSizeColumnMode.NotSet;
        d.Resizable = DataGridViewTriState.True;
        d.ReadOnly = true;
        Columns.Add (d);

        var c = new DataGridViewTextBoxColumn ();
        c.Name = "Class";
        c.HeaderText = "Class";
        c.AutoSizeMode = DataGridViewAutoSizeColumnMode.NotSet;
        c.Resizable = DataGridViewTriState.True;
        c.ReadOnly = true;
        Columns.Add (c);

        var p = new DataGridViewTextBoxColumn ();
        p.Name = "Path";
        p.HeaderText = "Path";
        p.AutoSizeMode = DataGridViewAutoSizeColumnMode.NotSet;
        p.Resizable = DataGridViewTriState.True;
        p.ReadOnly = true;
        Columns.Add (p);
        
        // The header-less filler column takes up the remaining width in Fill mode and cannot be
        // resized, so the four data columns keep their own widths.
        var f = new DataGridViewTextBoxColumn ();
        f.Name = "Filler";
        f.HeaderText = "";
        f.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
        f.Resizable = DataGridViewTriState.False;
        f.ReadOnly = true;
        Columns.Add (f);
    }

    /// <summary>
    /// A null or empty list leaves the grid cleared. Otherwise each term's dictionary supplies its
    /// name without extension and its folder as a file-system path.
    /// </summary>
    public void LoadTerms (IList<IDictionaryTerm> result) {
        Rows.Clear();
        if (result != null) {
            foreach (var r in result) {
                ResetEmptyNote ();
                var i = Rows.Add();
                var row = Rows[i];
                row.Cells["Term"].Value = r.ResultTerm;
                row.Cells["Dictionary"].Value = r.Dictionary.NameWithoutExtension;
                row.Cells["Path"].Value = r.Dictionary.ToFolder().ToFileSystemPath();
                row.Cells["Class"].Value = r.TermClass;
            }
        }
        // This runs after the loop, so the note appears only when no row was added.
        if (Rows.Count == 0)
            SetEmptyNote ("(no suggestions found)");
    }

    protected override void OnCellPainting(DataGridViewCellPaintingEventArgs e) {
        base.OnCellPainting(e);
    }
}
} // end of namespace TELTATRO.LingoEditorKit
