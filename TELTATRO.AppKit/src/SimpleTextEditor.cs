/*
 * Loads a file into a multiline text box, counts edits, and writes the text back on save. The
 * mLoading counter keeps TextChanged from counting the text that Open puts in. Modified then
 * drives the title's asterisk, the Save command's enabled state and the prompt on close. The tool
 * strip is built on the first Open, and the info bar only when it is first asked for.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

using TELTATRO.CoreKit;
using TELTATRO.GridViewEditorKit;

namespace TELTATRO.AppKit {
	/// <summary>
	/// Edits a file as plain text in one text box, under an optional info bar and a tool strip.
	/// </summary>
	public class SimpleTextEditor : Editor, IModifiable {
		TextBox mTextBox;
		InfoBar mInfoBar;
		CustomToolStrip mToolStrip;
		bool mEnableInfoBar;
		/// <summary>
		/// Above zero while Open replaces the text, so those TextChanged events are not counted as
		/// edits.
		/// </summary>
		int mLoading;

		public SimpleTextEditor() {
			mTextBox = new TextBox { Multiline = true, ScrollBars = ScrollBars.Both, WordWrap = false, AcceptsTab = true, AcceptsReturn = true, Dock = DockStyle.Fill, Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 9f) };
			mTextBox.TextChanged += (s, e) => {
				// Each text change adds one. Typing three characters after Open leaves Modified at
				// 3, and the title then ends with "*".
				if (mLoading == 0)
					Modified++;
			};
			Controls.Add(mTextBox);
		}

		public TextBox TextBox {
			get { return mTextBox; }
		}

		public InfoBar InfoBar {
			get {
				if (mInfoBar == null) {
					// Created on first use with the current EnableInfoBar setting; InitInfoBar
					// lets a subclass fill it.
					mInfoBar = new InfoBar { Visible = mEnableInfoBar };
					Controls.Add(mInfoBar);
					InitInfoBar();
				}
				return mInfoBar;
			}
		}

		public bool EnableInfoBar {
			get { return mEnableInfoBar; }
			set {
				mEnableInfoBar = value;
				if (mInfoBar != null)
					mInfoBar.Visible = value;
			}
		}

		public string HelpSystemCSHID { get; set; }
		public virtual string TypeLabel { get { return null; } }
		public virtual string RegistryRoot { get { return GetType().Name; } }
		public virtual bool CanUseMenuStrip { get { return false; } }

		int mModified;

		public int Modified {
			get { return mModified; }
			set {
				mModified = value;
				if (mToolStrip != null)
					CommandRouter.UpdateItems(mToolStrip.Items);
			}
		}

		public override string Title {
			get { return CurrentUrl == null ? Text : CurrentUrl.Name + (Modified > 0 ? "*" : ""); }
		}

		/// <summary>Reads the file's text; the tool strip is built once the file is known.</summary>
		public void Open(IUrl url) {
			CurrentUrl = url;
			mLoading++;
			try {
				// A missing file opens as empty text. The finally block restores mLoading even if
				// reading throws.
				mTextBox.Text = url.DoesFileExist() ? File.ReadAllText(url.ToFileSystemPath()) : string.Empty;
			} finally {
				mLoading--;
			}
			// Set through the field because the tool strip may not exist yet; its items are
			// updated at the end of Open instead.
			mModified = 0;
			if (EnableInfoBar)
				InfoBar.BringToFront();
			if (mToolStrip == null) {
				mToolStrip = new CustomToolStrip { Dock = DockStyle.Top };
				// Built only on the first Open, so EnableInfoBar must already be true then for the
				// info bar toggle button to appear.
				BuildStandardToolStripItems(mToolStrip);
				Controls.Add(mToolStrip);
			}
			// The text box is brought to the front last, so it docks after the tool strip and info
			// bar and fills the space they leave.
			mTextBox.BringToFront();
			CommandRouter.UpdateItems(mToolStrip.Items);
		}

		/// <summary>Writes the text back (UTF-8); OnSaved follows a write.</summary>
		public virtual bool Save() {
			if (CurrentUrl == null)
				return false;
			try {
				// Written as UTF-8 without a byte order mark. Only I/O and access errors are
				// reported and give false; other exceptions pass to the caller.
				File.WriteAllText(CurrentUrl.ToFileSystemPath(), mTextBox.Text, new UTF8Encoding(false));
			} catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) {
				UA.ReportException(string.Format("Could not save {0}: {1}", CurrentUrl.Name, e.Message));
				return false;
			}
			Modified = 0;
			OnSaved();
			return true;
		}

		protected virtual void OnSaved() {
		}

		protected virtual void InitInfoBar() {
		}

		protected virtual void BuildStandardToolStripItems(ToolStrip strip) {
			if (!CanUseMenuStrip && TypeLabel != null)
				Command.AddLabelTo(strip, TypeLabel);
			new FileSaveCommand().AddTo(this, strip);
			if (EnableInfoBar) {
				Command.AddSeparatorTo(strip);
				new ViewToggleShowInfoBarCommand().AddTo(this, strip);
			}
		}

		public override bool OnCommand(CommandContext cc) {
			if (cc.Command is FileSaveCommand) {
				// In the update pass, Save is enabled only when there are unsaved edits. When the
				// command runs, a failed save marks it failed.
				if (cc.InUpdate)
					cc.Enabled = Modified > 0;
				else if (!Save())
					cc.Failed = true;
				return true;
			}
			if (cc.Command is ViewToggleShowInfoBarCommand) {
				if (cc.InUpdate)
					cc.Checked = EnableInfoBar;
				else
					EnableInfoBar = !EnableInfoBar;
				return true;
			}
			return base.OnCommand(cc);
		}

		public override bool PerformClose() {
			if (Modified == 0)
				return true;
			UA.Format("Save changes to {0}?", CurrentUrl == null ? Text : CurrentUrl.Name);
			// Yes closes only if the save succeeds, and No discards the edits. Cancel or any other
			// answer keeps the editor open.
			switch (UA.ConfirmYesNoCancel()) {
				case DialogResult.Yes:
					return Save();
				case DialogResult.No:
					return true;
			}
			return false;
		}
	}
}
