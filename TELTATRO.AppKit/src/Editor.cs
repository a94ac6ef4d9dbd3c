using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using TELTATRO.CoreKit;

namespace TELTATRO.AppKit {
	/// <summary>A project the main window holds open.</summary>
	public interface IProject {
		/// <summary>The files a translator works on, which find in files searches.</summary>
		IEnumerable<IUrl> TargetProjectFiles { get; }
	}

	/// <summary>
	/// A window's content that responds to commands. Contained editors have the main window as
	/// their owner; what concerns the whole program goes to the root editor.
	/// </summary>
	/// <summary>A document window of the program.</summary>
	public interface IEditor {
	}

	public class Editor : UserControl, IResponder, IEditor {
		UserAgent mUA = new UserAgent();

		public Editor OwnerEditor { get; set; }

		public Editor RootEditor {
			get { return OwnerEditor == null ? this : OwnerEditor.RootEditor; }
		}

		public virtual IUrl CurrentUrl { get; protected set; }

		public virtual string Title {
			get { return CurrentUrl != null ? CurrentUrl.Name : Text; }
		}

		public UserAgent UA {
			get { return mUA; }
		}

		public virtual bool OnCommand(CommandContext cc) {
			return false;
		}

		OperationManager mOperationManager;

		/// <summary>The undo history of the editor's document.</summary>
		public OperationManager OperationManager {
			get { return mOperationManager ?? (mOperationManager = new OperationManager(this as IModifiable)); }
		}

		public virtual Operation StartOperation(string name) {
			return OperationManager.StartOperation(name);
		}

		public virtual IResponder GetNextResponder() {
			return OwnerEditor;
		}

		/// <summary>The responder inside this editor that has the focus, else the editor.</summary>
		public virtual IResponder GetFirstResponder() {
			Control c = this;
			IResponder found = this;
			while (c is ContainerControl && ((ContainerControl)c).ActiveControl != null) {
				c = ((ContainerControl)c).ActiveControl;
				if (c is IResponder && !(c is Editor && c != this && ((Editor)c).OwnerEditor == this))
					found = (IResponder)c;
			}
			return found;
		}

		/// <summary>Asks to save or drop changes; false keeps the editor open.</summary>
		public virtual bool PerformClose() {
			return true;
		}

		public void Close() {
			MdiEditor root = RootEditor as MdiEditor;
			if (root != null && root != this)
				root.CloseEditor(this);
		}

		/// <summary>Called once the program's main window is first shown.</summary>
		public virtual void OnLaunched() {
		}

		/// <summary>Applies a changed property of the editor's file (as set in the File List); false when the editor keeps none.</summary>
		public virtual bool TryRunSetFilePropertyOperation(string key, string value) {
			return false;
		}

		public virtual bool LookupAccelerator(Keys keyData) {
			return false;
		}

		public virtual IProject GetCurrentProject() {
			return OwnerEditor == null ? null : OwnerEditor.GetCurrentProject();
		}

		public virtual void CloseCurrentProject() {
			if (OwnerEditor != null)
				OwnerEditor.CloseCurrentProject();
		}

		/// <summary>Above zero while the main window is closing a project or itself.</summary>
		public virtual int WithinClosing {
			get { return OwnerEditor == null ? 0 : OwnerEditor.WithinClosing; }
		}

		public virtual IEnumerable<Editor> ContainedEditors {
			get { return OwnerEditor == null ? Enumerable.Empty<Editor>() : OwnerEditor.ContainedEditors; }
		}

		public virtual Editor FindContainedEditor(IUrl url) {
			return url == null ? null : ContainedEditors.FirstOrDefault(e => Equals(e.CurrentUrl, url));
		}

		public virtual Editor FindActiveContainedEditor() {
			return OwnerEditor == null ? null : OwnerEditor.FindActiveContainedEditor();
		}

		public virtual void OpenEditorForUrl(IUrl url) {
			if (OwnerEditor != null)
				OwnerEditor.OpenEditorForUrl(url);
		}

		/// <summary>Opens a file for find in files and searches it; the hits go to the context's Results.</summary>
		public virtual void FindInFile(Url url, FindAndReplaceContext context) {
		}

		/// <summary>Shows the place a url points at (a find result's url carries its FindSelection as Tag).</summary>
		protected virtual void SelectFromUrl(IUrl url) {
		}

		internal void ShowFromUrl(IUrl url) {
			SelectFromUrl(url);
		}

		/// <summary>The termbases of the program, which the main window holds.</summary>
		public virtual ITermbaseAdminController TermbaseAdminController {
			get { return OwnerEditor == null ? null : OwnerEditor.TermbaseAdminController; }
		}

		public virtual PaneDock PaneDock {
			get { return OwnerEditor == null ? null : OwnerEditor.PaneDock; }
		}

		/// <summary>The context that reports to the main window's status bar.</summary>
		public virtual ExecContext ExecContext {
			get { return OwnerEditor == null ? null : OwnerEditor.ExecContext; }
		}

		/// <summary>The translation memory the main window is attached to, or null.</summary>
		public virtual ITranslationMemoryController TranslationMemory {
			get { return OwnerEditor == null ? null : OwnerEditor.TranslationMemory; }
		}

		/// <summary>The attached translation memory; when none is, the main window attaches the one chosen before or asks for one. Null when there is none.</summary>
		public virtual ITranslationMemoryController AssureTranslationMemoryProvider() {
			return OwnerEditor == null ? null : OwnerEditor.AssureTranslationMemoryProvider();
		}

		public object FindPaneView(string name) {
			Pane pane = RootEditor.PaneDock == null ? null : RootEditor.PaneDock.FindPane(name);
			return pane == null ? null : pane.View;
		}

		/// <summary>Fills the pane with the view its name calls for.</summary>
		public void LoadPaneView(Pane pane) {
			IPaneView view = NewPaneView(pane);
			if (view == null)
				return;
			if (view is PaneView)
				((PaneView)view).OwnerEditor = this;
			pane.View = view;
		}

		protected virtual IPaneView NewPaneView(Pane pane) {
			return OwnerEditor == null ? null : OwnerEditor.NewPaneView(pane);
		}
	}
}
