/*
 * Lays out side panes around a host control and gives each pane a title bar and one view. PaneDock
 * adds each pane with a splitter on the same side and tags the splitter with its pane, so both can
 * be removed together. Pane.View swaps the view control in under the title. Pane.PerformClose lets
 * a PaneView refuse to close before the pane leaves its dock. PaneView is a responder whose
 * unhandled commands pass on to its owning editor.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace TELTATRO.AppKit {
	public interface IPaneView {
		string Name { get; set; }
		bool Visible { get; set; }
		void SelectPrimary();
	}

	/// <summary>Makes the view for a pane by its name; null when the name is not its own.</summary>
	public interface IPaneLoader {
		IPaneView NewPaneView(Pane pane);
	}

	public enum PaneStyle {
		Classic,
		Document
	}

	/// <summary>A titled area docked at a side of the main window, holding one view.</summary>
	public class Pane : UserControl {
		Label mTitle = new Label { Dock = DockStyle.Top, Height = 20, BackColor = SystemColors.ActiveCaption, ForeColor = SystemColors.ActiveCaptionText, TextAlign = ContentAlignment.MiddleLeft };
		IPaneView mView;

		public Pane() {
			Controls.Add(mTitle);
			Width = 280;
			Height = 200;
		}

		public PaneStyle PaneStyle { get; set; }
		public Image Image { get; set; }
		public PaneDock PaneDock { get; set; }

		public string Title {
			get { return mTitle.Text; }
			set { mTitle.Text = value; }
		}

		public IPaneView View {
			get { return mView; }
			set {
				// The old view's control is removed first, so only one view sits in the pane at a
				// time. A view that is not a Control is stored but never shown.
				if (mView is Control)
					Controls.Remove((Control)mView);
				mView = value;
				var control = value as Control;
				if (control != null) {
					control.Dock = DockStyle.Fill;
					Controls.Add(control);
					// Bringing the view to the front of the z-order makes it dock after the Top
					// title label, so it fills the space under the title.
					control.BringToFront();
				}
			}
		}

		/// <summary>
		/// Only makes the pane visible and hands focus to the view; the z-order is not changed.
		/// </summary>
		public void BringPaneToFrontAndFocus() {
			Visible = true;
			if (mView != null)
				mView.SelectPrimary();
		}

		public bool PerformClose() {
			var view = mView as PaneView;
			// Only a PaneView can refuse to close; any other view is closed without being asked.
			// When the view refuses, the pane stays in its dock.
			if (view != null && !view.PerformClose())
				return false;
			if (PaneDock != null)
				PaneDock.RemovePane(this);
			return true;
		}
	}

	/// <summary>The panes around a window's documents.</summary>
	public class PaneDock {
		Control mHost;
		List<Pane> mPanes = new List<Pane>();

		public PaneDock(Control host) {
			mHost = host;
		}

		public IEnumerable<Pane> Panes {
			get { return mPanes; }
		}

		public Pane FindPane(string name) {
			// Matches Control.Name exactly. The first match wins, and null means no pane has that
			// name.
			return mPanes.FirstOrDefault(p => p.Name == name);
		}

		public Pane InstallPane(Pane pane) {
			pane.PaneDock = this;
			mPanes.Add(pane);
			// The splitter copies the pane's Dock at install time, so the pane's Dock side must be
			// set before this call.
			var splitter = new Splitter { Dock = pane.Dock, Tag = pane };
			mHost.Controls.Add(pane);
			mHost.Controls.Add(splitter);
			splitter.BringToFront();
			pane.BringToFront();
			// The document area fills what the panes leave; it must stay first in z-order.
			foreach (Control c in mHost.Controls.Cast<Control>().Where(c => c.Dock == DockStyle.Fill).ToList())
				c.BringToFront();
			return pane;
		}

		public void RemovePane(Pane pane) {
			mPanes.Remove(pane);
			// The Tag set in InstallPane lets the splitter made for this pane be found and removed
			// along with it.
			foreach (Control c in mHost.Controls.Cast<Control>().Where(c => c == pane || c.Tag == pane).ToList())
				mHost.Controls.Remove(c);
		}
	}

	/// <summary>The view inside a pane.</summary>
	public class PaneView : UserControl, IPaneView, IResponder {
		Label mEmptyNote = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Visible = false };
		UserAgent mUA = new UserAgent();

		public PaneView() {
			Controls.Add(mEmptyNote);
		}

		public Editor OwnerEditor { get; set; }

		public Editor RootEditor {
			get { return OwnerEditor == null ? null : OwnerEditor.RootEditor; }
		}

		public string HelpSystemCSHID { get; set; }
		public bool LocalContextMenu { get; set; }

		public virtual string RegistryRoot {
			get { return GetType().Name; }
		}

		public UserAgent UA {
			get { return mUA; }
		}

		/// <summary>Shows a note in place of the view's content, as when it has nothing to show.</summary>
		public void SetEmptyNote(string note) {
			mEmptyNote.Text = note;
			mEmptyNote.Visible = true;
			// Bringing the note to the front puts it over the view's other filling content until
			// ResetEmptyNote hides it.
			mEmptyNote.BringToFront();
		}

		public void ResetEmptyNote() {
			mEmptyNote.Visible = false;
		}

		public virtual void SelectPrimary() {
			Focus();
		}

		public virtual bool PerformClose() {
			return true;
		}

		public virtual bool OnCommand(CommandContext cc) {
			return false;
		}

		public virtual IResponder GetNextResponder() {
			// Commands this view does not handle go on to its owning editor. With no OwnerEditor,
			// the next responder is null.
			return OwnerEditor;
		}

		public virtual IResponder GetFirstResponder() {
			return this;
		}
	}
}
