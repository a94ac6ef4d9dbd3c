using System;
using System.IO;
using System.Text;
using System.Xml;
using TELTATRO.CoreKit;

namespace TELTATRO.XmlKit {
	/// <summary>What an XML file holds, by its root element.</summary>
	public enum KnownXmlFileType {
		/// <summary>Not a readable XML file.</summary>
		None,
		Target,
		Toc,
		/// <summary>Any other XML.</summary>
		Xml
	}

	/// <summary>Loading and saving XML documents from and to urls.</summary>
	public static class XmlDocumentWrapper {
		public const string XhtmlURI = "http://www.w3.org/1999/xhtml";
		/// <summary>The namespace of the authoring tool's own elements in its topics and layouts.</summary>
		public const string MadCapURI = "urn:authoring-tool:segments";

		static XmlReaderSettings ReaderSettings {
			get { return new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }; }
		}

		public static void Load(XmlDocument doc, IUrl url) {
			doc.XmlResolver = null;
			using (XmlReader reader = XmlReader.Create(url.ToFileSystemPath(), ReaderSettings))
				doc.Load(reader);
		}

		/// <summary>Loads the document from text that stands for the file at url.</summary>
		public static void Load(XmlDocument doc, IUrl url, string text) {
			doc.XmlResolver = null;
			using (XmlReader reader = XmlReader.Create(new StringReader(text), ReaderSettings, url.ToFileSystemPath()))
				doc.Load(reader);
		}

		public static void Save(XmlDocument doc, IUrl url) {
			string path = url.ToFileSystemPath();
			string folder = Path.GetDirectoryName(path);
			if (!string.IsNullOrEmpty(folder))
				Directory.CreateDirectory(folder);
			doc.Save(path);
		}

		/// <summary>Saves the document as XHTML: UTF-8, its namespaces as they are (a topic's XPath names no namespace).</summary>
		public static void SaveAsXhtml(XmlDocument doc, IUrl url) {
			string path = url.ToFileSystemPath();
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			XmlWriterSettings settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true };
			using (XmlWriter w = XmlWriter.Create(path, settings))
				doc.Save(w);
		}

		/// <summary>True when the file is well-formed up to its root element.</summary>
		public static bool IsXmlFile(IUrl url) {
			return RootName(url) != null;
		}

		public static KnownXmlFileType GetFileType(IUrl url) {
			string root = RootName(url);
			if (root == null)
				return KnownXmlFileType.None;
			if (root == "CatapultTarget")
				return KnownXmlFileType.Target;
			if (root == "CatapultToc")
				return KnownXmlFileType.Toc;
			return KnownXmlFileType.Xml;
		}

		static string RootName(IUrl url) {
			if (url == null || !url.DoesFileExist())
				return null;
			try {
				using (XmlReader reader = XmlReader.Create(url.ToFileSystemPath(), ReaderSettings)) {
					reader.MoveToContent();
					return reader.NodeType == XmlNodeType.Element ? reader.LocalName : null;
				}
			} catch (XmlException) {
				return null;
			}
		}
	}

	/// <summary>Load and Save of an XML document with urls.</summary>
	public static class XmlDocumentExtensions {
		public static void Load(this XmlDocument doc, IUrl url) {
			XmlDocumentWrapper.Load(doc, url);
		}

		public static void Save(this XmlDocument doc, IUrl url) {
			XmlDocumentWrapper.Save(doc, url);
		}

		/// <summary>Puts an image file into the picture's image (the first img, else the root's src), kept in the document so that it goes where the document goes.</summary>
		public static void ReplaceBackgroundImage(this XmlDocument doc, IUrl image) {
			XmlElement img = (doc.DocumentElement.LookupDecendant("img") as XmlElement) ?? doc.DocumentElement;
			img.SetAttribute("src", "data:image/" + image.Extension.ToLowerInvariant() + ";base64," + Convert.ToBase64String(File.ReadAllBytes(image.ToFileSystemPath())));
		}
	}
}
