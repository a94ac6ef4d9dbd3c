using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.XmlKit;

namespace TELTATRO.LingoProjectKit {
	/// <summary>A file of a project: its copy in Source, its translation in Target.</summary>
	public class LingoProjectFile {
		public IUrl Source { get; set; }
		public IUrl Target { get; set; }
		public int SegmentCount { get; set; }
		public StringList Tags { get; set; }
	}

	/// <summary>
	/// A Lingo project: the project file (&lt;LingoProject&gt; with a ProjectFile per file) in a
	/// folder that holds the Source and Target copies, the logs and the keyword maps.
	/// </summary>
	public partial class LingoProject : LingoFile, IProject {
		public const string Extension = "liproj";
		public const string FolderExtension = "lingo";
		public const string CurrentFileFormatVersion = "1.0";
		public static readonly string[] OfficeDocumentExtensionList = { "doc", "docx", "xls", "xlsx", "ppt", "pptx", "rtf" };
		public static readonly string[] FrameDocumentExtensionList = { "fm", "book", "mif" };
		public static readonly string[] ImageExtensionList = { "png", "jpg", "jpeg", "gif", "bmp", "tif", "tiff" };
		/// <summary>Topic files and page layouts: segmented in place rather than turned into XLIFF.</summary>
		public static readonly string[] TopicExtensionList = { "htm", "html", "xhtml", "flpgl", "blpgl" };
		/// <summary>Files that get an XLIFF of their text.</summary>
		public static readonly string[] XliffSourceExtensionList = { "txt", "xml" };

		LingoProject(IUrl url) {
			SourceUrl = url;
			mDocument.Load(url);
		}

		/// <summary>Reads the project file again, as after its editor saved it or an update; the maps are read again when next asked for.</summary>
		public void Reload() {
			mDocument.Load(SourceUrl);
			mIndexMap = mConceptMap = null;
		}

		/// <summary>Opens the project file at url.</summary>
		public static LingoProject Create(IUrl url) {
			if (!url.DoesFileExist())
				throw new FileNotFoundException("The project file does not exist.", url.ToFileSystemPath());
			return new LingoProject(url);
		}

		/// <summary>All files a project may hold.</summary>
		public static string[] TranslatableExtensionList {
			get { return TopicExtensionList.Concat(XliffSourceExtensionList).Concat(ImageExtensionList).Concat(OfficeDocumentExtensionList).Concat(FrameDocumentExtensionList).ToArray(); }
		}

		#region Properties

		public IUrl SourceUrl { get; private set; }

		public string Name {
			get { return SourceUrl.NameWithoutExtension; }
		}

		public IUrl BaseUrl {
			get { return SourceUrl.ToFolder(); }
		}

		public IUrl SourceFolder {
			get { return BaseUrl.AddFolder("Source"); }
		}

		public IUrl TargetFolder {
			get { return BaseUrl.AddFolder("Target"); }
		}

		public IUrl LogFolder {
			get { return BaseUrl.AddFolder("Logs"); }
		}

		/// <summary>The target language.</summary>
		public string Language {
			get { return mDocument.DocumentElement.GetAttributeString("xml:lang", string.Empty); }
			set { mDocument.DocumentElement.SetAttribute("xml:lang", value); }
		}

		public IEnumerable<LingoProjectFile> Files {
			get {
				return from XmlNode n in XmlNodeWrapper.LookupChildren(mDocument.DocumentElement, "ProjectFile")
					   select new LingoProjectFile {
						   Source = n.GetAttributeUrl("Source", BaseUrl),
						   Target = n.GetAttributeUrl("Target", BaseUrl),
						   SegmentCount = n.GetAttributeInt("segmentCount", 0),
						   Tags = new StringList(n.GetAttributeString("Tags", null), ';')
					   };
			}
		}

		/// <summary>The original files the project was made from.</summary>
		public UrlList BasisFiles {
			get {
				UrlList list = new UrlList();
				foreach (XmlNode n in XmlNodeWrapper.LookupChildren(mDocument.DocumentElement, "BasisFile"))
					list.Add(new Url(n.GetAttributeString("Url", "")));
				return list;
			}
		}

		/// <summary>Index and concept keywords are kept when a source is a topic file.</summary>
		public bool SupportsKeywords {
			get { return Files.Any(f => f.Source != null && f.Source.HasExtensionIn(TopicExtensionList)); }
		}

		/// <summary>The folder of the project's caches: its index and concept maps.</summary>
		public IUrl DataFolder {
			get { return BaseUrl.AddFolder("Data"); }
		}

		public IUrl IndexMapUrl {
			get { return DataFolder.AddFile(Name + "." + LingoIndexStringMap.Extension); }
		}

		public IUrl ConceptMapUrl {
			get { return DataFolder.AddFile(Name + "." + LingoConceptStringMap.Extension); }
		}

		/// <summary>The version control folders an update leaves out.</summary>
		public const string SourceControlFolderFilter = ".svn;_svn;.git;.hg;.bzr;CVS*";

		/// <summary>The copies in Source of the project's files.</summary>
		public ICollection<IUrl> SourceProjectFiles {
			get { return Files.Select(f => f.Source).Where(u => u != null).ToList(); }
		}

		/// <summary>Whether project files lie in folders below Source.</summary>
		public bool HasSubfolders {
			get { return SourceProjectFiles.Select(u => XmlNodeWrapper.MakeRelative(SourceFolder, u)).Any(r => !r.StartsWith("..") && r.Contains("/")); }
		}

		LingoStringMap mIndexMap;
		LingoStringMap mConceptMap;

		/// <summary>The index keywords; null while the project has none.</summary>
		public LingoStringMap IndexMap {
			get {
				if (mIndexMap == null && IndexMapUrl.DoesFileExist())
					mIndexMap = new LingoStringMap(IndexMapUrl, "IndexMap");
				return mIndexMap;
			}
		}

		/// <summary>The concept terms; null while the project has none.</summary>
		public LingoStringMap ConceptMap {
			get {
				if (mConceptMap == null && ConceptMapUrl.DoesFileExist())
					mConceptMap = new LingoStringMap(ConceptMapUrl, "ConceptMap");
				return mConceptMap;
			}
		}

		/// <summary>The rank at or above which a translation memory match is filled in by itself.</summary>
		public int AcceptFuzzyThreshold {
			get { return mDocument.DocumentElement.GetAttributeInt("AcceptFuzzyThreshold", 100); }
		}

		/// <summary>Whether an inserted translation goes to the same untranslated sources below.</summary>
		public bool AutoPropagateCurrent {
			get { return mDocument.DocumentElement.GetAttributeBool("AutoPropagateCurrent", true); }
		}

		/// <summary>The editors offer termbase commands.</summary>
		public static bool SupportsTermbase {
			get { return true; }
		}

		/// <summary>The project editor open on this project, else null.</summary>
		public Editor CurrentEditor { get; set; }

		/// <summary>The logs the project's dialogs wrote, oldest first.</summary>
		public UrlList LogFiles {
			get {
				UrlList list = new UrlList();
				if (Directory.Exists(LogFolder.ToFileSystemPath()))
					foreach (string f in Directory.GetFiles(LogFolder.ToFileSystemPath()).OrderBy(f => File.GetLastWriteTimeUtc(f)))
						list.Add(new Url(f));
				return list;
			}
		}

		#endregion

		#region Files

		/// <summary>The files a translator works on: the target of each project file.</summary>
		public IEnumerable<IUrl> CollectFiles() {
			return Files.Select(f => f.Target ?? f.Source).Where(u => u != null);
		}

		/// <summary>A project file by its name as the File List shows it: the path of its source below the Source folder.</summary>
		public string GetDisplayName(IUrl url) {
			XmlNode node = FindFileNode(url);
			IUrl source = node == null ? null : node.GetAttributeUrl("Source", BaseUrl);
			if (source == null)
				return url.Name;
			string rel = XmlNodeWrapper.MakeRelative(SourceFolder, source);
			return rel.StartsWith("..") ? source.Name : Uri.UnescapeDataString(rel);
		}

		/// <summary>The number of segments recorded for a project file; 0 for a file not in the project.</summary>
		public int LookupSegmentCount(IUrl url) {
			XmlNode node = FindFileNode(url);
			return node == null ? 0 : node.GetAttributeInt("segmentCount", 0);
		}

		/// <summary>Where a project file stands; a file never marked is untranslated.</summary>
		public FileTranslationStatus GetTranslationStatus(IUrl url) {
			return FileTranslationStatus.StatusWithCode(LookupFileProperty(url, "TranslationStatus") ?? "untranslated");
		}

		/// <summary>Marks a project file and saves the project.</summary>
		public void SetTranslationStatus(IUrl url, FileTranslationStatus status) {
			SetFileProperty(url, "TranslationStatus", status.Code);
		}

		/// <summary>The copy in Source of a project file (given by its target or source).</summary>
		public IUrl GetSourceUrl(IUrl url) {
			XmlNode node = FindFileNode(url);
			return node == null ? null : node.GetAttributeUrl("Source", BaseUrl);
		}

		/// <summary>The translation in Target of a project file (given by its source or target).</summary>
		public IUrl GetTargetUrl(IUrl url) {
			XmlNode node = FindFileNode(url);
			return node == null ? null : node.GetAttributeUrl("Target", BaseUrl);
		}

		/// <summary>Whether url is one of the project's files.</summary>
		public bool CanTranslate(IUrl url) {
			return url != null && url.IsLocalFile && FindFileNode(url) != null;
		}

		/// <summary>The files in the Source folder as they are on disk now.</summary>
		public UrlList CollectSourceFiles() {
			return CollectSourceFiles(FileSystem.Shared);
		}

		public UrlList CollectSourceFiles(FileSystem fs) {
			return fs.CollectFiles(SourceFolder, "*", FileTreeOperation.SkipHidden);
		}

		/// <summary>
		/// The files of a newer original (under newerOriginalFolder) that are new to the project or
		/// whose content differs from their copy in Source: the text and attribute texts of XML files
		/// (which the copies carry with a language and segments), the bytes of other files.
		/// </summary>
		public IEnumerable<IUrl> GetUpdateCandidates(IUrl newerOriginalFolder, IEnumerable<IUrl> relevant) {
			foreach (IUrl u in relevant) {
				if (!u.DoesFileExist())
					continue;
				IUrl copy = u.ToReplacedPrefix(newerOriginalFolder, SourceFolder);
				if (!copy.DoesFileExist() || !SameContent(u, copy))
					yield return u;
			}
		}

		static bool SameContent(IUrl a, IUrl b) {
			if (!a.HasExtensionIn(TopicExtensionList) && !a.HasExtensionIn("xml"))
				return File.ReadAllBytes(a.ToFileSystemPath()).SequenceEqual(File.ReadAllBytes(b.ToFileSystemPath()));
			try {
				return Text(a) == Text(b);
			} catch (XmlException) {
				return false;
			}
		}

		static string Text(IUrl url) {
			XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
			doc.Load(url.ToFileSystemPath());
			// Alt and title texts and keywords are attributes: a change of one alone is a change too.
			string attributes = string.Join(" ", doc.SelectNodes("//@*[name() != 'xml:lang']").Cast<XmlNode>().Select(a => a.Value));
			return System.Text.RegularExpressions.Regex.Replace(doc.DocumentElement.InnerText + " " + attributes, @"\s+", " ").Trim();
		}

		/// <summary>Drops a file (given by its source or target) from the project and saves it.</summary>
		public void RemoveFile(IUrl url) {
			XmlNode node = FindFileNode(url);
			if (node == null)
				return;
			node.ParentNode.RemoveChild(node);
			Save();
		}

		/// <summary>Marks a file as new or changed by an update; None clears the mark.</summary>
		public void SetFileDiffStatus(IUrl url, XmlDiffStatus status) {
			SetFileProperty(url, XmlNodeWrapper.DiffStatusAttribute, status == XmlDiffStatus.None ? null : (object)status);
		}

		public void SetFileTagsForFile(IUrl url, StringList tags) {
			SetFileProperty(url, "Tags", tags == null || tags.Count == 0 ? null : tags.ToString());
		}

		/// <summary>The project's basis (its first original) takes another file name, in the same folder.</summary>
		public void RenameBasisProject(string name) {
			XmlNode basis = XmlNodeWrapper.LookupChild(mDocument.DocumentElement, "BasisFile");
			if (basis == null)
				return;
			basis.SetAttribute("Url", new Url(new Url(basis.GetAttributeString("Url", "")).ToFolder(), name).ToString());
			Save();
		}

		/// <summary>The values a project file has besides its source and target: segment count, tags, status...</summary>
		public bool IsFileProperty(IUrl url, string key) {
			return !string.IsNullOrEmpty(key) && key != "Source" && key != "Target" && FindFileNode(url) != null;
		}

		public IEnumerable<string> GetFilePropertyNames(IUrl url) {
			XmlNode node = FindFileNode(url);
			return node == null ? Enumerable.Empty<string>() : node.Attributes.Cast<XmlAttribute>().Select(a => a.Name).Where(n => IsFileProperty(url, n)).ToList();
		}

		public string LookupFileProperty(IUrl url, string key) {
			XmlNode node = FindFileNode(url);
			return node == null || string.IsNullOrEmpty(key) ? null : node.GetAttributeString(key, null);
		}

		public void SetFileProperty(IUrl url, string key, object value) {
			XmlNode node = FindFileNode(url);
			if (node == null)
				return;
			if (value == null)
				((XmlElement)node).RemoveAttribute(key);
			else
				node.SetAttribute(key, value);
			Save();
		}

		/// <summary>The conditions (tags) a file carries; null when it has none.</summary>
		public StringList TryGetConditionsForFile(IUrl url) {
			string tags = LookupFileProperty(url, "Tags");
			return string.IsNullOrEmpty(tags) ? null : new StringList(tags, ';');
		}

		/// <summary>The indicator of a file's conditions; the first commit holds no images for it.</summary>
		public System.Drawing.Image CreateIndicatorImage(StringList conditions) {
			return null;
		}

		/// <summary>The value the project gives a property of its editor ("attribute_Name"...), else null.</summary>
		public object GetDefaultValue(PropertyPath path, object defValue) {
			object key;
			if (!path.TryGetAt(path.Count - 1, out key))
				return null;
			switch (Convert.ToString(key).Replace("attribute_", "").Replace("prop_", "").ToLowerInvariant()) {
				case "name": return Name;
				case "location": return BaseUrl.ToFileSystemPath();
				case "language": return Language;
				case "sourcelanguage": return SourceLanguage;
			}
			return null;
		}

		#endregion

		#region Changes

		/// <summary>Records the original files the project was made from.</summary>
		public void SetBasisInformation(IEnumerable<IUrl> originals) {
			foreach (XmlNode n in XmlNodeWrapper.LookupChildren(mDocument.DocumentElement, "BasisFile").Cast<XmlNode>().ToList())
				mDocument.DocumentElement.RemoveChild(n);
			foreach (IUrl u in originals)
				mDocument.DocumentElement.AddChild("BasisFile").SetAttribute("Url", u.ToString());
			Save();
		}

		XmlNode FindFileNode(IUrl url) {
			string rel = XmlNodeWrapper.MakeRelative(BaseUrl, url);
			return XmlNodeWrapper.LookupChildren(mDocument.DocumentElement, "ProjectFile").Cast<XmlNode>().FirstOrDefault(n =>
				n.GetAttributeString("Source", null) == rel || n.GetAttributeString("Target", null) == rel);
		}

		/// <summary>
		/// Records the segment counts and tags of files (copies in Source or Target); a file not yet
		/// in the project is added with itself as its source.
		/// </summary>
		public void AddFiles(IUrl originalFolder, IEnumerable<KeyValuePair<IUrl, int>> counts, IDictionary<IUrl, StringList> tags) {
			foreach (var kvp in counts) {
				XmlNode node = FindFileNode(kvp.Key);
				if (node == null) {
					node = mDocument.DocumentElement.AddChild("ProjectFile");
					node.SetAttribute("Source", BaseUrl, kvp.Key);
				}
				node.SetAttribute("segmentCount", kvp.Value);
				StringList t;
				if (tags != null && tags.TryGetValue(kvp.Key, out t) && t.Count > 0)
					node.SetAttribute("Tags", t.ToString());
			}
			Save();
		}

		internal static IEnumerable<string> Terms(IUrl topic, string elementName) {
			XmlDocument doc = new XmlDocument();
			try {
				doc.Load(topic);
			} catch (XmlException) {
				yield break;
			} catch (IOException) {
				// A topic not on disk (the update's temporary project holds only the updated file) has no terms.
				yield break;
			}
			foreach (XmlNode n in doc.SelectNodes("//*[local-name()='" + elementName + "']"))
				foreach (string term in n.GetAttributeString("term", "").Split(';'))
					if (term.Trim().Length > 0)
						yield return term.Trim();
		}

		/// <summary>Adds the index keywords of a topic to the index map, made with the first keyword.</summary>
		public void UpdateIndexCache(IUrl topic) {
			if (!topic.HasExtensionIn(TopicExtensionList))
				return;
			List<string> terms = Terms(topic, "keyword").ToList();
			if (terms.Count == 0)
				return;
			if (IndexMap == null)
				mIndexMap = new LingoStringMap(IndexMapUrl, "IndexMap");
			foreach (string term in terms)
				IndexMap.AddKey(term);
			IndexMap.Save();
		}

		/// <summary>Adds the concept terms of a topic to the concept map, made with the first term.</summary>
		public void UpdateAlinkCache(IUrl topic) {
			if (!topic.HasExtensionIn(TopicExtensionList))
				return;
			List<string> terms = Terms(topic, "concept").ToList();
			if (terms.Count == 0)
				return;
			if (ConceptMap == null)
				mConceptMap = new LingoStringMap(ConceptMapUrl, "ConceptMap");
			foreach (string term in terms)
				ConceptMap.AddKey(term);
			ConceptMap.Save();
		}

		/// <summary>Brings the concept map up to the project's topics before an editor reads it.</summary>
		public void UpdateAlinkCache(Editor editor) {
			foreach (LingoProjectFile f in Files.ToList())
				if (f.Source != null && f.Source.DoesFileExist())
					UpdateAlinkCache(f.Source);
		}

		public void Save() {
			mDocument.Save(SourceUrl);
		}

		#endregion
	}
}
