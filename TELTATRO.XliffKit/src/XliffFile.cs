using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.TextUtilitiesKit;

namespace TELTATRO.XliffKit {
	/// <summary>
	/// An XLIFF 1.2 document: file elements holding trans-units, each with a source, a target and
	/// the target's state. A project file's XLIFF lies next to it, named with the XLIFF extension
	/// added; an XLIFF file is its own.
	/// </summary>
	public class XliffFile {
		public const string Namespace = "urn:oasis:names:tc:xliff:document:1.2";

		XmlDocument mDocument;

		XliffFile(IUrl url, XmlDocument doc) {
			Url = url;
			mDocument = doc;
		}

		public static string Extension {
			get { return "xlf"; }
		}

		public static string[] ExtensionList {
			get { return new string[] { "xlf", "xliff" }; }
		}

		public static string SkeletonExtension {
			get { return "skl"; }
		}

		/// <summary>Where the XLIFF of a project file is kept.</summary>
		public static IUrl XliffUrlFor(IUrl url) {
			return url.HasExtensionIn(ExtensionList) ? url : url.AddExtension(Extension);
		}

		/// <summary>The XLIFF of a file; null when there is none.</summary>
		public static XliffFile GetXliff(IUrl url, string sourceLanguage, string targetLanguage) {
			IUrl xliffUrl = XliffUrlFor(url);
			if (!xliffUrl.DoesFileExist())
				return null;
			XliffFile file = new XliffFile(xliffUrl, Load(xliffUrl));
			file.SourceLanguage = sourceLanguage;
			file.TargetLanguage = targetLanguage;
			return file;
		}

		static XmlDocument Load(IUrl url) {
			XmlDocument doc = new XmlDocument();
			doc.PreserveWhitespace = true;
			doc.Load(url.ToFileSystemPath());
			return doc;
		}

		public IUrl Url { get; private set; }
		public string SourceLanguage { get; private set; }
		public string TargetLanguage { get; private set; }

		public XmlDocument Document {
			get { return mDocument; }
		}

		IEnumerable<XmlElement> Files {
			get { return mDocument.DocumentElement.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == "file"); }
		}

		/// <summary>The file the XLIFF was made from (the original attribute of its first file element).</summary>
		public IUrl Original {
			get {
				XmlElement file = Files.FirstOrDefault();
				string original = file == null ? "" : file.GetAttribute("original");
				if (string.IsNullOrEmpty(original))
					return new Url(Url.ToFileSystemPath().Substring(0, Url.ToFileSystemPath().Length - Url.Extension.Length - 1));
				return Path.IsPathRooted(original) ? new Url(original) : new Url(Url.ToFolder(), original);
			}
		}

		/// <summary>The skeleton file of the first file (its external-file href, beside the XLIFF); null when there is none.</summary>
		public IUrl Skeleton {
			get {
				XmlElement skl = Files.SelectMany(f => Descendants(f, "skl")).FirstOrDefault();
				XmlElement ext = skl == null ? null : Descendants(skl, "external-file").FirstOrDefault();
				if (ext == null || string.IsNullOrEmpty(ext.GetAttribute("href")))
					return null;
				string href = ext.GetAttribute("href");
				return Path.IsPathRooted(href) ? new Url(href) : new Url(Url.ToFolder(), href);
			}
		}

		public IEnumerable<TranslationUnit> TranslationUnits {
			get {
				foreach (XmlElement file in Files)
					foreach (XmlElement tu in Descendants(file, "trans-unit"))
						if (tu.GetAttribute("translate") != "no")
							yield return new TranslationUnit(tu, file.GetAttribute("target-language"));
			}
		}

		internal static IEnumerable<XmlElement> Descendants(XmlElement e, string localName) {
			foreach (XmlNode n in e.ChildNodes) {
				XmlElement c = n as XmlElement;
				if (c == null)
					continue;
				if (c.LocalName == localName)
					yield return c;
				else
					foreach (XmlElement d in Descendants(c, localName))
						yield return d;
			}
		}

		/// <summary>Adds an empty unit after a unit (without one, at the end of the last file's body), numbered after the others of its file.</summary>
		public TranslationUnit AddTranslationUnit(TranslationUnit after) {
			XmlElement file = after == null ? Files.Last() : Files.First(f => Descendants(f, "trans-unit").Contains(after.Element));
			XmlElement body = Descendants(file, "body").FirstOrDefault() ?? file;
			int id = 0;
			foreach (XmlElement u in Descendants(file, "trans-unit")) {
				int n;
				if (int.TryParse(u.GetAttribute("id"), out n) && n > id)
					id = n;
			}
			XmlElement tu = mDocument.CreateElement("trans-unit", file.NamespaceURI);
			tu.SetAttribute("id", (id + 1).ToString());
			tu.AppendChild(mDocument.CreateElement("source", file.NamespaceURI));
			if (after == null)
				body.AppendChild(tu);
			else
				after.Element.ParentNode.InsertAfter(tu, after.Element);
			return new TranslationUnit(tu, file.GetAttribute("target-language"));
		}

		public void Save() {
			mDocument.Save(Url.ToFileSystemPath());
		}

		/// <summary>
		/// Makes the original from the document as it stands, unsaved changes included: a picture's
		/// XLIFF (datatype image) draws its texts (the source where a target is empty) over the
		/// skeleton's background at each TextLayer's X and Y and writes the picture over its original.
		/// </summary>
		public void Restore() {
			XmlElement file = Files.FirstOrDefault();
			if (file != null && file.GetAttribute("datatype") == "image" && Skeleton != null && Skeleton.DoesFileExist()) {
				try {
					DrawPicture();
				} catch (Exception e) when (e is FileNotFoundException || e is DirectoryNotFoundException) {
					new UserAgent().ReportWarning(string.Format("The background image of {0} is missing, so its texts are not drawn: {1}\n\nChoose it again with Replace Background Image.", Original.Name, e.Message));
				}
			}
		}

		void DrawPicture() {
			XmlDocument skl = new XmlDocument();
			skl.Load(Skeleton.ToFileSystemPath());
			XmlElement img = Descendants(skl.DocumentElement, "img").First();
			string src = img.GetAttribute("src");
			// The background is kept in the skeleton; an older skeleton names the file that Replace Background Image chose.
			byte[] background = src.StartsWith("data:") ? Convert.FromBase64String(src.Substring(src.IndexOf(',') + 1))
				: File.ReadAllBytes(Path.IsPathRooted(src) ? src : Path.Combine(Skeleton.ToFolder().ToFileSystemPath(), src));
			Dictionary<string, string> texts = new Dictionary<string, string>();
			foreach (TranslationUnit tu in TranslationUnits)
				texts[tu.ID] = tu.Target.Element.InnerText.Length > 0 ? tu.Target.Element.InnerText : tu.Source.Element.InnerText;
			using (System.Drawing.Image image = System.Drawing.Image.FromStream(new MemoryStream(background)))
			using (System.Drawing.Bitmap picture = new System.Drawing.Bitmap(image.Width, image.Height))
			using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(picture))
			using (System.Drawing.Font font = new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, 12f)) {
				g.DrawImage(image, 0, 0, image.Width, image.Height);
				foreach (XmlElement layer in Descendants(skl.DocumentElement, "TextLayer")) {
					string text;
					if (texts.TryGetValue(layer.GetAttribute("id"), out text))
						g.DrawString(text, font, System.Drawing.Brushes.Black, float.Parse(layer.GetAttribute("X"), System.Globalization.CultureInfo.InvariantCulture),
							float.Parse(layer.GetAttribute("Y"), System.Globalization.CultureInfo.InvariantCulture));
				}
				picture.Save(Original.ToFileSystemPath(), ImageFormatFor(Original.Extension));
			}
		}

		static System.Drawing.Imaging.ImageFormat ImageFormatFor(string extension) {
			switch (extension.ToLowerInvariant()) {
			case "jpg": case "jpeg": return System.Drawing.Imaging.ImageFormat.Jpeg;
			case "gif": return System.Drawing.Imaging.ImageFormat.Gif;
			case "bmp": return System.Drawing.Imaging.ImageFormat.Bmp;
			case "tif": case "tiff": return System.Drawing.Imaging.ImageFormat.Tiff;
			default: return System.Drawing.Imaging.ImageFormat.Png;
			}
		}
	}

	/// <summary>A trans-unit. A unit without a target gets one holding a copy of the source.</summary>
	public class TranslationUnit {
		public TranslationUnit(XmlElement element, string targetLanguage) {
			Element = element;
			XmlElement source = Child(element, "source");
			XmlElement segSource = Child(element, "seg-source");
			XmlElement target = Child(element, "target");
			if (target == null) {
				target = element.OwnerDocument.CreateElement("target", element.NamespaceURI);
				XmlElement from = segSource ?? source;
				if (from != null)
					target.InnerXml = from.InnerXml;
				if (!string.IsNullOrEmpty(targetLanguage))
					target.SetAttribute("xml:lang", targetLanguage);
				XmlNode after = segSource ?? source;
				if (after != null)
					element.InsertAfter(target, after);
				else
					element.AppendChild(target);
			}
			Source = new TranslationUnitPart(segSource ?? source, segSource != null);
			Target = new TranslationUnitPart(target, segSource != null);
		}

		internal static XmlElement Child(XmlElement e, string localName) {
			return e.ChildNodes.OfType<XmlElement>().FirstOrDefault(c => c.LocalName == localName);
		}

		public XmlElement Element { get; private set; }

		public string ID {
			get { return Element.GetAttribute("id"); }
		}

		public TranslationUnitPart Source { get; private set; }
		public TranslationUnitPart Target { get; private set; }

		public string ToXml() {
			return Element.OuterXml;
		}
	}

	/// <summary>The source or target of a unit, cut into its segments.</summary>
	public class TranslationUnitPart {
		readonly bool mSegmented;

		internal TranslationUnitPart(XmlElement element, bool segmented) {
			Element = element;
			mSegmented = segmented;
		}

		public XmlElement Element { get; private set; }

		public TargetState State {
			get { return Element == null ? TargetState.Neutral : TargetStates.FromXliff(Element.GetAttribute("state")); }
			set {
				string s = TargetStates.ToXliff(value);
				if (s == null)
					Element.RemoveAttribute("state");
				else
					Element.SetAttribute("state", s);
			}
		}

		/// <summary>The mrk mtype="seg" elements of a segmented unit, else the whole element.</summary>
		public IList<Segment> Segments {
			get {
				List<Segment> list = new List<Segment>();
				if (Element == null)
					return list;
				if (mSegmented) {
					foreach (XmlElement m in XliffFile.Descendants(Element, "mrk"))
						if (m.GetAttribute("mtype") == "seg")
							list.Add(new Segment(m));
				}
				if (list.Count == 0)
					list.Add(new Segment(Element));
				return list;
			}
		}
	}

	/// <summary>One segment: the inline content of an element.</summary>
	public class Segment {
		public Segment(XmlElement element) {
			Element = element;
		}

		public XmlElement Element { get; private set; }

		public string ID {
			get { return Element.GetAttribute("mid"); }
		}

		public ITokenizedString TokenizedString {
			get { return TELTATRO.TextUtilitiesKit.TokenizedString.CreateFromXliff(Element.InnerXml); }
			set { Element.InnerXml = value == null ? string.Empty : value.XliffString; }
		}

		public string DisplayString {
			get { return TokenizedString.DisplayString; }
		}

		/// <summary>Pairs source and target segments by mid, else by position; a missing target is added.</summary>
		public static IEnumerable<KeyValuePair<Segment, Segment>> AlignSegments(IList<Segment> source, IList<Segment> target) {
			for (int i = 0; i < source.Count; i++) {
				Segment s = source[i];
				Segment t = null;
				if (!string.IsNullOrEmpty(s.ID))
					t = target.FirstOrDefault(x => x.ID == s.ID);
				if (t == null && i < target.Count && string.IsNullOrEmpty(s.ID))
					t = target[i];
				if (t == null && target.Count > 0) {
					XmlElement parent = target[0].Element.LocalName == "mrk" ? (XmlElement)target[0].Element.ParentNode : target[0].Element;
					XmlElement m = (XmlElement)parent.OwnerDocument.ImportNode(s.Element, true);
					parent.AppendChild(m);
					t = new Segment(m);
				}
				if (t != null)
					yield return new KeyValuePair<Segment, Segment>(s, t);
			}
		}
	}
}
