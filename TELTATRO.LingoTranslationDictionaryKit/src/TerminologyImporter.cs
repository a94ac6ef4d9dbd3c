using System;
using System.Collections.Generic;
using System.IO;
using TELTATRO.CoreKit;
using TELTATRO.AppKit;

namespace TELTATRO.LingoTranslationDictionaryKit
{
	public class TerminologyImporter : Controller
	{
		#region C'tors

		private TerminologyImporter()
		{
			// nothing to do here.
		}

		#endregion

		#region Caso d'uso - Import terminology from a dedicated .txt file

		/// <summary>
		/// Expects at least three header lines: language names, then country codes, then one
		/// skipped line. The first column of each header is dropped.
		/// </summary>
		public static IDictionary<string, IList<ITranslationSuggestion>> Import(IUrl filename)
		{
			// throw an exception if the file does not exist, instead of returning an empty collection
			if(!filename.DoesFileExist())
			{
				throw new FileNotFoundException(filename.ToString());
			}

			char[] tabSplitter = new char[] {'\t'};

			string text = FileSystem.Shared.ReadStringFromDisk(filename);
			// Only CRLF line breaks are recognised, and blank lines are discarded before the
			// headers are counted.
			List<string> lines = new List<string>(text.Split(new string[] {"\r\n"}, StringSplitOptions.RemoveEmptyEntries));

			List<string> languages = new List<string>(lines[0].Split(tabSplitter));

			// remove first generic column
			languages.RemoveAt(0);

			// The country row, not the language row, supplies the dictionary keys.
			List<string> countries = new List<string>(lines[1].Split(tabSplitter));
			// remove first generic column
			countries.RemoveAt(0);

			// remove header lines
			lines.RemoveRange(0, 3);

			// finally, do the parsing job
			return ParseLines(countries, lines, tabSplitter);
		}
		
		/// <summary>
		/// Each data line must have at least one cell per language code after the original term; a
		/// shorter line throws when a cell is taken. Extra trailing cells are ignored.
		/// </summary>
		private static IDictionary<string, IList<ITranslationSuggestion>> ParseLines(IList<string> languageCodes, IList<string> lines, char[] splitters)
		{
			// create the output object
			Dictionary<string, IList<ITranslationSuggestion>> result =
				new Dictionary<string, IList<ITranslationSuggestion>>(languageCodes.Count);

			// analyze all lines
			foreach (string line in lines)
			{
				List<string> splitted = new List<string>(line.Split(splitters));

				// the first split is the original term, let it be
				string original = splitted[0];
				splitted.RemoveAt(0);

				// surely not all columns are to be used
				// we loop upon the found language codes
				foreach (string code in languageCodes)
				{
					// Codes are trimmed, so "de " and "de" share one bucket; a language with no
					// non-empty translation gets no key at all.
					string current = code.Trim();

					// get the translation, no matter if it is valid or not
					string translated = splitted[0]; splitted.RemoveAt(0);

					// we do not want to ad an empty translation
					if (!String.IsNullOrEmpty(translated))
					{
						// if the language code does not exist, create it
						if (!result.ContainsKey(current))
						{
							// Capacity is sized for the worst case, where every line has a
							// translation for this language.
							result.Add(current, new List<ITranslationSuggestion>(lines.Count));
						}

						// then add the found term-pair
						result[current].Add(new TermPair(original, translated));
					}
				}
			}
			
			// done, return to the caller
			return result;
		}

		#endregion
	}
}
