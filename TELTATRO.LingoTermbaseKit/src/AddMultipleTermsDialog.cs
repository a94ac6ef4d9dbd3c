using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;

namespace TELTATRO.LingoTermbaseKit {
	/// <summary>
	/// Adds term pairs to a termbase: the source terms and their translations, one a line, paired
	/// by position, and the referenced termbase they go to. The terms are the tagged strings the
	/// selections gave; the caller adds the pairs to DestinationTermbase after OK.
	/// </summary>
	public class AddMultipleTermsDialog : Dialog {
		ComboBox mTermbases;
		TextBox mSourceBox;
		TextBox mTargetBox;
		Label mSourceLabel;
		Label mTargetLabel;

		public AddMultipleTermsDialog() {
			Text = "Add Terms to Termbase";
			ClientSize = new Size(520, 330);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = MaximizeBox = ShowInTaskbar = false;
			Controls.Add(new Label { Text = "Termbase:", Location = new Point(10, 14), AutoSize = true });
			mTermbases = new ComboBox { Name = "Termbases", DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(90, 10), Width = 420 };
			Controls.Add(mTermbases);
			mSourceLabel = new Label { Location = new Point(10, 44), AutoSize = true };
			mTargetLabel = new Label { Location = new Point(265, 44), AutoSize = true };
			mSourceBox = new TextBox { Name = "SourceTerms", Multiline = true, ScrollBars = ScrollBars.Vertical, Location = new Point(10, 64), Size = new Size(245, 220) };
			mTargetBox = new TextBox { Name = "TargetTerms", Multiline = true, ScrollBars = ScrollBars.Vertical, Location = new Point(265, 64), Size = new Size(245, 220) };
			Controls.AddRange(new Control[] { mSourceLabel, mTargetLabel, mSourceBox, mTargetBox });
			Button ok = new Button { Text = "OK", Location = new Point(350, 295), Width = 75 };
			Button cancel = new Button { Text = "Cancel", Location = new Point(435, 295), Width = 75, DialogResult = DialogResult.Cancel };
			Controls.Add(ok);
			Controls.Add(cancel);
			AcceptButton = ok;
			CancelButton = cancel;
			SourceTerms = new StringList();
			TargetTerms = new StringList();
		}

		public ITermbaseAdminController TermbaseAdminController { get; set; }
		/// <summary>The segments the terms come from; their text is kept as the terms' context.</summary>
		public ITokenizedString SourceContext { get; set; }
		public ITokenizedString TargetContext { get; set; }
		/// <summary>The selections the terms were taken from, as the text boxes gave them.</summary>
		public object SourceSelection { get; set; }
		public object TargetSelection { get; set; }
		public StringList SourceTerms { get; set; }
		public StringList TargetTerms { get; set; }
		public string Language1 { get; set; }
		public string Language2 { get; set; }
		/// <summary>The termbase chosen, after OK.</summary>
		public ITermbase DestinationTermbase { get; private set; }

		public DialogResult Run(Control owner) {
			return ShowDialog(owner == null ? null : owner.FindForm());
		}

		protected override void OnDialogInit(EventArgs e) {
			base.OnDialogInit(e);
			mTermbases.Items.Clear();
			if (TermbaseAdminController != null) {
				foreach (IUrl url in TermbaseAdminController.Termbases)
					mTermbases.Items.Add(url);
			}
			string last = Registry.GetString("Termbase", null);
			mTermbases.SelectedIndex = mTermbases.Items.Count == 0 ? -1 : Math.Max(0, mTermbases.Items.Cast<IUrl>().ToList().FindIndex(u => u.ToString() == last));
			mSourceLabel.Text = "Terms (" + Language1 + "):";
			mTargetLabel.Text = "Translations (" + Language2 + "):";
			mSourceBox.Lines = SourceTerms.ToArray();
			mTargetBox.Lines = TargetTerms.ToArray();
		}

		static StringList Lines(TextBox box) {
			StringList list = new StringList();
			list.AddRange(box.Lines.Select(l => l.Trim()).Where(l => l.Length > 0));
			return list;
		}

		protected override void OnValidateInput(CancelEventArgs e) {
			base.OnValidateInput(e);
			if (mTermbases.SelectedItem == null) {
				UA.ReportWarning("Choose the termbase the terms go to.");
				e.Cancel = true;
			} else if (Lines(mSourceBox).Count == 0 || Lines(mTargetBox).Count == 0) {
				UA.ReportWarning("Enter at least one term and its translation.");
				e.Cancel = true;
			}
		}

		protected override void OnAcceptInput(EventArgs e) {
			base.OnAcceptInput(e);
			SourceTerms = Lines(mSourceBox);
			TargetTerms = Lines(mTargetBox);
			DestinationTermbase = OpenTermbase(TermbaseAdminController, (IUrl)mTermbases.SelectedItem);
		}

		protected override void SaveSettings() {
			base.SaveSettings();
			Registry.Set("Termbase", mTermbases.SelectedItem.ToString());
		}

		/// <summary>The controller's open termbase of the file, else the file opened alone.</summary>
		internal static ITermbase OpenTermbase(ITermbaseAdminController controller, IUrl url) {
			TermbaseAdminController tac = controller as TermbaseAdminController;
			return tac != null ? tac.GetTermbase(url) : new Termbase(url);
		}
	}

	/// <summary>The counter of the ids of the grid's new entries ("neweid1"...).</summary>
	public static class EditTermbaseConceptDialog {
		public static int NewConceptsAdded { get; set; }
	}

	/// <summary>The counter of the ids of the grid's new terms ("newtid1"...).</summary>
	public static class EditLanguageSetDialog {
		public static int NewTermsAdded { get; set; }
	}
}
