using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.TextUtilitiesKit;
using TELTATRO.XmlKit;

namespace TELTATRO.LingoProjectKit {
	/// <summary>
	/// Counts the segments and words of a project's files (all, or the gathered ones) by category:
	/// a source seen before is a duplicate, a translated segment is translated, any other falls in
	/// the band of its best translation memory match (no memory: no match). The result is an XHTML
	/// report, also kept as the project's Report: a summary table (id "summary") and a div per file
	/// (TorbeTra:originalUrl, relative to the project folder), each row a tr whose id names the
	/// category, with the segments in its first td and the words in its second.
	/// </summary>
	public class GatherStatisticsController : Controller {
		public const string ReportNamespace = "urn:teltatro:lingo:report";
		static readonly Regex Word = new Regex(@"\w+");

		static readonly KeyValuePair<StatisticsRow, string>[] Rows = {
			new KeyValuePair<StatisticsRow, string>(StatisticsRow.duplicates, "Duplicates"),
			new KeyValuePair<StatisticsRow, string>(StatisticsRow.is_translated, "Translated"),
			new KeyValuePair<StatisticsRow, string>(StatisticsRow.is_100, "Exact Match"),
			new KeyValuePair<StatisticsRow, string>(StatisticsRow.is_95_99, "95% - 99%"),
			new KeyValuePair<StatisticsRow, string>(StatisticsRow.is_85_94, "85% - 94%"),
			new KeyValuePair<StatisticsRow, string>(StatisticsRow.is_75_84, "75% - 84%"),
			new KeyValuePair<StatisticsRow, string>(StatisticsRow.is_50_74, "50% - 74%"),
			new KeyValuePair<StatisticsRow, string>(StatisticsRow.is_0_49, "No Match"),
			new KeyValuePair<StatisticsRow, string>(StatisticsRow.total, "Total"),
		};

		public GatherStatisticsController(LingoProject project, ITranslationMemoryController tm) {
			Project = project;
			TranslationMemory = tm;
		}

		public LingoProject Project { get; private set; }
		public ITranslationMemoryController TranslationMemory { get; private set; }

		/// <summary>The files to count; null counts every file of the project.</summary>
		public IEnumerable<IUrl> GatheredFiles { get; set; }

		public XmlDocument Report { get; private set; }

		public static int CountWords(string text) {
			return Word.Matches(text ?? string.Empty).Count;
		}

		public void Process() {
			List<IUrl> files = (GatheredFiles ?? Project.CollectFiles()).ToList();
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<html xmlns:TorbeTra=\"" + ReportNamespace + "\"><head><title/></head><body><h1/></body></html>");
			string title = string.Format("Statistics for {0}", Project.Name);
			doc.DocumentElement.LookupChild("head").LookupChild("title").InnerText = title;
			XmlNode body = doc.DocumentElement.LookupChild("body");
			body.LookupChild("h1").InnerText = title;
			XmlNode summary = AddTable(body, "Summary");
			summary.ParentNode.SetAttribute("id", "summary");

			var seen = new HashSet<string>();
			var totals = new Dictionary<StatisticsRow, int[]>();
			ExecContext.SetProgress2(0, files.Count);
			foreach (IUrl file in files) {
				ExecContext.ThrowOnAborted();
				ExecContext.SetStatus2(file.Name);
				var counts = new Dictionary<StatisticsRow, int[]>();
				foreach (ProjectSegment segment in Project.GetSegments(file)) {
					StatisticsRow row = Categorize(segment, seen);
					int words = CountWords(segment.Source);
					Add(counts, row, words);
					Add(counts, StatisticsRow.total, words);
					Add(totals, row, words);
					Add(totals, StatisticsRow.total, words);
				}
				XmlElement div = doc.CreateElement("div");
				body.AppendChild(div);
				div.Attributes.Append(doc.CreateAttribute("TorbeTra", "originalUrl", ReportNamespace)).Value = XmlNodeWrapper.MakeRelative(Project.BaseUrl, file);
				Fill(AddTable(div, Project.GetDisplayName(file)), counts);
				ExecContext.IncProgress2(1);
			}
			Fill(summary, totals);
			Report = doc;
			Project.Report = doc;
		}

		StatisticsRow Categorize(ProjectSegment segment, HashSet<string> seen) {
			if (!seen.Add(segment.Source))
				return StatisticsRow.duplicates;
			if (segment.IsTranslated)
				return StatisticsRow.is_translated;
			if (TranslationMemory == null)
				return StatisticsRow.is_0_49;
			IList<ITranslationSuggestion> matches = TranslationMemory.Suggest(Project.SourceLanguage, TokenizedString.Create(segment.Source), Project.Language);
			int rank = matches == null || matches.Count == 0 ? 0 : matches.Max(m => m.Rank);
			if (rank >= 100) return StatisticsRow.is_100;
			if (rank >= 95) return StatisticsRow.is_95_99;
			if (rank >= 85) return StatisticsRow.is_85_94;
			if (rank >= 75) return StatisticsRow.is_75_84;
			if (rank >= 50) return StatisticsRow.is_50_74;
			return StatisticsRow.is_0_49;
		}

		static void Add(Dictionary<StatisticsRow, int[]> counts, StatisticsRow row, int words) {
			int[] c;
			if (!counts.TryGetValue(row, out c))
				counts[row] = c = new int[2];
			c[0]++;
			c[1] += words;
		}

		/// <summary>A table with a heading before it and a header row; returns its tbody.</summary>
		static XmlNode AddTable(XmlNode parent, string heading) {
			parent.AddChild("h2").InnerText = heading;
			XmlNode table = parent.AddChild("table");
			XmlNode head = table.AddChild("thead").AddChild("tr");
			foreach (string h in new[] { "Category", "Segments", "Words" })
				head.AddChild("th").InnerText = h;
			return table.AddChild("tbody");
		}

		static void Fill(XmlNode tbody, Dictionary<StatisticsRow, int[]> counts) {
			foreach (var row in Rows) {
				int[] c;
				if (!counts.TryGetValue(row.Key, out c))
					c = new int[2];
				XmlNode tr = tbody.AddChild("tr");
				tr.SetAttribute("id", row.Key.ToString());
				tr.AddChild("th").InnerText = row.Value;
				tr.AddChild("td").InnerText = c[0].ToString();
				tr.AddChild("td").InnerText = c[1].ToString();
			}
		}
	}
}
