/*
 * Shows dictionary terms for the word in whichever editing view last had focus, and writes a
 * chosen term back into that view. Each InitiateUpdate call walks up from the focused control to
 * find an ICurrentWordContext, remembers that view and its word, and calls LoadData when either
 * changes. LoadData looks the word up through the DictionaryManager property, which is built
 * lazily from the project's languages and cached in mDictionaryManager. The Project getter, the
 * refresh command and the no-project path each clear that cache. A double-click on a row, or the
 * retrieve command, sets the term as the remembered view's CurrentWord.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.LingoMdiEditorApi;
using TELTATRO.LingoProjectKit;
using TELTATRO.LingoTranslationDictionaryKit;

namespace TELTATRO.LingoEditorKit
{
  public class DictionaryPaneView : PaneView, IUIUpdateConsumer
  {
    #region Ctor
    public DictionaryPaneView()
    {
      Init();
      HelpSystemCSHID = "Dictionary_Window";
    }

    public CustomDataGridView Table
    {
      get
      {
        return mTable;
      }
    }
    #endregion
    #region Form Disposer

    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);
    }
    #endregion
    /// <summary>
    /// Only under the Am2Lingo branding does a missing project count as not loaded; under any other
    /// branding this is true even with no project, and DictionaryManager then falls back to its
    /// default languages.
    /// </summary>
    private bool HasLoadedProject
    {
      get
      {
        if (Branding.Name == Branding.Am2Lingo && mLastProject == null)
          return false;

        return true;
      }
    }

    public MdiEditor MdiEditor
    {
      get
      {
        return (MdiEditor)OwnerEditor.RootEditor;
      }
    }

    /// <summary>
    /// This getter has a side effect: when MdiEditor reports a project other than mLastProject, it
    /// stores it and drops the cached manager, so the next DictionaryManager read is built for the
    /// new project's languages.
    /// </summary>
    public LingoProject Project
    {
      get
      {
        var proj = (LingoProject)MdiEditor.GetCurrentProject();
        if (proj != mLastProject)
        {
          mLastProject = proj;
          mDictionaryManager = null;
        }
        return proj;
      }
    }

    public override string RegistryRoot
    {
      get
      {
        return "DictionaryPaneView";
      }
    }

    /// <summary>
    /// Gives the Term cell text of a row, or an empty string when the grid is missing or the index
    /// is out of range; e.g. -1 for "no current cell" yields "", which callers treat as "no term".
    /// </summary>
    public string this[int index]
    {
      get
      {
        if (mTable == null)
          return string.Empty;

        if (index < 0 || index >= mTable.RowCount)
          return string.Empty;

        return Table.Rows[index].Cells["Term"].Value.ToString();
      }
    }
    #region Context Menu
    /// <summary>
    /// The refresh item added here is handled by OnCommand through OnViewRefreshCommand.
    /// </summary>
    protected virtual void BuildContextMenu(ContextMenuStrip ms)
    {
      new ViewRefreshCommand().AddTo(this, ms);
    }

    #endregion
    #region Toolstrip
    CustomToolStrip mToolstrip;
    ToolStripLabel mCurrentWordLabel;

    public CustomToolStrip Toolstrip
    {
      get
      {
        return mToolstrip;
      }
    }

    /// <summary>
    /// InitiateUpdate writes to mCurrentWordLabel without a null check, so an override must still
    /// create it, for example by calling this base method.
    /// </summary>
    protected virtual void BuildToolStrip(ToolStrip ts)
    {
      mCurrentWordLabel = new ToolStripLabel();
      ts.Items.Add(mCurrentWordLabel);
    }

    #endregion
    #region Initialize
    private DictionaryDataGridView mTable;

    /// <summary>
    /// Runs from the constructor, so the grid, toolstrip and label exist before any InitiateUpdate
    /// call.
    /// </summary>
    public virtual void Init()
    {
      SuspendLayout();
      MinimumSize = new Size(50, 50);
      LocalContextMenu = true;

      mTable = new DictionaryDataGridView();
      mTable.Dock = DockStyle.Fill;
      mTable.BorderStyle = BorderStyle.Fixed3D;
      Controls.Add(mTable);

      mTable.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(mTable_CellDoubleClick);
      mTable.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(mTable_CellClick);
      mTable.SelectionChanged += new EventHandler(mTable_SelectionChanged);

      Controls.Add(mTable);

      mToolstrip = new CustomToolStrip();
      mToolstrip.Dock = DockStyle.Top;
      mToolstrip.AllowDrop = false;
      mToolstrip.AllowItemReorder = false;
      mToolstrip.AllowMerge = false;
      mToolstrip.GripStyle = ToolStripGripStyle.Hidden;
      CustomToolStripProfessionalRenderer r = new CustomToolStripProfessionalRenderer();
      r.EnableRenderToolStripBorder = false;
      r.EnableRenderToolStripBackground = true;
      r.EnableRoundBorder = false;
      mToolstrip.Renderer = r;
      // The toolstrip is added after the grid, so it docks to the top edge first and the
      // fill-docked grid takes the remaining space.
      Controls.Add(mToolstrip);

      mTable.Init();
      mTable.ContextMenuStrip = NewContextMenuStrip();
      BuildToolStrip(mToolstrip);

      ResumeLayout();
    }

    public ContextMenuStrip NewContextMenuStrip()
    {
      var cms = Command.NewContextMenuStrip(this);
      BuildContextMenu(cms);
      return cms;
    }

    #endregion
    #region PaneView Overrides
    public override void SelectPrimary()
    {
      mTable.Select();
    }
    #endregion
    #region Logics

    DictionaryManager mDictionaryManager;

    /// <summary>
    /// Default languages are "en" to "ja". A project supplies both languages. With no project, an
    /// active LocalizationEditor supplies only the target, and the source stays "en". The result is
    /// cached until Project sees a switch, a refresh runs, or no project is loaded.
    /// </summary>
    public DictionaryManager DictionaryManager
    {
      get
      {
        if (mDictionaryManager == null)
        {
          string sl = "en";
          string tl = "ja";
          if (Project != null)
          {
            sl = Project.SourceLanguage;
            tl = Project.Language;
          }
          else if (RootEditor != null)
          {
            var localizationEditor = RootEditor.FindActiveContainedEditor() as TELTATRO.LocalizationEditorKit.LocalizationEditor;
            if (localizationEditor != null)
            {
              tl = localizationEditor.TargetLanguage;
            }
          }


          mDictionaryManager = new DictionaryManager(sl, tl);
        }
        return mDictionaryManager;
      }

    }

    /// <summary>
    /// Greater than zero while LoadData is filling the grid; InitiateUpdate and the selection
    /// handler return early then, so refilling the grid does not start another lookup.
    /// </summary>
    int mInLoading = 0;

    /// <summary>
    /// Reads mLastView without a null check, so callers must have set it: InitiateUpdate does so
    /// before calling, and refresh is enabled only while a view is remembered.
    /// </summary>
    protected void LoadData()
    {
      try
      {
        mInLoading++;
        string text = mLastView.CurrentWord;
        if (!string.IsNullOrEmpty(text))
        {
          IList<IDictionaryTerm> terms = DictionaryManager.Lookup(text);
          mTable.LoadTerms(terms);
        }
        else
        {
          // No word, no terms: the last word's terms would be taken for it.
          mTable.LoadTerms(null);
        }
      }
      finally
      {
        // Runs in finally so the counter goes back down even when the lookup throws; otherwise
        // later updates would be skipped for good.
        mInLoading--;
      }

    }

    private LingoProject mLastProject = null;
    #endregion
    #region Auto-Update

    /// <summary>
    /// mLastView is the view being followed and mLastWord the word last looked up for it; each
    /// update compares against them to decide whether to reload.
    /// </summary>
    ICurrentWordContext mLastView = null;
    string mLastWord;

    public void InitiateUpdate()
    {
      if (mInLoading > 0)
      {
        return;
      }

      // Reading Project here also clears the cached manager when the project has switched.
      if (mLastProject != Project)
      {
        mLastProject = Project;
      }

      if (!HasLoadedProject)
      {
        mTable.Rows.Clear();
        SetEmptyNote("(no project loaded)");
        mDictionaryManager = null;
        return;
      }

      if (DictionaryManager == null)
      {
        mTable.Rows.Clear();
        SetEmptyNote("(no dictionaries available)");
        return;
      }

      // While the pane itself has focus, for example when the user is clicking rows, tracking
      // pauses, so mLastView keeps pointing at the editor the user came from and a double-click
      // writes back there.
      if (ContainsFocus)
      {
        mToolstrip.UpdateUI();
        return;
      }

      ResetEmptyNote();

      bool wordchanged = false;

      ICurrentWordContext newView = FindView(Win32Wrapper.FocusedControl);
      if (newView != null && newView != mLastView)
      {
        Control c = (Control)newView;
        // Removing the handler first keeps repeated calls for the same control from subscribing
        // twice.
        c.Disposed -= LastViewDisposed;
        c.Disposed += LastViewDisposed;


        // A read-only view is not adopted: mLastView stays the earlier view, so terms are never
        // written into read-only text.
        if (newView.ReadOnly)
        {
          return;
        }
      }
      // With no word view in focus, the previous view's terms stay shown; the note appears only
      // when no view has been followed yet.
      if (newView == null)
      {
        if (mLastView == null)
        {
          mCurrentWordLabel.Text = "";
          SetEmptyNote("(no selection available)");
        }
        return;
      }

      // A switch to another view counts as a change even if both hold the same word, so the terms
      // are reloaded.
      if (newView != mLastView)
      {
        mLastView = newView;
        if (mLastView != null)
          mLastWord = newView.CurrentWord;
        wordchanged = true;
      }
      else if (mLastView != null)
      {
        if (mLastWord != mLastView.CurrentWord)
        {
          mLastWord = mLastView.CurrentWord;
          wordchanged = true;
        }
      }

      if (mLastWord == null)
      {
        mCurrentWordLabel.Text = "";
        SetEmptyNote("(no selection available)");
        return;
      }

      if (wordchanged)
      {
        mCurrentWordLabel.Text = "Current: " + mLastWord;

        ResetEmptyNote();
        LoadData();
      }
      mToolstrip.UpdateUI();
    }

    /// <summary>
    /// Unhooks itself and forgets the view if it is the one being followed, so later updates do not
    /// read a disposed control.
    /// </summary>
    void LastViewDisposed(object sender, EventArgs e)
    {
      Control c = (Control)sender;
      c.Disposed -= LastViewDisposed;
      if ((Control)mLastView == c)
      {
        mLastView = null;
      }
    }

    /// <summary>
    /// Returns the nearest ancestor (or the control itself) that implements ICurrentWordContext;
    /// e.g. a focused text box inside such a control yields that control, and a chain with none
    /// yields null.
    /// </summary>
    ICurrentWordContext FindView(Control control)
    {
      while (control != null)
      {
        if (control is ICurrentWordContext)
        {
          return (ICurrentWordContext)control;
        }

        control = control.Parent;
      }

      return null;
    }
    #endregion
    #region Handlers

    public override bool OnCommand(CommandContext cc)
    {
      if (cc.Command is ViewRefreshCommand)
        return OnViewRefreshCommand(cc);
      if (cc.Command is EditRetrieveDictionaryTermCommand)
        return OnEditRetrieveDictionaryTermCommand(cc);
      return base.OnCommand(cc);
    }

    /// <summary>
    /// Puts the term of the selected row in place of the current word, as a double-click does.
    /// </summary>
    bool OnEditRetrieveDictionaryTermCommand(CommandContext cc)
    {
      // -1 when no cell is current; the indexer maps that to "", so the command is disabled and
      // the double-click path returns early.
      int row = mTable.CurrentCell == null ? -1 : mTable.CurrentCell.RowIndex;
      if (cc.InUpdate)
      {
        cc.Enabled = mLastView != null && this[row].Length > 0;
        return true;
      }
      // Reuses the double-click handler on column 0 of the current row.
      mTable_CellDoubleClick(mTable, new DataGridViewCellEventArgs(0, row));
      return true;
    }

    /// <summary>
    /// Builds the dictionary manager again, so dictionaries put in place since are found, and looks
    /// the current word up once more.
    /// </summary>
    bool OnViewRefreshCommand(CommandContext cc)
    {
      if (cc.InUpdate)
      {
        // Enabled only while a view is followed, because LoadData reads mLastView.
        cc.Enabled = mLastView != null;
        return true;
      }
      // Dropping the cached manager makes the next DictionaryManager read build a new one.
      mDictionaryManager = null;
      LoadData();
      return true;
    }

    void mTable_SelectionChanged(object sender, EventArgs e)
    {
      if (mInLoading > 0)
        return;
    }

    private void mTable_CellClick(object sender, DataGridViewCellEventArgs e)
    {
    }

    private void mTable_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
    {
      // An empty term or no followed view leaves the view untouched.
      string text = this[e.RowIndex];
      if (string.IsNullOrEmpty(text) || mLastView == null)
        return;

      mLastView.CurrentWord = text;
    }
    #endregion
    protected override void OnLayout(LayoutEventArgs e)
    {
      base.OnLayout(e);
    }
  }
}
