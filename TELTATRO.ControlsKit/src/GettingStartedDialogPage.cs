/*
 * Lets the user choose between making a new project, with a name and a folder, and opening an
 * existing one, and lists guide links. The choice is kept as text in a hidden box named like the
 * other attribute_ boxes. The radio buttons write that text through SetAction. OnUpdateUI reads it
 * back to set the buttons, enable the name and folder fields and enable Go. Go calls
 * SaveToPropertyBag on the root dialog with that dialog's own PropertyBag, then closes it with OK.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;

namespace TELTATRO.ControlsKit {
	/// <summary>
	/// The page of the Getting Started wizard: what to do first (create a project, named and placed
	/// as the wizard's defaults say, or open one) and links to the guides.
	/// </summary>
	public class GettingStartedDialogPage : Dialog {
		public const string ActionCreate = "Create";
		public const string ActionOpen = "Open";

		RadioButton mCreate = new RadioButton { Text = "Start a new project", Location = new Point(16, 12), AutoSize = true };
		RadioButton mOpen = new RadioButton { Text = "Open an existing project", Location = new Point(16, 110), AutoSize = true };
		Label mNameLabel = new Label { Text = "Name:", Location = new Point(36, 42), AutoSize = true };
		TextBox attribute_Name = new TextBox { Name = "attribute_Name", Location = new Point(100, 39), Width = 300 };
		Label mFolderLabel = new Label { Text = "Folder:", Location = new Point(36, 72), AutoSize = true };
		TextBox attribute_Folder = new TextBox { Name = "attribute_Folder", Location = new Point(100, 69), Width = 300 };
		/// <summary>
		/// Hidden, so the choice sits beside the name and folder boxes as the text "Create" or
		/// "Open". OnUpdateUI treats any other text as Create.
		/// </summary>
		TextBox attribute_Action = new TextBox { Name = "attribute_Action", Visible = false };
		Button mGo = new Button { Name = "Go", Text = "Go", Location = new Point(420, 108), Width = 80 };
		FlowLayoutPanel mLinks = new FlowLayoutPanel { Location = new Point(16, 150), Size = new Size(540, 80), FlowDirection = FlowDirection.TopDown };

		public GettingStartedDialogPage(UrlList urls) {
			Text = "Start";
			Controls.AddRange(new Control[] { mCreate, mNameLabel, attribute_Name, mFolderLabel, attribute_Folder, mOpen, attribute_Action, mGo, mLinks });
			foreach (IUrl url in urls ?? new UrlList()) {
				// Each link's handler captures its own url rather than the loop variable. When
				// TrySendFile returns false, a warning names the link.
				IUrl target = url;
				var link = new LinkLabel { Text = url.Title ?? url.Name, AutoSize = true };
				link.LinkClicked += (s, e) => {
					if (!UA.TrySendFile("open", target))
						UA.ReportWarning(string.Format("{0} is not installed.", target.ToUIString()));
				};
				mLinks.Controls.Add(link);
			}
			mCreate.CheckedChanged += (s, e) => SetAction();
			mOpen.CheckedChanged += (s, e) => SetAction();
		}

		void SetAction() {
			// Writes only when InSetControl is zero. The Checked changes that OnUpdateUI makes
			// also raise CheckedChanged.
			if (InSetControl == 0)
				attribute_Action.Text = mOpen.Checked ? ActionOpen : ActionCreate;
		}

		protected override void OnUpdateUI(Control c) {
			base.OnUpdateUI(c);
			bool open = attribute_Action.Text == ActionOpen;
			mOpen.Checked = open;
			mCreate.Checked = !open;
			attribute_Name.Enabled = attribute_Folder.Enabled = !open;
			// Open needs nothing typed. Create needs a name and a folder that are not blank, so a
			// folder of "  " trims to length 0 and keeps Go disabled.
			mGo.Enabled = open || (attribute_Name.Text.Trim().Length > 0 && attribute_Folder.Text.Trim().Length > 0);
		}

		/// <summary>Go takes the choice: the wizard keeps the values and closes with OK.</summary>
		protected override bool OnControlClicked(Control c) {
			if (c == mGo) {
				Dialog wizard = RootDialog;
				wizard.SaveToPropertyBag(wizard.PropertyBag);
				wizard.CloseDialog(DialogResult.OK);
				return true;
			}
			return base.OnControlClicked(c);
		}
	}
}
