using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using TELTATRO.CoreKit;
using TELTATRO.XmlKit;

namespace TELTATRO.LingoProjectKit {
	/// <summary>
	/// Writes the translated index keywords and concepts back into the project's translated topics:
	/// each term of a keyword or concept element's term list in the source topic that its map translates
	/// is written as the translation; the others stay as they are.
	/// </summary>
	public class UpdateTopicsController : Controller {
		public UpdateTopicsController(LingoProject project) {
			Project = project;
		}

		public LingoProject Project { get; private set; }

		/// <summary>The topics that changed.</summary>
		public int UpdatedTopics { get; private set; }

		static Dictionary<string, string> Translations(LingoStringMap map) {
			var d = new Dictionary<string, string>();
			if (map != null)
				foreach (LingoStringMapEntry e in map.Entries) {
					string translation = e.TargetTokenizedString.DisplayString;
					if (translation.Length > 0)
						d[e.SourceTokenizedString.DisplayString] = translation;
				}
			return d;
		}

		public void Process() {
			var maps = new Dictionary<string, Dictionary<string, string>> {
				{ "keyword", Translations(Project.IndexMap) },
				{ "concept", Translations(Project.ConceptMap) }
			};
			foreach (IUrl topic in Project.CollectFiles().Where(u => u.HasExtensionIn(LingoProject.TopicExtensionList) && u.DoesFileExist()).ToList()) {
				ExecContext.ThrowOnAborted();
				XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
				XmlDocument source = new XmlDocument();
				try {
					doc.Load(topic);
					source.Load(Project.GetSourceUrl(topic));
				} catch (Exception e) when (e is XmlException || e is System.IO.IOException) {
					ExecContext.LogException(string.Format("{0}: {1}", topic.ToUIString(), e.Message));
					continue;
				}
				bool changed = false;
				foreach (var map in maps) {
					// The terms are translated from the source topic's element at the same place, so that a changed
					// translation replaces the one an earlier update wrote.
					XmlNodeList sourceNodes = source.SelectNodes("//*[local-name()='" + map.Key + "']");
					int i = 0;
					foreach (XmlElement n in doc.SelectNodes("//*[local-name()='" + map.Key + "']")) {
						string terms = n.GetAttribute("term");
						string updated = string.Join(";", ((sourceNodes[i++] as XmlElement) ?? n).GetAttribute("term").Split(';').Select(t => {
							string translation;
							return map.Value.TryGetValue(t.Trim(), out translation) ? translation : t;
						}));
						if (updated != terms) {
							n.SetAttribute("term", updated);
							changed = true;
						}
					}
				}
				if (changed) {
					doc.Save(topic.ToFileSystemPath());
					UpdatedTopics++;
				}
			}
		}
	}
}
