/*
 * Collects a job's log lines in two list tabs and saves them as an XML log file. LogStandard
 * writes to the Output page only, while LogException writes the same entry to both pages and
 * switches to Errors. As a result, Output holds every entry in the order it was logged.
 * WriteToFile walks that Output sequence and tags each entry as an error when the Errors page
 * holds it too. LogFile.Save then turns each tagged entry into an XML element.
 * ExternalImageManager loads images from file paths and gives null instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

using TELTATRO.CoreKit;
using TELTATRO.XmlKit;

namespace TELTATRO.AppKit {
	/// <summary>An error or message with the place it concerns.</summary>
	public class LogEntry {
		public string Subsystem { get; set; }
		public string Message { get; set; }
		public string File { get; set; }
		public int LineIndex { get; set; }
		public int CharIndex { get; set; }

		public override string ToString() {
			// Example: File "a.htm", LineIndex 3, CharIndex 7, Subsystem "Parser" and Message "bad
			// tag" give "Parser: a.htm(3,7): bad tag". An empty File drops the whole place part,
			// and an empty Subsystem drops its prefix.
			string place = string.IsNullOrEmpty(File) ? "" : string.Format("{0}({1},{2}): ", File, LineIndex, CharIndex);
			return (string.IsNullOrEmpty(Subsystem) ? "" : Subsystem + ": ") + place + Message;
		}
	}

	/// <summary>Where a progress dialog writes its log.</summary>
	public interface IOutputControl {
		OutputPage OutputPage { get; }
		OutputPage ErrorPage { get; }
		void LogStandard(string text);
		void LogException(object entry);
		void WriteToFile(LogFile log);
	}

	/// <summary>One page of log lines.</summary>
	public class OutputPage : TabPage {
		readonly ListBox mList = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false, HorizontalScrollbar = true };
		/// <summary>
		/// Keeps the entry objects themselves, parallel to the list's display strings, so that a
		/// LogEntry's separate fields are still there when the log is saved.
		/// </summary>
		readonly List<object> mEntries = new List<object>();

		public OutputPage(string title) : base(title) {
			Controls.Add(mList);
		}

		public int EntryCount {
			get { return mEntries.Count; }
		}

		public IEnumerable<object> Entries {
			get { return mEntries; }
		}

		public void Add(object entry) {
			mEntries.Add(entry);
			// The list shows only the text. The entry must not be null, because ToString is called
			// on it.
			mList.Items.Add(entry.ToString());
			// Setting TopIndex to the last item scrolls the newest line into view.
			mList.TopIndex = mList.Items.Count - 1;
		}
	}

	/// <summary>The Output and Errors tabs of a progress dialog.</summary>
	public class OutputTabControl : TabControl, IOutputControl {
		readonly OutputPage mOutput = new OutputPage("Output");
		readonly OutputPage mErrors = new OutputPage("Errors");

		public OutputTabControl() {
			TabPages.Add(mOutput);
			TabPages.Add(mErrors);
		}

		public OutputPage OutputPage {
			get { return mOutput; }
		}

		public OutputPage ErrorPage {
			get { return mErrors; }
		}

		public void LogStandard(string text) {
			mOutput.Add(text);
		}

		public void LogException(object entry) {
			mErrors.Add(entry);
			// Adding the entry to Output as well keeps that page the full record that WriteToFile
			// reads.
			mOutput.Add(entry);
			SelectedTab = mErrors;
		}

		public void WriteToFile(LogFile log) {
			// Entries keep Output's order. Contains finds an error by equality with the Errors
			// page's entries, and the kind "Error" or "Message" becomes the pair's key.
			foreach (object e in mOutput.Entries)
				log.Entries.Add(new KeyValuePair<string, object>(mErrors.Entries.Contains(e) ? "Error" : "Message", e));
		}
	}

	/// <summary>A saved log of a job, kept in the project's log folder.</summary>
	public class LogFile {
		public const string Extension = "lilog";

		readonly List<KeyValuePair<string, object>> mEntries = new List<KeyValuePair<string, object>>();

		public DateTime Date { get; set; }
		public string Description { get; set; }

		/// <summary>Kind ("Message", "Error") and entry.</summary>
		public List<KeyValuePair<string, object>> Entries {
			get { return mEntries; }
		}

		public void Save(IUrl url) {
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<LogFile/>");
			doc.DocumentElement.SetAttribute("Date", Date);
			doc.DocumentElement.SetAttribute("Description", Description);
			foreach (var e in mEntries) {
				// Each entry becomes a child element named after its kind, so every kind string
				// must be a valid XML element name.
				XmlNode node = doc.DocumentElement.AddChild(e.Key);
				LogEntry le = e.Value as LogEntry;
				if (le != null) {
					node.SetAttribute("Subsystem", le.Subsystem);
					node.SetAttribute("File", le.File);
					node.SetAttribute("Line", le.LineIndex);
					node.SetAttribute("Char", le.CharIndex);
					// A null message is written as empty text.
					node.InnerText = le.Message ?? "";
				} else {
					node.InnerText = e.Value.ToString();
				}
			}
			doc.Save(url);
		}
	}

	/// <summary>Images named by url; one the program does not hold gives null.</summary>
	public class ExternalImageManager {
		static ExternalImageManager sShared = new ExternalImageManager();

		public static ExternalImageManager Shared {
			get { return sShared; }
		}

		public System.Drawing.Image GetImage(IUrl url) {
			string path = url.ToFileSystemPath();
			try {
				// Each call loads a new image, since nothing is cached. A missing file, or one
				// that cannot be read as an image, gives null.
				return File.Exists(path) ? System.Drawing.Image.FromFile(path) : null;
			} catch (Exception) {
				return null;
			}
		}

		/// <summary>The small image of a file type, by the url's extension.</summary>
		public System.Drawing.Image GetSmallImageForExtension(IUrl url) {
			string extension = url == null ? null : Path.GetExtension(url.Name).TrimStart('.').ToLowerInvariant();
			// Example: a url named "Intro.HTM" gives "htm" and so
			// "resources:Images/Extensions/htm.png". A null url or a name without an extension
			// gives null.
			return string.IsNullOrEmpty(extension) ? null : GetImage(new Url("resources:Images/Extensions/" + extension + ".png"));
		}
	}
}
