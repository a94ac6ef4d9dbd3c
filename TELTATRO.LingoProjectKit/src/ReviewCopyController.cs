/*
 * Process creates the folder, then for each file builds text lines: a title with the language
 * pair, then each numbered source followed by its indented translation, wrapped at 95 characters.
 * WritePdf then writes these lines as a small PDF built by hand. The output is the file's name
 * with .pdf appended, WrittenFiles gathers the outputs in order, and progress moves one step per
 * file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using TELTATRO.CoreKit;

namespace TELTATRO.LingoProjectKit {
	/// <summary>
	/// Writes a review copy of each given project file into a folder: a PDF listing every segment's
	/// source and translation, for a reviewer to read and mark. (Word documents are made by the office
	/// suite, which the caller checks for first.)
	/// </summary>
	public class ReviewCopyController : Controller {
		public const string PdfExtension = "pdf";
		/// <summary>
		/// At 12-point leading from y=800, 60 lines reach down to y=80 on the 842-point-high page.
		/// </summary>
		const int LinesPerPage = 60;
		const int CharsPerLine = 95;

		public ReviewCopyController(LingoProject project, IEnumerable<IUrl> files, IUrl folder) {
			Project = project;
			Files = files.ToList();
			Folder = folder;
			WrittenFiles = new UrlList();
		}

		public LingoProject Project { get; private set; }
		public IList<IUrl> Files { get; private set; }
		public IUrl Folder { get; private set; }
		public UrlList WrittenFiles { get; private set; }

		/// <summary>Where the review copy of a file goes.</summary>
		public IUrl OutputUrlFor(IUrl file, string extension) {
			return Folder.AddFile(file.Name + "." + extension);
		}

		public void Process() {
			FileSystem.Shared.CreateDirectory(Folder);
			ExecContext.SetProgress2(0, Files.Count);
			foreach (IUrl file in Files) {
				ExecContext.ThrowOnAborted();
				ExecContext.SetStatus2(file.Name);
				List<string> lines = new List<string> { string.Format("{0} ({1} > {2})", Project.GetDisplayName(file), Project.SourceLanguage, Project.Language), "" };
				int n = 1;
				foreach (ProjectSegment s in Project.GetSegments(file)) {
					lines.AddRange(Wrap(string.Format("{0}. {1}", n++, s.Source)));
					// Untranslated segments still print their target, with a marker in front.
					lines.AddRange(Wrap("    " + (s.IsTranslated ? s.Target : "[not translated] " + s.Target)));
					lines.Add("");
				}
				IUrl output = OutputUrlFor(file, PdfExtension);
				WritePdf(output, lines);
				WrittenFiles.Add(output);
				ExecContext.LogStandard(string.Format("Wrote {0}", output.ToUIString()));
				ExecContext.IncProgress2(1);
			}
		}

		static IEnumerable<string> Wrap(string text) {
			while (text.Length > CharsPerLine) {
				// Breaks at the last space found searching back from index 95; with no space, or
				// one only at index 0, it cuts hard at 95. Continuation lines get a six-space
				// indent that counts toward their length.
				int cut = text.LastIndexOf(' ', CharsPerLine);
				if (cut <= 0)
					cut = CharsPerLine;
				yield return text.Substring(0, cut);
				text = "      " + text.Substring(cut).TrimStart();
			}
			yield return text;
		}

		/// <summary>A PDF of A4 pages in a standard font; characters outside Latin-1 show as '?'.</summary>
		static void WritePdf(IUrl url, List<string> lines) {
			List<List<string>> pages = new List<List<string>>();
			// At least one page is always made, even with no lines; 130 lines give pages of 60, 60
			// and 10.
			for (int i = 0; i < lines.Count || pages.Count == 0; i += LinesPerPage)
				pages.Add(lines.Skip(i).Take(LinesPerPage).ToList());
			List<string> objects = new List<string>();
			// Objects are numbered from 1 in list order: 1 is the catalog, 2 the page tree and 3
			// the font, then page i is 4+2i and its content stream 5+2i, which the Kids and
			// Contents references rely on.
			objects.Add("<< /Type /Catalog /Pages 2 0 R >>");
			objects.Add("<< /Type /Pages /Kids [" + string.Join(" ", pages.Select((p, i) => (4 + 2 * i) + " 0 R")) + "] /Count " + pages.Count + " >>");
			objects.Add("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>");
			for (int i = 0; i < pages.Count; i++) {
				// Text starts at x=50, y=800 in 10-point type with 12-point leading, and each T*
				// moves down one line.
				StringBuilder content = new StringBuilder("BT /F1 10 Tf 12 TL 50 800 Td\n");
				foreach (string line in pages[i])
					content.Append("(").Append(Escape(line)).Append(") Tj T*\n");
				content.Append("ET");
				objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (5 + 2 * i) + " 0 R >>");
				// Length is the character count, which equals the byte count because Escape leaves
				// only characters that fit in one byte.
				objects.Add("<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream");
			}
			StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
			List<int> offsets = new List<int>();
			for (int i = 0; i < objects.Count; i++) {
				// Each object's start offset goes into the xref table, and string length equals
				// byte length since every char is written as one byte.
				offsets.Add(pdf.Length);
				pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
			}
			int xref = pdf.Length;
			// Entry 0 is the free head of the list; offsets are padded to ten digits, so 9 becomes
			// 0000000009.
			pdf.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
			foreach (int o in offsets)
				pdf.Append(o.ToString("D10")).Append(" 00000 n \n");
			pdf.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
			File.WriteAllBytes(url.ToFileSystemPath(), pdf.ToString().Select(c => (byte)c).ToArray());
		}

		static string Escape(string line) {
			StringBuilder sb = new StringBuilder();
			foreach (char c in line) {
				// Parentheses and backslashes are escaped for PDF string syntax; control
				// characters and anything above U+00FF become '?'.
				if (c == '(' || c == ')' || c == '\\')
					sb.Append('\\').Append(c);
				else if (c < ' ' || c > '\u00ff')
					sb.Append('?');
				else
					sb.Append(c);
			}
			return sb.ToString();
		}
	}
}
