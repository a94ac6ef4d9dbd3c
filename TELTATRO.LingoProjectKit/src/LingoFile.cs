using System;
using System.IO;
using System.Xml;

using TELTATRO.CoreKit;
using TELTATRO.XmlKit;

namespace TELTATRO.LingoProjectKit {
	/// <summary>
	/// An XML file of a project that the project itself writes (the project file, the string maps):
	/// its document, its source language, and the status of its segments.
	/// </summary>
	public abstract class LingoFile {
		public const string SegmentStatusAttribute = "SegmentStatus";

		protected readonly XmlDocument mDocument = new XmlDocument();

		public XmlDocument Document {
			get { return mDocument; }
		}

		public virtual string SourceLanguage {
			get { return mDocument.DocumentElement.GetAttributeString("SourceLanguage", string.Empty); }
			set { mDocument.DocumentElement.SetAttribute("SourceLanguage", value); }
		}

		/// <summary>The file as it would be written to url.</summary>
		public virtual MemoryStream SaveToMemory(IUrl url) {
			MemoryStream ms = new MemoryStream();
			mDocument.Save(ms);
			return ms;
		}

		/// <summary>The status kept on a segment's node; a node without one is not translated.</summary>
		public static SegmentStatus GetStatusForSegment(XmlNode target) {
			return XmlNodeWrapper.GetAttributeEnum(target, SegmentStatusAttribute, SegmentStatus.Empty);
		}

		/// <summary>The status of a topic's row beside its source's: an attribute segment (an alt or title text) keeps none, and is translated once its text is not its source's.</summary>
		public static SegmentStatus GetStatusForSegment(XmlNode target, XmlNode source) {
			if (target is XmlAttribute)
				return target.Value != source.Value ? SegmentStatus.Finalized : SegmentStatus.Empty;
			return GetStatusForSegment(target);
		}

		/// <summary>An attribute segment (an alt or title text) has nowhere to keep its status.</summary>
		public static void SetStatusForSegment(XmlNode target, SegmentStatus status) {
			if (target.Attributes != null)
				XmlNodeWrapper.SetAttribute(target, SegmentStatusAttribute, status);
		}
	}
}
