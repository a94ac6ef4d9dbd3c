using System.Security;
using System.Text;

using TELTATRO.AppKit;
using TELTATRO.XmlTextApi;

namespace TELTATRO.TextUtilitiesKit {
	public static class TokenizedStringReplace {
		/// <summary>The string with every match of the context's pattern in its text runs replaced by the replace phrase; the tags stay as they are.</summary>
		public static ITokenizedString Replace(this ITokenizedString s, FindAndReplaceContext fc) {
			TokenizedString ts = s as TokenizedString;
			if (ts == null)
				return new TokenizedString(fc.Pattern.Replace(s.DisplayString, m => fc.ReplacePhrase ?? string.Empty));
			var xliff = new StringBuilder();
			foreach (object t in ts.Tokens) {
				string text = t as string;
				xliff.Append(text == null ? ((ITagToken)t).Xliff : SecurityElement.Escape(fc.Pattern.Replace(text, m => fc.ReplacePhrase ?? string.Empty)));
			}
			return TokenizedString.CreateFromXliff(xliff.ToString());
		}
	}
}
