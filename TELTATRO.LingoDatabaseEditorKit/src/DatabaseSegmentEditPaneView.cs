/*
 * A suggestions pane for editing one segment of the translation memory shown in the last active
 * double-translation view. Both pane titles hold language pickers that show and change that view's
 * source and target languages. LoadData selects the pickers' values from the view, or from
 * registry defaults, while InLoading is raised so the change handlers do not write back. Inserting
 * first pushes the edited original text into the view's selection, then lets the base insert the
 * translation. With no double view active, loading is skipped and an empty note is shown instead.
 */
using System;
using System.Windows.Forms;

using TELTATRO.AppKit;
using TELTATRO.ControlsKit;
using TELTATRO.CoreKit;
using TELTATRO.LingoMdiEditorApi;
using TELTATRO.LingoTranslationMemoryInterfaceKit;
using TELTATRO.TextUtilitiesKit;
using TELTATRO.XmlEditorKit;
using TELTATRO.XmlKit;
using TELTATRO.XmlTextKit;

namespace TELTATRO.LingoDatabaseEditorKit
{
	public class DatabaseSegmentEditPaneView : SuggestionsPaneView
	{
		#region Construction
		public DatabaseSegmentEditPaneView()
		{
			HelpSystemCSHID = "Database_Segment_Editor";
		}
		#endregion

		#region Overrides
		public override string RegistryRoot { get { return "DatabaseSegmentEditPaneView"; } }

		protected override bool IsEditOnly { get { return true; } }

		/// <summary>
		/// Null whenever the last view is not a double-translation view, so most members below test
		/// it first.
		/// </summary>
		protected ILingoDoubleTranslationView DoubleView { get { return LastView as ILingoDoubleTranslationView; } }

		protected override bool HasLoadedProject { get { return true; } }

		protected override ITokenizedString Original
		{
			get
			{
				// Read from the original box on every access rather than from a stored value, so
				// edits made in that box are what InsertTranslation pushes.
				string text = OriginalXml.TextControl.GetSegment();
				return TextUtilitiesKit.TokenizedString.Create(text);
			}
			set
			{
				base.Original = value;
			}
		}

		/// <summary>
		/// The original box counts too, because InitOriginalBox leaves it writable.
		/// </summary>
		protected override bool HasChangesToSave { get { return TranslatedXml.HasChangesToSave() || OriginalXml.HasChangesToSave(); } }

		protected override string SourceLanguage { get { return DoubleView == null ? base.SourceLanguage : DoubleView.SourceLanguage; } }

		protected override string TargetLanguage { get { return DoubleView == null ? base.TargetLanguage : DoubleView.TargetLanguage; } }

		/// <summary>
		/// Insertion needs a view and two different languages; with source "en" and target "en" it
		/// is refused.
		/// </summary>
		protected override bool CanInsert { get { return DoubleView != null && SourceLanguage != TargetLanguage && base.CanInsert; } }

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		protected override void BuildContextMenu(ContextMenuStrip ms)
		{
			base.BuildContextMenu(ms);
		}

		protected override void BuildToolStrip(ToolStrip ts)
		{
			new EditInsertTranslationCommand().AddTo(this, ts);
			new MenuAvailableTagsCommand().AddTo(this, ts);
		}

		private void InitLanguagePicker(ComboBox langpicker)
		{
			langpicker.Items.Clear();
			foreach (XmlLanguage language in XmlLanguageManager.Shared)
				if (language.Code != "none")
				{
					DialogItem item = new DialogItem(language.Code, language.Language);
					langpicker.Items.Add(item);
				}
		}
		#endregion

		#region Metodi ereditati da TELTATRO.LingoTranslationMemoryInterfaceKit.SuggestionsPaneView
		public override void Init()
		{
			base.Init();
		}

		protected override void LoadData()
		{
			if (DoubleView == null)
				return;

			// A counter rather than a flag, so nested loads also suppress the picker handlers; the
			// finally block restores it even if base.LoadData throws.
			InLoading++;
			try
			{
				// Falls back to the registry default when the view has no language set.
				string SourceLang = DoubleView.SourceLanguage ?? Registry.Shared.GetString("DefaultLanguages/SourceLanguage");
				string TargetLang = DoubleView.TargetLanguage ?? Registry.Shared.GetString("DefaultLanguages/TargetLanguage");

				SetCombo(OriginalPaneTitle as ComboBox, SourceLang);
				SetCombo(TranslationPaneTitle as ComboBox, TargetLang);
				
				base.LoadData();
			}
			finally
			{
				InLoading--;
			}
		}

		void SetCombo(ComboBox comboBox, object value)
		{
			if (value == null)
				return;
			
			// Linear search comparing the string forms of the item values. For items en, de, fr
			// and value "de" the loop stops at index 1. With no match, index ends equal to Count
			// and the current selection is kept.
			int index = 0;
			foreach (DialogItem item in comboBox.Items)
			{
				if (item.Value.ToString().Equals(value.ToString()))
					break;

				index++;
			}

			if (index < comboBox.Items.Count)
				comboBox.SelectedIndex = index;
		}

		protected override void InitOriginalBox(BoxViewHostControl boxViewHostControl)
		{
			boxViewHostControl.InitAsTextEditSegmentOnly();
			boxViewHostControl.LayoutSettings.ShowTags = true;
			boxViewHostControl.LayoutSettings.ShowInnerTagsOnly = true;
			boxViewHostControl.ViewSettings.ReadOnly = false;
			boxViewHostControl.ViewSettings.EnableIntelliSense = false;
		}

		public override void InitiateUpdate()
		{
			base.InitiateUpdate();
			if (DoubleView == null)
				SetEmptyNote("(translation memory editor not visible)");
		}

		protected override System.Windows.Forms.Control InitSourcePaneTitle()
		{
			LanguageComboBox picker = new LanguageComboBox();
			picker.Dock = DockStyle.Top;
			picker.DropDownStyle = ComboBoxStyle.DropDownList;
			// One line of the picker's font plus 3 pixels.
			picker.Height = picker.Font.Height + 3;
			picker.SelectedIndexChanged += SourceLanguage_SelectedIndexChanged;
			InitLanguagePicker(picker);
			return picker;
		}

		/// <summary>
		/// The target picker is not filled here: a LanguageComboBox lists every language itself,
		/// as InitLanguagePicker does for the source picker.
		/// </summary>
		protected override System.Windows.Forms.Control InitTranslationPaneTitle()
		{
			LanguageComboBox picker = new LanguageComboBox();
			picker.Dock = DockStyle.Top;
			picker.DropDownStyle = ComboBoxStyle.DropDownList;
			picker.Height = picker.Font.Height + 3;
			picker.SelectedIndexChanged += TargetLanguage_SelectedIndexChanged;
			return picker;
		}

		/// <summary>
		/// Tag mismatches are never reported from this pane.
		/// </summary>
		protected override bool ReportTagMismatch()
		{
			return false;
		}

		protected override void InsertTranslation()
		{
			// Relies on DoubleView being set, which CanInsert requires. After its text is pushed,
			// the original box is marked unmodified.
			DoubleView.SetSelectedSourceText(Original, LastViewSelection, false);
			OriginalXml.Modified = 0;
			base.InsertTranslation();
		}

		void TargetLanguage_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (InLoading > 0)
				return;

			ComboBox languageComboBox = sender as ComboBox;
			// Updates both the view and the translated box's document, so the two stay on the same
			// language.
			string target = (languageComboBox.SelectedItem as DialogItem).Value as string;
			DoubleView.TargetLanguage = target;
			TranslatedXml.TextControl.BoxDocument.Language = target;
		}

		void SourceLanguage_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (InLoading > 0)
				return;

			ComboBox languageComboBox = sender as ComboBox;
			string source = (languageComboBox.SelectedItem as DialogItem).Value as string;
			// Mirrors the target handler for the source side and the original box.
			DoubleView.SourceLanguage = source;
			OriginalXml.TextControl.BoxDocument.Language = source;
		}
		#endregion
	}
}
