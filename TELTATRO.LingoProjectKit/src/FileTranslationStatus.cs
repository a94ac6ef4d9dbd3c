using System;
using System.Collections.Generic;

namespace TELTATRO.LingoProjectKit {
	/// <summary>
	/// Where a project file stands (its code is kept in the project file): "untranslated",
	/// "in-progress", "bundled"... One instance per code.
	/// </summary>
	public class FileTranslationStatus {
		static readonly Dictionary<string, FileTranslationStatus> sStatuses = new Dictionary<string, FileTranslationStatus>();

		FileTranslationStatus(string code) {
			Code = code;
		}

		public string Code { get; private set; }

		public static FileTranslationStatus StatusWithCode(string code) {
			lock (sStatuses) {
				FileTranslationStatus status;
				if (!sStatuses.TryGetValue(code, out status))
					sStatuses[code] = status = new FileTranslationStatus(code);
				return status;
			}
		}

		public override string ToString() {
			return Code;
		}
	}
}
