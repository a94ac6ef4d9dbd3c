using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.LingoProjectKit;
using TELTATRO.TextUtilitiesKit;
using TELTATRO.XmlKit;

namespace TELTATRO.AlignFileEditorKit
{
	/// <summary>A file of an align project in its language.</summary>
	public class AlignFile
	{
		public AlignFile(IUrl url, string language)
		{
			Url = url;
			Language = language;
		}

		public IUrl Url { get; private set; }
		public string Language { get; private set; }
	}

	/// <summary>A source segment, the target segment set beside it, and what an upload made of the pair.</summary>
	public class AlignSegmentPair
	{
		public ITokenizedString Source { get; set; }
		public ITokenizedString Target { get; set; }
		public string Status { get; set; }
	}

	/// <summary>A source file and its translation, with their segments as aligned so far.</summary>
	public class AlignFilePair
	{
		readonly List<AlignSegmentPair> mSegments = new List<AlignSegmentPair>();

		public AlignFilePair(AlignFile source, AlignFile target)
		{
			SourceFile = source;
			TargetFile = target;
		}

		public AlignFile SourceFile { get; private set; }
		public AlignFile TargetFile { get; private set; }

		/// <summary>The kind of the pair's files: the source file's extension.</summary>
		public string FileType
		{
			get { return SourceFile.Url.Extension.ToLowerInvariant(); }
		}

		public List<AlignSegmentPair> Segments
		{
			get { return mSegments; }
		}

		/// <summary>Both files segmented, side by side in the order they come.</summary>
		public void Segment()
		{
			List<ITokenizedString> source = AlignProject.SegmentFile(SourceFile.Url);
			List<ITokenizedString> target = AlignProject.SegmentFile(TargetFile.Url);
			mSegments.Clear();
			for (int i = 0; i < Math.Max(source.Count, target.Count); i++)
				mSegments.Add(new AlignSegmentPair { Source = i < source.Count ? source[i] : TokenizedString.Empty, Target = i < target.Count ? target[i] : TokenizedString.Empty });
		}
	}

	/// <summary>
	/// An align project (.lialign): the languages, and the file pairs with their aligned segments,
	/// kept as XML.
	/// </summary>
	public class AlignProject : IProject
	{
		public const string Extension = "lialign";
		/// <summary>The kinds of files that are segmented: topics and other XML, and plain text.</summary>
		public const string TextExtensionList = "txt";
		readonly List<AlignFilePair> mPairs = new List<AlignFilePair>();

		public AlignProject(IUrl url, string sourceLanguage, string targetLanguage)
		{
			Url = url;
			SourceLanguage = sourceLanguage;
			TargetLanguage = targetLanguage;
		}

		public IUrl Url { get; private set; }
		public string SourceLanguage { get; private set; }
		public string TargetLanguage { get; private set; }

		public List<AlignFilePair> Pairs
		{
			get { return mPairs; }
		}

		public IEnumerable<IUrl> TargetProjectFiles
		{
			get { return mPairs.Select(p => p.TargetFile.Url).ToList(); }
		}

		public static string XmlExtensionList
		{
			get { return LingoProject.TopicExtensionList.Aggregate("xml", (list, e) => list + ";" + e); }
		}

		public static bool CanSegment(IUrl url)
		{
			return url.HasExtensionIn(XmlExtensionList, TextExtensionList);
		}

		/// <summary>
		/// The sentences of a file, as the project segmenter splits a topic's blocks; each line of
		/// a text file is a block of its own.
		/// </summary>
		public static List<ITokenizedString> SegmentFile(IUrl url)
		{
			XmlDocument doc = new XmlDocument();
			if (url.HasExtensionIn(TextExtensionList))
			{
				XmlElement body = doc.CreateElement("body");
				doc.AppendChild(body);
				foreach (string line in File.ReadAllLines(url.ToFileSystemPath(), Encoding.UTF8))
					if (line.Trim().Length > 0)
						body.AppendChild(doc.CreateElement("p")).InnerText = line;
			}
			else
			{
				XmlDocumentWrapper.Load(doc, url);
			}
			return ProjectSegmenterController.Segments(doc).Select(s => (ITokenizedString)new TokenizedString(s)).ToList();
		}

		/// <summary>
		/// The pairs of a source and its translation: two files, or the files of the source folder
		/// that can be segmented and have a file of the same relative path in the target folder.
		/// </summary>
		public void AddPairs(IUrl source, IUrl target)
		{
			if (!source.DoesDirectoryExist())
			{
				mPairs.Add(new AlignFilePair(new AlignFile(source, SourceLanguage), new AlignFile(target, TargetLanguage)));
				return;
			}
			string root = source.ToFileSystemPath();
			foreach (string path in Directory.GetFiles(root, "*", SearchOption.AllDirectories).OrderBy(p => p, StringComparer.Ordinal))
			{
				string other = Path.Combine(target.ToFileSystemPath(), path.Substring(root.Length).TrimStart(Path.DirectorySeparatorChar));
				if (CanSegment(new Url(path)) && File.Exists(other))
					mPairs.Add(new AlignFilePair(new AlignFile(new Url(path), SourceLanguage), new AlignFile(new Url(other), TargetLanguage)));
			}
		}

		public AlignFilePair FindPair(IUrl sourceUrl)
		{
			return mPairs.FirstOrDefault(p => p.SourceFile.Url.Equals(sourceUrl));
		}

		public static AlignProject Load(IUrl url)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(url.ToFileSystemPath());
			XmlElement root = doc.DocumentElement;
			AlignProject project = new AlignProject(url, root.GetAttribute("SourceLanguage"), root.GetAttribute("TargetLanguage"));
			foreach (XmlElement file in root.SelectNodes("File"))
			{
				AlignFilePair pair = new AlignFilePair(new AlignFile(new Url(file.GetAttribute("Source")), project.SourceLanguage), new AlignFile(new Url(file.GetAttribute("Target")), project.TargetLanguage));
				foreach (XmlElement segment in file.SelectNodes("Segment"))
					pair.Segments.Add(new AlignSegmentPair {
						Source = TokenizedString.CreateFromXliff(segment["Source"].InnerXml),
						Target = TokenizedString.CreateFromXliff(segment["Target"].InnerXml),
						Status = segment.HasAttribute("Status") ? segment.GetAttribute("Status") : null
					});
				project.Pairs.Add(pair);
			}
			return project;
		}

		public void Save()
		{
			XmlDocument doc = new XmlDocument();
			XmlElement root = doc.CreateElement("AlignProject");
			doc.AppendChild(root);
			root.SetAttribute("SourceLanguage", SourceLanguage);
			root.SetAttribute("TargetLanguage", TargetLanguage);
			foreach (AlignFilePair pair in mPairs)
			{
				XmlElement file = (XmlElement)root.AppendChild(doc.CreateElement("File"));
				file.SetAttribute("Source", pair.SourceFile.Url.ToString());
				file.SetAttribute("Target", pair.TargetFile.Url.ToString());
				foreach (AlignSegmentPair s in pair.Segments)
				{
					XmlElement segment = (XmlElement)file.AppendChild(doc.CreateElement("Segment"));
					if (!string.IsNullOrEmpty(s.Status))
						segment.SetAttribute("Status", s.Status);
					segment.AppendChild(doc.CreateElement("Source")).InnerXml = s.Source.XliffString;
					segment.AppendChild(doc.CreateElement("Target")).InnerXml = s.Target.XliffString;
				}
			}
			doc.Save(Url.ToFileSystemPath());
		}
	}
}
