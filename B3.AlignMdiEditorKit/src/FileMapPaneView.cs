using System;
using System.Linq;
using System.Windows.Forms;

using TELTATRO.AlignFileEditorKit;
using TELTATRO.AppKit;

namespace B3.AlignMdiEditorKit {
	/// <summary>
	/// The File Map: the file pairs of the align project, each source file beside its translation,
	/// of the file type chosen in the "Type:" box. Opening an entry opens the pair's alignment.
	/// </summary>
	public class FileMapPaneView : PaneView {
		readonly ListView mList = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };

		public FileMapPaneView() {
			mList.Columns.Add("Source", 160);
			mList.Columns.Add("Target", 160);
			mList.Columns.Add("Type", 50);
			mList.ItemActivate += (s, e) => OpenSelected();
			Controls.Add(mList);
			mList.BringToFront();
		}

		public ListView List {
			get { return mList; }
		}

		/// <summary>Lists the pairs of the project whose type is the filter's ("" lists all).</summary>
		public void Reload(AlignProject project, string fileType) {
			mList.BeginUpdate();
			mList.Items.Clear();
			if (project != null) {
				foreach (AlignFilePair pair in project.Pairs.Where(p => string.IsNullOrEmpty(fileType) || p.FileType == fileType)) {
					var item = new ListViewItem(new[] { pair.SourceFile.Url.Name, pair.TargetFile.Url.Name, pair.FileType }) { Tag = pair, ToolTipText = pair.SourceFile.Url.ToUIString() };
					mList.Items.Add(item);
				}
			}
			mList.EndUpdate();
		}

		void OpenSelected() {
			AlignFilePair pair = mList.SelectedItems.Count == 0 ? null : mList.SelectedItems[0].Tag as AlignFilePair;
			if (pair != null && OwnerEditor != null)
				OwnerEditor.OpenEditorForUrl(pair.SourceFile.Url);
		}

		public override void SelectPrimary() {
			mList.Focus();
		}
	}
}
