using System;
using System.Collections.Generic;
using System.Windows.Forms;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;

namespace TELTATRO.LingoTranslationMemoryInterfaceKit {
	/// <summary>A translation memory reached through a database wrapper.</summary>
	public abstract class TranslationMemoryController : Controller, ITranslationMemoryController {
		/// <summary>The file extension of a translation memory database.</summary>
		public const string Extension = "lidb";

		/// <summary>The memory at the url, connected (a new file is made a new, empty memory); null when it cannot be opened.</summary>
		public static TranslationMemoryController Create(IUrl url) {
			if (url == null)
				return null;
			LingoTranslationMemoryController controller = new LingoTranslationMemoryController(url);
			return controller.TryConnect() ? controller : null;
		}

		protected TranslationMemoryController(IUrl url) {
			ConnectionUrl = url;
		}

		public IUrl ConnectionUrl { get; private set; }

		public virtual string DatabaseName {
			get { return ConnectionUrl.NameWithoutExtension; }
		}

		public abstract IDatabaseWrapper DatabaseWrapper { get; }
		public abstract int SuggestionThreshold { get; set; }
		public abstract IList<ITranslationSuggestion> Suggest(string sourceLanguage, ITokenizedString segment, string targetLanguage);
		public abstract IUploadInfo Upload(string sourceLanguage, ITranslationSuggestion translation, string targetLanguage, OverwriteMode mode);
		public abstract void Delete(IEnumerable<ITranslationSuggestion> translations);

		public Exception LastException { get; protected set; }

		public string LastExceptionString {
			get { return LastException == null ? string.Empty : string.Format("(translation memory error: {0})", LastException.Message); }
		}

		public override string ToString() {
			return DatabaseName;
		}
	}
}
