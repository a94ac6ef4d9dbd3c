using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

using TELTATRO.CoreKit;

namespace TELTATRO.AppKit {
	/// <summary>The path delimiter of the dialogs' property bags.</summary>
	public class DialogPropertyPath : PropertyPath {
		public const char Delimiter = '/';

		public DialogPropertyPath(object[] parts) : base(Delimiter, parts) {
		}
	}

	/// <summary>
	/// A dialog, or a page of a wizard. Controls named "attribute_X" hold the value X of the
	/// dialog's PropertyBag. A dialog can run a task on a background thread and show its status,
	/// progress and log (it is then the host of its ExecContext).
	/// </summary>
	public partial class Dialog : Form, IExecContextHost {
		public const string AttributePrefix = "attribute_";

		UserAgent mUA = new UserAgent();
		PropertyBag mPropertyBag;
		Thread mThread;
		volatile bool mTaskDone;
		bool mInitialized;

		public Dialog() {
			StartPosition = FormStartPosition.CenterParent;
		}

		/// <summary>Opens a file dialog in the folder it was last used in under that name.</summary>
		public static void RestoreNamedFileDialog(FileDialog fd, string name) {
			string folder = new Registry(Registry.Shared, "FileDialogs").GetString(name + "/Folder", null);
			if (!string.IsNullOrEmpty(folder) && System.IO.Directory.Exists(folder))
				fd.InitialDirectory = folder;
		}

		/// <summary>Keeps the folder of the file chosen, for the next dialog of that name.</summary>
		public static void StoreNamedFileDialog(FileDialog fd, string name) {
			if (!string.IsNullOrEmpty(fd.FileName))
				new Registry(Registry.Shared, "FileDialogs").Set(name + "/Folder", System.IO.Path.GetDirectoryName(fd.FileName));
		}

		#region Properties

		public string HelpSystemCSHID { get; set; }

		public UserAgent UA {
			get { return mUA; }
		}

		/// <summary>The settings of this dialog, below the program's, named after the dialog.</summary>
		public Registry Registry {
			get { return new Registry(Registry.Shared, GetType().Name); }
		}

		/// <summary>The values of the dialog; a page shares the one of its wizard.</summary>
		public PropertyBag PropertyBag {
			get {
				if (RootDialog != this)
					return RootDialog.PropertyBag;
				if (mPropertyBag == null)
					mPropertyBag = new PropertyBag(DialogPropertyPath.Delimiter);
				return mPropertyBag;
			}
			set { mPropertyBag = value; }
		}

		/// <summary>The bag the values go into when the dialog is accepted.</summary>
		public PropertyBag AcceptPropertyBag { get; set; }

		/// <summary>The editor or control the dialog was opened for.</summary>
		public object Caller { get; set; }

		public Editor FindCallerEditor() {
			return CommandRouter.FindEditor(Caller);
		}

		/// <summary>Told when a file the dialog shows changed outside the program.</summary>
		public virtual void OnFileSystemChangedOutside(System.IO.FileSystemEventArgs e) {
		}

		/// <summary>The dialog this one is a page of, else null.</summary>
		public Dialog ParentDialog { get; set; }

		public Dialog RootDialog {
			get { return ParentDialog == null ? this : ParentDialog.RootDialog; }
		}

		public WizardDialog WizardDialog {
			get { return RootDialog as WizardDialog; }
		}

		/// <summary>Above zero while controls are being set from the bag.</summary>
		public int InSetControl { get; protected set; }

		public ExecContext ExecContext { get; set; }

		public bool EnableBackgroundThread { get; set; }

		public bool UserAborted { get; set; }

		/// <summary>True once the user has stopped the task.</summary>
		public bool Aborted {
			get { return UserAborted; }
		}

		public bool Failed { get; set; }

		public bool IsBackgroundThreadRunning {
			get { return mThread != null && mThread.IsAlive && !mTaskDone; }
		}

		public virtual IOutputControl OutputControl {
			get { return null; }
		}

		public virtual Control StatusBox {
			get { return null; }
		}

		public virtual Control StatusBox2 {
			get { return null; }
		}

		public virtual ProgressBar ProgressBar {
			get { return null; }
		}

		public virtual ProgressBar ProgressBar2 {
			get { return null; }
		}

		/// <summary>A prefix under which status lines also go to the log; null: they do not.</summary>
		public virtual string CopyStatusMessagesToLog {
			get { return null; }
		}

		public virtual string CopyStatus2MessagesToLog {
			get { return null; }
		}

		#endregion

		#region Life of the dialog

		protected override void OnLoad(EventArgs e) {
			base.OnLoad(e);
			if (ParentDialog == null)
				InitDialog();
		}

		/// <summary>Hooks the controls and fills them from the bag; a wizard calls it for its pages.</summary>
		public void InitDialog() {
			if (mInitialized)
				return;
			mInitialized = true;
			HookControls(this);
			OnDialogInit(EventArgs.Empty);
			LoadFromPropertyBag(PropertyBag);
			OnDialogActivated(EventArgs.Empty);
			OnUpdateUI(null);
		}

		protected override void OnShown(EventArgs e) {
			base.OnShown(e);
			OnDialogVisible(EventArgs.Empty);
			if (EnableBackgroundThread)
				StartBackgroundThread();
		}

		void HookControls(Control parent) {
			foreach (Control c in parent.Controls) {
				if (c is Dialog)
					continue;
				Control control = c;
				if (c is ButtonBase && !(c is CheckBox) && !(c is RadioButton))
					c.Click += (s, e) => ControlClicked(control);
				else if (c is CheckBox)
					((CheckBox)c).CheckedChanged += (s, e) => UpdateUI(control);
				else if (c is RadioButton)
					((RadioButton)c).CheckedChanged += (s, e) => UpdateUI(control);
				else if (c is ListControl)
					((ListControl)c).SelectedValueChanged += (s, e) => { OnSelectedIndexChanged(control); UpdateUI(control); };
				else if (c is TextBoxBase)
					c.TextChanged += (s, e) => UpdateUI(control);
				HookControls(c);
			}
		}

		/// <summary>Updates this dialog and, unless it is being filled from the bag, the wizard it is a page of.</summary>
		public void UpdateUI(Control c) {
			OnUpdateUI(c);
			if (RootDialog != this && InSetControl == 0)
				RootDialog.OnUpdateUI(c);
		}

		void ControlClicked(Control c) {
			if (OnControlClicked(c))
				return;
			if (c == AcceptButton && ParentDialog == null)
				Accept();
		}

		/// <summary>Validates, keeps the values and the settings, and closes with OK.</summary>
		protected void Accept() {
			CancelEventArgs ce = new CancelEventArgs();
			OnValidateInput(ce);
			if (ce.Cancel)
				return;
			OnAcceptInput(EventArgs.Empty);
			SaveSettings();
			CloseDialog(DialogResult.OK);
		}

		protected override void OnFormClosing(FormClosingEventArgs e) {
			// While the task runs, closing stops it instead; the dialog closes when it has finished.
			if (IsBackgroundThreadRunning) {
				e.Cancel = true;
				UserAborted = true;
				if (ExecContext != null)
					ExecContext.Aborted = true;
				return;
			}
			base.OnFormClosing(e);
		}

		public void CloseDialog(DialogResult result) {
			DialogResult = result;
			if (!Modal)
				Close();
		}

		public void EnableOkButton(bool enable) {
			Dialog root = RootDialog;
			if (root != this) {
				root.EnableOkButton(enable);
				return;
			}
			Control ok = AcceptButton as Control;
			if (ok != null)
				ok.Enabled = enable;
		}

		public void EnableCancelButton(bool enable) {
			Control cancel = CancelButton as Control;
			if (cancel != null)
				cancel.Enabled = enable;
		}

		/// <summary>After the task, the cancel button closes the dialog.</summary>
		public void MakeCancelButtonCloseButton() {
			Control cancel = CancelButton as Control;
			if (cancel != null) {
				cancel.Text = "Close";
				cancel.Enabled = true;
			}
		}

		#endregion

		#region Overridables

		/// <summary>Shows the value of a property in the page's control named after its path ("sync_" and the path's parts joined by '_').</summary>
		public void SetPath(PropertyPath path, object val) {
			OnSetPath(path, val);
		}

		protected virtual void OnSetPath(PropertyPath path, object val) {
			Control[] found = Controls.Find("sync_" + path.ToString().Replace('/', '_'), true);
			if (found.Length > 0)
				found[0].Text = val == null ? string.Empty : val.ToString();
		}

		protected virtual bool OnControlClicked(Control c) {
			return false;
		}

		protected virtual void OnDialogInit(EventArgs e) {
		}

		protected virtual void OnDialogActivated(EventArgs e) {
		}

		protected virtual void OnDialogVisible(EventArgs e) {
		}

		protected virtual void OnUpdateUI(Control c) {
		}

		protected virtual void OnSelectedIndexChanged(Control c) {
		}

		protected virtual void OnValidateInput(CancelEventArgs e) {
		}

		protected virtual void OnAcceptInput(EventArgs e) {
			if (AcceptPropertyBag != null)
				SaveToPropertyBag(AcceptPropertyBag);
		}

		protected virtual void SaveSettings() {
			SaveControlValues();
		}

		protected virtual void OnDoBackgroundThreadTask(EventArgs e) {
		}

		protected virtual void OnBackgroundThreadFinished(EventArgs e) {
		}

		/// <summary>Lets a page take part in the dialog's life; a wizard passes these on to its pages.</summary>
		internal void ActivatePage() {
			OnDialogActivated(EventArgs.Empty);
			OnUpdateUI(null);
		}

		internal bool ValidatePage() {
			CancelEventArgs ce = new CancelEventArgs();
			OnValidateInput(ce);
			return !ce.Cancel;
		}

		#endregion

		#region The property bag

		/// <summary>The "attribute_" controls of this dialog, not those of pages inside it.</summary>
		protected IEnumerable<Control> AttributeControls(Control parent) {
			foreach (Control c in parent.Controls) {
				if (c is Dialog)
					continue;
				if (c.Name != null && c.Name.StartsWith(AttributePrefix))
					yield return c;
				foreach (Control d in AttributeControls(c))
					yield return d;
			}
		}

		public virtual void SaveToPropertyBag(PropertyBag bag) {
			foreach (Control c in AttributeControls(this)) {
				if (c is CheckBox)
					bag[c.Name] = ((CheckBox)c).Checked;
				else if (c is ListBox)
					bag[c.Name] = string.Join("|", ((ListBox)c).Items.Cast<object>().Select(i => i.ToString()));
				else if (c is ComboBox && ((ComboBox)c).SelectedValue != null)
					bag[c.Name] = ((ComboBox)c).SelectedValue.ToString();
				else
					bag[c.Name] = c.Text;
			}
		}

		public virtual void LoadFromPropertyBag(PropertyBag bag) {
			InSetControl++;
			try {
				foreach (Control c in AttributeControls(this)) {
					object v = bag[c.Name];
					if (v == null)
						continue;
					if (c is CheckBox)
						((CheckBox)c).Checked = bag.GetBoolean(c.Name, false);
					else if (c is ListBox) {
						((ListBox)c).Items.Clear();
						foreach (string s in v.ToString().Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
							((ListBox)c).Items.Add(s);
					} else if (c is ComboBox && ((ComboBox)c).DataSource != null)
						((ComboBox)c).SelectedValue = v.ToString();
					else
						c.Text = v.ToString();
				}
			} finally {
				InSetControl--;
			}
		}

		#endregion

		#region Background task and its reports

		void StartBackgroundThread() {
			// The work reports through the dialog (status, progress, log) unless it was given another context.
			if (ExecContext == null)
				ExecContext = new ExecContext(this);
			mTaskDone = false;
			mThread = new Thread(() => {
				try {
					OnDoBackgroundThreadTask(EventArgs.Empty);
				} catch (UserAbortedException) {
					UserAborted = true;
					LogException("Cancelled by the user.");
				} catch (Exception e) {
					Failed = true;
					LogException(e.Message);
				}
				// The task is over before the dialog hears of it, so that its closing is not taken for a cancel.
				mTaskDone = true;
				OnUI(() => OnBackgroundThreadFinished(EventArgs.Empty));
			});
			mThread.IsBackground = true;
			mThread.Start();
		}

		void OnUI(Action a) {
			if (IsDisposed)
				return;
			if (InvokeRequired)
				BeginInvoke(a);
			else
				a();
		}

		public void SetStatus(string text) {
			OnUI(() => { if (StatusBox != null) StatusBox.Text = text; });
			if (CopyStatusMessagesToLog != null)
				LogStandard(CopyStatusMessagesToLog + text);
		}

		public void SetStatus2(string text) {
			OnUI(() => { if (StatusBox2 != null) StatusBox2.Text = text; });
			if (CopyStatus2MessagesToLog != null)
				LogStandard(CopyStatus2MessagesToLog + text);
		}

		static void SetBar(ProgressBar bar, int value, int maximum) {
			if (bar == null)
				return;
			bar.Maximum = Math.Max(maximum, 0);
			bar.Value = Math.Max(0, Math.Min(value, bar.Maximum));
		}

		public void SetProgress(int value, int maximum) {
			OnUI(() => SetBar(ProgressBar, value, maximum));
		}

		public void SetProgress2(int value, int maximum) {
			OnUI(() => SetBar(ProgressBar2, value, maximum));
		}

		public void IncProgress(int step) {
			OnUI(() => { if (ProgressBar != null) SetBar(ProgressBar, ProgressBar.Value + step, ProgressBar.Maximum); });
		}

		public void IncProgress2(int step) {
			OnUI(() => { if (ProgressBar2 != null) SetBar(ProgressBar2, ProgressBar2.Value + step, ProgressBar2.Maximum); });
		}

		public void LogStandard(string text) {
			if (OutputControl != null)
				OnUI(() => OutputControl.LogStandard(text));
		}

		/// <summary>Writes a line to the log page of that name ("Output" or "Errors").</summary>
		public void Log(string page, string text) {
			if (page == "Errors")
				LogException(text);
			else
				LogStandard(text);
		}

		public void LogException(object entry) {
			if (OutputControl != null)
				OnUI(() => OutputControl.LogException(entry));
		}

		#endregion
	}
}
