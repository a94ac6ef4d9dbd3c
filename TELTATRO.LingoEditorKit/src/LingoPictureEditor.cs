/*
 * XLIFF editor for pictures. It adds a preview pane that can be swapped with the normal pane, and
 * a command that replaces the background image in the skeleton. Init creates the preview pane and
 * OnOpened opens it, both only for non-worker editors. Because of this, IsPreviewing and both
 * command handlers assume a non-worker instance. OnCommand sends the two toolbar commands to their
 * handlers. The source, target and skeleton documents are loaded lazily and then cached.
 */
using TELTATRO.AppKit;
using TELTATRO.XmlKit;
using TELTATRO.CoreKit;
using TELTATRO.LingoMdiEditorApi;
using TELTATRO.LingoProjectKit;

using System.Xml;
using System.Windows.Forms;

namespace TELTATRO.LingoEditorKit {
public class LingoPictureEditor : LingoXliffEditor, ILingoPreviewingEditor, IOperationOriginator {
	/// <summary>
	/// IsPreviewing reads the pane's visibility, so it needs the pane that Init creates.
	/// </summary>
	protected	PreviewPaneView  PreviewPane { get; set; }
	protected	bool			 IsPreviewing { get { return PreviewPane.Visible; } }

	XmlDocument						mSkeletonDocument;
	XmlDocument						mSourceDocument;
	XmlDocument						mTargetDocument;

	/// <summary>
	/// Built once from the preview template, with its img element pointing at the current URL.
	/// SourceDocument does the same with the project's source URL for that file.
	/// </summary>
	public XmlDocument TargetDocument {
		get {
			if (mTargetDocument != null)
				return mTargetDocument;
			mTargetDocument = new XmlDocument ();
			XmlDocumentWrapper.Load (mTargetDocument, new Url ("resources:Templates/ImagePreviewTemplate.htm"));
			var img = mTargetDocument.DocumentElement.LookupDecendant ("img");
			img.SetAttribute ("src", CurrentUrl);
			return mTargetDocument;
		}
	}
	public XmlDocument SourceDocument {
		get {
			if (mSourceDocument != null)
				return mSourceDocument;
			mSourceDocument = new XmlDocument ();
			XmlDocumentWrapper.Load (mSourceDocument, new Url ("resources:Templates/ImagePreviewTemplate.htm"));
			var img = mSourceDocument.DocumentElement.LookupDecendant ("img");
			img.SetAttribute ("src", Project.GetSourceUrl (CurrentUrl));
			return mSourceDocument;
		}
	}
	/// <summary>
	/// Loaded once from the XLIFF skeleton, so later replacements change the same cached document.
	/// </summary>
	protected XmlDocument	Skeleton	{
		get {
			if (mSkeletonDocument != null)
				return mSkeletonDocument;
			mSkeletonDocument = new XmlDocument ();
			XmlDocumentWrapper.Load (mSkeletonDocument, XliffFile.Skeleton);
			return mSkeletonDocument;
		}
	}

	public LingoPictureEditor (LingoProject p) : base (p) {} // end of LingoPictureEditor()

	protected bool OnFileReplaceBackgroundImageCommand (CommandContext cc) {
		if (cc.InUpdate) {
			cc.Enabled = true;
			return true;
		}

		// The dialog's named settings are stored only when a file is chosen. Cancel marks the
		// command as aborted but still reports it as handled.
		IUrl srcpath = null;
		using (OpenFileDialog fd = new OpenFileDialog ()) {
			Dialog.RestoreNamedFileDialog (fd, "ReplaceImage");
			InitReplaceImageDialog (CurrentUrl, fd);
			DialogResult result = fd.ShowDialog (this);
			if (result == DialogResult.Cancel) {
				cc.Aborted = true;
				return true;
			}
			srcpath = new Url (fd.FileName);
			Dialog.StoreNamedFileDialog (fd, "ReplaceImage");
		}

		// The changed skeleton is saved back to the XLIFF skeleton location.
		Skeleton.ReplaceBackgroundImage (srcpath);
		Skeleton.Save (XliffFile.Skeleton);

		// Only an active preview is restored from the XLIFF and refreshed.
		if (IsPreviewing) {
			XliffFile.Restore ();
			PreviewPane.Refresh ();
		}
		return true;
	} // end of OnFileReplaceBackgroundImageCommand()

	/// <summary>
	/// DisableUIUpdates is raised for the switch and always lowered in finally, where UpdateUI then
	/// runs, also after switching back from preview.
	/// </summary>
	protected bool OnViewTogglePreviewModeCommand (CommandContext cc) {
		if (cc.InUpdate) {
			cc.Enabled = true;
			cc.Checked = IsPreviewing;
			return true;
		}

		try {
			DisableUIUpdates++;
			// Returning from inside try still runs finally. Entering preview also records the
			// file's last write time as OpenTime.
			if (IsPreviewing) {
				PreviewPane.Visible = false;
				PaneView.Visible = true;
				return true;
			}
			XliffFile.Restore ();
			OpenTime = CurrentUrl.TryGetLastWriteTime ();
			PaneView.Visible = false;
			PreviewPane.Visible = true;
		} finally {
			DisableUIUpdates--;
			UpdateUI ();
		}
		return true;
	} // end of OnViewTogglePreviewModeCommand()

	/// <summary>Offers the images of the picture's kind first.</summary>
	static void InitReplaceImageDialog (IUrl url, OpenFileDialog fd) {
		// For a URL with extension "png", the filter becomes "Images (*.png)|*.png|" followed by
		// the all-images and all-files entries, which makes three choices. A null URL or a missing
		// extension leaves only those last two choices.
		string ext = url == null ? "" : url.Extension;
		fd.Filter = (string.IsNullOrEmpty (ext) ? "" : "Images (*." + ext + ")|*." + ext + "|")
			+ "All images|*.png;*.jpg;*.jpeg;*.gif;*.bmp;*.tif;*.tiff|All files (*.*)|*.*";
		fd.CheckFileExists = true;
	} // end of InitReplaceImageDialog()

	protected override void OnOpened () {
		base.OnOpened ();
		if (IsWorker)
			return;
		PreviewPane.Open (CurrentUrl);
	}

	public override bool OnCommand (CommandContext cc) {
		if (cc.Command is ViewTogglePreviewModeCommand)
			return OnViewTogglePreviewModeCommand (cc);
		if (cc.Command is FileReplaceBackgroundImageCommand)
			return OnFileReplaceBackgroundImageCommand (cc);
		return base.OnCommand (cc);
	} // end of OnCommand()

	public override void Init () {
		base.Init ();
		if (IsWorker)
			return;
		// The pane starts hidden and fills its parent. Without panes, it is inserted second among
		// EditorBody's child controls.
		PreviewPane = new PreviewPaneView () { Visible = false, Dock = DockStyle.Fill };
		PreviewPane.Init (this);
		if (!CanUsePanes) {
			EditorBody.Controls.Add (PreviewPane);
			EditorBody.Controls.SetChildIndex (PreviewPane, 1);
		}
	} // end of Init()

	protected override void BuildStandardToolStripItems (ToolStrip strip) {
		base.BuildStandardToolStripItems (strip);
		Command.AddSeparatorTo	(strip);
		new ViewTogglePreviewModeCommand ().AddTo (this, strip);
		new FileReplaceBackgroundImageCommand ().AddTo (this, strip);
	} // end of BuildStandardToolStripItems()

	Editor ILingoPreviewingEditor.RootEditor {
		get { return RootEditor; }
	} // end of ILingoPreviewingEditor.RootEditor
} // end of class LingoPictureEditor
} // end of namespace TELTATRO.LingoEditorKit
