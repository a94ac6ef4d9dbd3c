using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.TextUtilitiesKit;
using TELTATRO.XmlKit;

namespace TELTATRO.LingoProjectKit {
	/// <summary>One keyword of a string map: its text (Key), its translation (NewValue) and status.</summary>
	public class LingoStringMapEntry {
		internal LingoStringMapEntry(XmlNode node) {
			Node = node;
		}

		internal XmlNode Node { get; private set; }

		internal string Key {
			get { return Node.AquireChild("Key").InnerText; }
		}

		public ITokenizedString SourceTokenizedString {
			get { return TokenizedString.Create(Key); }
		}

		public ITokenizedString TargetTokenizedString {
			get { return TokenizedString.Create(Node.AquireChild("NewValue").InnerText); }
			set { Node.AquireChild("NewValue").InnerText = value == null ? string.Empty : value.DisplayString; }
		}

		public SegmentStatus Status {
			get { return LingoFile.GetStatusForSegment(Node); }
			set { LingoFile.SetStatusForSegment(Node, value); }
		}

		/// <summary>Whether the entry came new with an update of the project.</summary>
		public XmlDiffStatus DiffStatus {
			get { return XmlNodeWrapper.GetDiffStatus(Node); }
			set { XmlNodeWrapper.SetAttribute(Node, XmlNodeWrapper.DiffStatusAttribute, value == XmlDiffStatus.None ? null : (object)value); }
		}
	}

	/// <summary>
	/// Keyword or concept entries of a project with their translations: &lt;Entry&gt;&lt;Key/&gt;&lt;NewValue/&gt;&lt;/Entry&gt;
	/// under the map's root.
	/// </summary>
	public class LingoStringMap : LingoFile {
		public LingoStringMap(IUrl url, string rootName) {
			Url = url;
			if (url.DoesFileExist())
				mDocument.Load(url);
			else
				mDocument.LoadXml("<" + rootName + "/>");
		}

		public IUrl Url { get; private set; }

		public int Count {
			get { return XmlNodeWrapper.LookupChildren(mDocument.DocumentElement, "Entry").Count; }
		}

		public List<LingoStringMapEntry> Entries {
			get { return XmlNodeWrapper.LookupChildren(mDocument.DocumentElement, "Entry").Cast<XmlNode>().Select(n => new LingoStringMapEntry(n)).ToList(); }
		}

		LingoStringMapEntry Find(string key) {
			return Entries.FirstOrDefault(e => e.Key == key);
		}

		public void AddKey(string key) {
			if (Find(key) != null)
				return;
			XmlNode entry = mDocument.DocumentElement.AddChild("Entry");
			entry.AquireChild("Key").InnerText = key;
			entry.AquireChild("NewValue");
		}

		/// <summary>Takes the entries of an editor's copy of the map back into the map.</summary>
		public void CacheFromEditor(List<object> rows, int offset, int count) {
			foreach (LingoStringMapEntry e in rows.Take(count).OfType<LingoStringMapEntry>()) {
				LingoStringMapEntry mine = Find(e.Key);
				if (mine != null) {
					mine.TargetTokenizedString = e.TargetTokenizedString;
					mine.Status = e.Status;
				}
			}
		}

		/// <summary>
		/// Adds the entries of an updated map that this one lacks; those are marked new in the
		/// updated map, the others not. Entries here keep their translations.
		/// </summary>
		public void MergeMap(LingoStringMap updated) {
			foreach (LingoStringMapEntry e in updated.Entries) {
				if (Find(e.Key) != null) {
					e.DiffStatus = XmlDiffStatus.None;
					continue;
				}
				e.DiffStatus = XmlDiffStatus.New;
				AddKey(e.Key);
			}
		}

		public void Save() {
			mDocument.Save(Url);
		}
	}

	/// <summary>The index keywords of a project's topics.</summary>
	public static class LingoIndexStringMap {
		public const string Extension = "liindex";
		public static readonly string[] ExtensionList = { Extension };
	}

	/// <summary>The concept terms of a project's topics.</summary>
	public static class LingoConceptStringMap {
		public const string Extension = "liconcept";
		public static readonly string[] ExtensionList = { Extension };
	}
}
