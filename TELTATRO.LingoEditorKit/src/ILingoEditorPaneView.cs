/*
 * Declares the contracts the editor kit uses: a pane view with paired source and target segment
 * tables plus the segment being edited, and a previewing editor that exposes its source and target
 * XML documents.
 */
using System.Xml;
using System.Xml.XPath;
using System.Windows.Forms;

using TELTATRO.CoreKit;
using TELTATRO.AppKit;
using TELTATRO.TextUtilitiesKit;
using TELTATRO.LingoProjectKit;

namespace TELTATRO.LingoEditorKit
{
    public interface ILingoEditorPaneView : IPaneView
    {
        /// <summary>
        /// Editors keep the two tables row-aligned, so row i of each describes the same unit.
        /// </summary>
        LingoGridViewPaneView SourceSegmentTable
        {
            get;
        }

        LingoGridViewPaneView TargetSegmentTable
        {
            get;
        }

        ITokenizedString Original { get;  set; }

        ITokenizedString NewTranslation { get; set; }

        DockStyle Dock { get; set; }

        void LoadSuggestions();

		void HighlightRowStatus(int rowIndex, SegmentStatus status);

        void Init(LingoEditor editor);
    }


    public interface ILingoPreviewingEditor : IOperationOriginator
    {
        XmlDocument TargetDocument { get; }

        XmlDocument SourceDocument { get; }

        Editor RootEditor { get; }

        void ClearUI();
    }
}
