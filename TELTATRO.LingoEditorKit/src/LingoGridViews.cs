/*
 * Grid panes for the Lingo editor. LingoGridViewPaneView maps shown rows to source rows through a
 * hidden one-based "SortOrder" column shifted by the editor's Offset. It writes
 * "row/N/attribute/Prop" paths into cells and runs replace-all through the selected segment's box
 * view. Its copy, cut, paste and delete commands stay disabled. LingoDatabaseGridViewPaneView
 * allows delete and offers the XLIFF text of the selected tokenized rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using TELTATRO.AppKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;
using TELTATRO.GridViewEditorKit;
using TELTATRO.LingoProjectKit;
using TELTATRO.SqlKit;
using TELTATRO.XmlTextKit;

namespace TELTATRO.LingoEditorKit
{
  public class LingoGridViewPaneView : GridViewPaneView
  {
    public LingoGridViewPaneView()
    {
      AllowUserToResizeRows = true;
      AllowUserToResizeColumns = true;
      AllowUserToDeleteRows = false;
      AllowUserToAddRows = false;
      SelectionMode = DataGridViewSelectionMode.FullRowSelect;
    }

    protected LingoEditor LingoEditor
    {
      get
      {
        return Editor as LingoEditor;
      }
    }

    /// <summary>
    /// Example: SortOrder 12 with Offset 10 gives 12 - 1 - 10 = 1. A missing SortOrder reads as 0,
    /// giving -1 before the offset; any negative result falls back to the shown row.
    /// </summary>
    public override int DisplayIndex2SrcIndex(int displayrow)
    {
      int r = Value.GetIntValue(this["SortOrder", displayrow].Value, 0) - 1;

      r -= LingoEditor.Offset;
      if (r < 0)
      {
        return displayrow;
      }

      return r;
    }

    /// <summary>
    /// Inverse of DisplayIndex2SrcIndex: source row 1 with Offset 10 looks for SortOrder 12. No
    /// match returns 0 (the first row), and more than one match makes SingleOrDefault throw.
    /// </summary>
    public override int SourceIndex2DisplayIndex(int srcrow)
    {
      if (Rows.Count == 0)
        return srcrow;

      return Rows.Cast<DataGridViewRow>()
        .Where(row => (int)row.Cells["SortOrder"].Value == srcrow + LingoEditor.Offset + 1)
        .Select(row => row.Index)
        .SingleOrDefault();
    }

    /// <summary>Rows are set by their shown place; a change keeps their place as loaded.</summary>
    public override int RowKey(int row)
    {
      return DisplayIndex2SrcIndex(row);
    }

    public override int RowOfKey(int key)
    {
      return SourceIndex2DisplayIndex(key);
    }

    public BoxViewHostControl SelectedSegmentControl { get; set; }
    /// <summary>
    /// Ignored while an operation is running. Paths not starting with "row" go to the base class.
    /// E.g. "row/3/attribute/Target" maps the property to a column through the editor and, if the
    /// grid has that column, sets shown row 3.
    /// </summary>
    public override void SetPath(PropertyPath path, object val)
    {
      if (InOperation > 0)
        return;

      if (path.TryGetAt(0) != "row")
      {
        base.SetPath(path, val);
        return;
      }

      int index = int.Parse(path.TryGetAt(1));
      string rowcat = path.TryGetAt(2);

      if (rowcat == "attribute")
      {
        string propname = path.TryGetAt(3);
        string colname = Editor.MapPropertyToColumn(propname);
        if (Columns.Contains(colname))
        {
          base[colname, index].Value = val;
        }
      }
    }
    /// <summary>
    /// Each found selection hands the replacement to the selected segment's box view, and the
    /// per-call counts are summed. All changes fall under one operation named after the phrase,
    /// which runs once the loop ends. The cleared find state makes the search start fresh.
    /// </summary>
    public override int ReplaceAll(FindAndReplaceContext fc)
    {
      if (!SupportsReplace)
        return 0;

      int r = 0;
      ClearCurrentFindSelection();
      FindAndReplaceStartSelection = null;

      Editor editor = CommandRouter.FindEditor(this);
      Operation op = editor.StartOperation(string.Format("Replace All \"{0}\"", fc.Phrase));

      for (FindSelection sel = Find(fc); sel != null; sel = Find(fc))
      {
        r += SelectedSegmentControl.BoxView.ReplaceAll(fc);
      }
      op.TryRunWithUI();
      EndEdit();
      return r;
    }
    public bool FindingInFiles { get; set; }

    #region OnCommands
    /// <summary>
    /// The four edit commands are routed to the overrides below rather than the base grid's
    /// handling.
    /// </summary>
    public override bool OnCommand(CommandContext cc)
    {
      if (cc.Command is EditCopyCommand)
      {
        return OnEditCopyCommand(cc);
      }
      if (cc.Command is EditCutCommand)
      {
        return OnEditCutCommand(cc);
      }
      if (cc.Command is EditPasteCommand)
      {
        return OnEditPasteCommand(cc);
      }
      if (cc.Command is EditDeleteCommand)
      {
        return OnEditDeleteCommand(cc);
      }
      return base.OnCommand(cc);
    }

    /// <summary>
    /// Reports the command as handled and disabled, so the base copy never runs in this pane; cut,
    /// delete and paste below do the same.
    /// </summary>
    protected override bool OnEditCopyCommand(CommandContext cc)
    {
      if (cc.InUpdate)
      {
        cc.Enabled = false;
      }
      return true;
    }

    protected override bool OnEditCutCommand(CommandContext cc)
    {
      if (cc.InUpdate)
      {
        cc.Enabled = false;
      }
      return true;
    }

    protected override bool OnEditDeleteCommand(CommandContext cc)
    {
      if (cc.InUpdate)
      {
        cc.Enabled = false;
      }
      return true;
    }

    protected override bool OnEditPasteCommand(CommandContext cc)
    {
      if (cc.InUpdate)
      {
        cc.Enabled = false;
      }
      return true;
    }
    #endregion
  }

  public class LingoDatabaseGridViewPaneView : LingoGridViewPaneView
  {
    public LingoDatabaseGridViewPaneView()
    {
      AllowUserToResizeRows = false;
      AllowUserToResizeColumns = true;
      AllowUserToDeleteRows = true;
      AllowUserToAddRows = false;
      SelectionMode = DataGridViewSelectionMode.FullRowSelect;
      RowHeadersVisible = false;
    }

    /// <summary>
    /// The format is ignored. Each selected row object that is an ITokenizedString adds one line of
    /// XLIFF text; other objects are skipped, and an empty selection gives "".
    /// </summary>
    public override object ProvideData(string format)
    {
      StringBuilder sb = new StringBuilder();
      foreach (object o in Selection.Rows)
      {
        if (o is ITokenizedString)
        {
          sb.AppendLine(((ITokenizedString)o).XliffString);
        }
      }
      return sb.ToString();
    }

    /// <summary>
    /// Unlike the base pane, delete is enabled whenever a selection object exists.
    /// </summary>
    protected override bool OnEditDeleteCommand(CommandContext cc)
    {
      if (cc.InUpdate)
      {
        cc.Enabled = Selection != null;
        return true;
      }

      Delete();
      return true;
    }


  }
}
