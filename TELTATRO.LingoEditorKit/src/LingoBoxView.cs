/*
 * Box view for the lingo editors with its own context menu and key handling. The menu is rebuilt
 * from commands each time it is built. Read-only views get no cut or paste, and previews get no
 * host-specific commands. Keys that the editor maps to accelerators run as commands before normal
 * key processing.
 */
using TELTATRO.XmlTextKit;
using TELTATRO.AppKit;

using TELTATRO.XmlTextApi;
using TELTATRO.LingoMdiEditorApi;

using System.Windows.Forms;

namespace TELTATRO.LingoEditorKit {
public class LingoBoxView : BoxView {
	public LingoBoxView (BoxLayout layout)
		: base (layout) { } // end of constructor

	protected override void BuildContextMenu () {
		StopTooltipTimer ();
		ContextMenuStrip = Command.NewContextMenuStrip (this);
		var menu = ContextMenuStrip;
		// Spell-check entries come first, and only when the selection has a primary spelling
		// error.
		if (BoxSelection.PrimarySpellError is var spellError && spellError != null) {
			BuildSpellCheckMenu (spellError, menu);
		}
		if (!ReadOnly)
			new EditCutCommand ().AddTo (this, menu);
		new EditCopyCommand ().AddTo (this, menu);
		new EditCopyXmlAsTextCommand ().AddTo (this, menu);
		if (!ReadOnly)
			new EditPasteCommand ().AddTo (this, menu);
		// Source copy, tag retrieval and termbase upload appear only in a LingoBoxViewHostControl
		// that is not a preview.
		if (BoxViewHostControl is LingoBoxViewHostControl host && !host.IsPreview) {
			Command.AddSeparatorTo (menu);
			new EditCopySourceCommand ().AddTo (this, menu);
			new EditRetrieveTagCommand ().AddTo (this, menu);
			new ToolsUploadTermbaseTermCommand ().AddTo (this, menu);
		}
		Command.AddSeparatorTo (menu);
		new ViewToggleShowSpaceCommand ().AddTo (this, menu);
    }

	public override bool OnEditCutCommand (CommandContext cc) {
		if (cc.InUpdate && ReadOnly) {
			cc.Enabled = false;
			return true;
		}
        var ret = base.OnEditCutCommand (cc);
        // A content change is reported only after a real cut has succeeded, not during the update
        // pass that only sets Enabled.
        if (ret && !cc.InUpdate) OnContentChanged ();
        return ret;
	}

	public override bool OnEditPasteCommand (CommandContext cc) {
		if (cc.InUpdate && ReadOnly) {
			cc.Enabled = false;
			return true;
		}
		return base.OnEditPasteCommand (cc);
	}

	protected override bool ProcessCmdKey (ref Message msg, Keys keyData) {
		// When an accelerator matches, the router's result is returned as is, so the key does not
		// go on to base handling.
		if (Editor.LookupAccelerator (keyData) is Command cmd) {
			return CommandRouter.TryInvoke (Editor, this, cmd);
		}
		return base.ProcessCmdKey (ref msg, keyData);
	} // end of ProcessCmdKey()
} // end of class LingoBoxView
} // end of namespace TELTATRO.LingoEditorKit
