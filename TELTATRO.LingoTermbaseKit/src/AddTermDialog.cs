/*
 * A fixed-size dialog with two language code boxes and two multiline term boxes. OnDialogInit
 * fills them from the first two langSets of EntryNode, falling back to the default source and
 * target languages in the registry when fewer exist. OnValidateInput refuses empty or identical
 * codes. OnAcceptInput then stores the codes, renames each old language to its new code and syncs
 * that language's terms with the lines of its box. EntryNode must be set before the dialog is
 * shown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;

namespace TELTATRO.LingoTermbaseKit {
	/// <summary>
	/// Edits one termbase entry (a TBX termEntry): its two first languages and their terms, one a
	/// line. OK writes the changes into EntryNode; a term kept keeps its context.
	/// </summary>
	public class AddTermDialog : Dialog {
		TextBox mLanguage1Box;
		TextBox mLanguage2Box;
		TextBox mTerms1Box;
		TextBox mTerms2Box;
		/// <summary>
		/// The codes shown at start; Apply uses them to find the langSets to rename.
		/// </summary>
		string mOldLanguage1;
		string mOldLanguage2;

		public AddTermDialog() {
			Text = "Edit Term";
			ClientSize = new Size(520, 300);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = MaximizeBox = ShowInTaskbar = false;
			Controls.Add(new Label { Text = "Language 1:", Location = new Point(10, 14), AutoSize = true });
			Controls.Add(new Label { Text = "Language 2:", Location = new Point(265, 14), AutoSize = true });
			mLanguage1Box = new TextBox { Name = "Language1", Location = new Point(100, 10), Width = 155 };
			mLanguage2Box = new TextBox { Name = "Language2", Location = new Point(355, 10), Width = 155 };
			mTerms1Box = new TextBox { Name = "Terms1", Multiline = true, ScrollBars = ScrollBars.Vertical, Location = new Point(10, 40), Size = new Size(245, 215) };
			mTerms2Box = new TextBox { Name = "Terms2", Multiline = true, ScrollBars = ScrollBars.Vertical, Location = new Point(265, 40), Size = new Size(245, 215) };
			Controls.AddRange(new Control[] { mLanguage1Box, mLanguage2Box, mTerms1Box, mTerms2Box });
			Button ok = new Button { Text = "OK", Location = new Point(350, 265), Width = 75 };
			Button cancel = new Button { Text = "Cancel", Location = new Point(435, 265), Width = 75, DialogResult = DialogResult.Cancel };
			Controls.Add(ok);
			Controls.Add(cancel);
			AcceptButton = ok;
			CancelButton = cancel;
		}

		public ITermbaseAdminController TermbaseAdminController { get; set; }
		public ITermbase DestinationTermbase { get; set; }
		/// <summary>The termEntry being edited.</summary>
		public XmlNode EntryNode { get; set; }
		/// <summary>The search result the entry belongs to.</summary>
		public XmlDocument ReferenceDocument { get; set; }
		/// <summary>The language codes of the two languages, after OK.</summary>
		public string Language1 { get; private set; }
		public string Language2 { get; private set; }

		public DialogResult Run(Control owner) {
			return ShowDialog(owner == null ? null : owner.FindForm());
		}

		protected override void OnDialogInit(EventArgs e) {
			base.OnDialogInit(e);
			List<XmlElement> langSets = Tbx.LangSets(EntryNode).ToList();
			// With no langSets both codes come from the registry; with one, only the second does.
			mOldLanguage1 = langSets.Count > 0 ? langSets[0].GetAttribute(Tbx.XmlLang) : Registry.Shared.GetString("DefaultLanguages/SourceLanguage", "en");
			mOldLanguage2 = langSets.Count > 1 ? langSets[1].GetAttribute(Tbx.XmlLang) : Registry.Shared.GetString("DefaultLanguages/TargetLanguage", "ja");
			mLanguage1Box.Text = mOldLanguage1;
			mLanguage2Box.Text = mOldLanguage2;
			mTerms1Box.Lines = TermsOf(mOldLanguage1).Select(t => t.InnerText).ToArray();
			mTerms2Box.Lines = TermsOf(mOldLanguage2).Select(t => t.InnerText).ToArray();
		}

		IEnumerable<XmlElement> TermsOf(string language) {
			// Gathers the terms of every langSet whose code matches exactly, as a list, so Apply
			// can remove nodes while it loops over them.
			return Tbx.LangSets(EntryNode).Where(l => l.GetAttribute(Tbx.XmlLang) == language).SelectMany(l => Tbx.Terms(l)).ToList();
		}

		protected override void OnValidateInput(CancelEventArgs e) {
			base.OnValidateInput(e);
			string l1 = mLanguage1Box.Text.Trim(), l2 = mLanguage2Box.Text.Trim();
			// Codes are compared after trimming and case-sensitively, so "en" and "EN" pass.
			if (l1.Length == 0 || l2.Length == 0 || l1 == l2) {
				UA.ReportWarning("Enter two different languages.");
				e.Cancel = true;
			}
		}

		protected override void OnAcceptInput(EventArgs e) {
			base.OnAcceptInput(e);
			Language1 = mLanguage1Box.Text.Trim();
			Language2 = mLanguage2Box.Text.Trim();
			Apply(mOldLanguage1, Language1, mTerms1Box);
			Apply(mOldLanguage2, Language2, mTerms2Box);
		}

		/// <summary>Renames the language, drops the terms no longer listed and adds the new ones.</summary>
		void Apply(string oldLanguage, string language, TextBox box) {
			// Lines are trimmed and blank ones dropped; duplicate lines stay.
			List<string> lines = box.Lines.Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
			// Renaming comes first so that TermsOf below finds the langSets under the new code.
			foreach (XmlElement langSet in Tbx.LangSets(EntryNode).Where(l => l.GetAttribute(Tbx.XmlLang) == oldLanguage).ToList())
				langSet.SetAttribute(Tbx.XmlLang, language);
			foreach (XmlElement term in TermsOf(language)) {
				// Each existing term still listed uses up one matching line and stays with its
				// context; for example, old terms A and B with lines B and C keep B, remove A and
				// add C.
				if (lines.Remove(term.InnerText))
					continue;
				// Removes the term's parent, or its grandparent when the parent is a termGrp.
				XmlNode tig = term.ParentNode;
				if (tig.LocalName == "termGrp")
					tig = tig.ParentNode;
				tig.ParentNode.RemoveChild(tig);
			}
			if (lines.Count > 0) {
				// A langSet for the code is fetched only when new lines remain.
				XmlElement langSet = Tbx.AquireLangSet(EntryNode, language);
				foreach (string line in lines)
					Tbx.AddTerm(langSet, new TermbaseTerm(language, line, null));
			}
		}
	}
}
