/*
 * Manages the dictionary databases for one pair of languages. Changing either language closes
 * every loaded wrapper. A non-null new value then searches the user, installed and factory folders
 * for matching dictionary files and connects one wrapper per file. Lookup and Upload then run over
 * all loaded wrappers: Lookup gathers terms into one shared list, and Upload adds up the
 * per-wrapper counts. IsAvailable decides which kinds of database are searched at all, and one of
 * those checks loads an assembly by reflection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using TELTATRO.CoreKit;
using TELTATRO.AppKit;

namespace TELTATRO.LingoTranslationDictionaryKit
{
	public class DictionaryManager : Controller
	{
		/// <summary>
		/// Both languages stay null until they are set, and LoadDictionaries() loads nothing while
		/// either one is null.
		/// </summary>
		private string mLeftLanguage;
		private string mRightLanguage;

		/// <summary>
		/// Setting null unloads the databases and leaves the language undefined. Setting a new value
		/// unloads the databases and loads those of the new language pair.
		/// </summary>
		public virtual string LeftLanguage
		{
			get { return mLeftLanguage; }
			set
			{
				// Null always unloads, even when the language is already null; UnloadDictionaries
				// returns at once on an empty collection.
				if (value == null)
				{
					// marks "undefined language"
					UnloadDictionaries();
					mLeftLanguage = null;
				}
				else if (mLeftLanguage != value)
				{
					// The old pair's wrappers are closed before the field changes. Loading then
					// reads both properties, so setting Left to "de" while Right is null leaves
					// Databases empty until Right is set. Assigning the current value again
					// reloads nothing.
					UnloadDictionaries();
					mLeftLanguage = value;
					LoadDictionaries();
				}
			}
		}

		public virtual string RightLanguage
		{
			get { return mRightLanguage; }
			set
			{
				if (value == null)
				{
					// marks "undefined language"
					UnloadDictionaries();
					mRightLanguage = null;
				}
				else if (value != mRightLanguage)
				{
					UnloadDictionaries();
					mRightLanguage = value;
					LoadDictionaries();
				}
			}
		}

		/// <summary>
		/// This is the live collection: entries added or removed from outside change what Lookup
		/// and Upload iterate and what UnloadDictionaries closes.
		/// </summary>
		private ICollection<DictionaryDatabaseWrapper> mDatabases = new List<DictionaryDatabaseWrapper>();
		public ICollection<DictionaryDatabaseWrapper> Databases { get { return mDatabases; } }



		#region Default terminology file locations

		/// <summary>
		/// Built once when the type initializes, while UserDatabaseFolder builds a new Url on each
		/// call.
		/// </summary>
		private static readonly IUrl smCommonDatabaseFolder =
			new Url(Environment.SpecialFolder.ProgramFiles).AddFolder(GlobalVariables.Company).AddFolder("Databases");

		public static IUrl FactoryDatabaseFolder
		{
			get { return new Url("resources:Database"); }
		}
		public static IUrl InstalledDatabaseFolder
		{
			get { return smCommonDatabaseFolder; }
		}
		public static IUrl UserDatabaseFolder
		{
			get
			{
				return Url.CompanyUserApplicationDataPath.AddFolder("Databases");
			}
		}
		
		#endregion



		#region C'tors

		public DictionaryManager()
		{
			// nothing to do
		}
		public DictionaryManager(string leftLanguage, string rightLanguage)
		{
			// The fields are set directly, skipping the property setters and their unload step,
			// and then a single load runs.
			mLeftLanguage = leftLanguage;
			mRightLanguage = rightLanguage;

			LoadDictionaries();
		}

		#endregion



		#region Caso d'uso - Load a set of chosen dictionaries

		/// <summary>
		/// Load the dictionaries from a list.
		/// </summary>
		/// <param name="dictList">A list containing long filenames to be opened</param>
		/// <returns>number of successfully loaded dictionaries</returns>
		public int LoadDictionaries(UrlList dictList)
		{
			DictionaryDatabaseWrapper current_db;
			foreach(IUrl file in dictList)
			{
				// Create can return null for a file it cannot handle; such files are skipped. Each
				// wrapper gets both languages before Connect.
				current_db = DictionaryDatabaseWrapper.Create(file);
				if (current_db != null)
				{
					current_db.LeftLanguage = LeftLanguage;
					current_db.RightLanguage = RightLanguage;
					current_db.Connect();
					Databases.Add(current_db);
				}
			}

			// This is the total count of Databases, so it includes wrappers loaded by earlier
			// calls, not only those from this list.
			return Databases.Count;
		}

		private void UnloadDictionaries()
		{
			if (Databases.Count == 0)
			{
				return;
			}

			foreach (DictionaryDatabaseWrapper current in Databases)
			{
				current.Close();
				current.Dispose();
			}

			// The collection is cleared only after the loop, because changing it inside the
			// foreach would throw.
			Databases.Clear();
		}

		/// <summary>
		/// Load the dictionaries from default folders.
		/// </summary>
		/// <returns>number of successfully loaded dictionaries</returns>
		public int LoadDictionaries()
		{
			if (RightLanguage == null || LeftLanguage == null)
			{
				return 0;
			}

			// assemble all folders containing terminology databases
			UrlList terminology_folders = new UrlList();
			// The folders are added in user, installed, factory order, so files from the user
			// folder come first in Databases and in Lookup results.
			terminology_folders.Add(UserDatabaseFolder.ToUrl());
			terminology_folders.Add(InstalledDatabaseFolder.ToUrl());
			terminology_folders.Add(FactoryDatabaseFolder.ToUrl());

			// prepare a list for storing all selected databases
			UrlList dictionaries = new UrlList();

			// sniff for Across crossTerm databases
			if (IsAvailable("across"))
			{
				// This is a bare relative name, not looked up in any folder; it goes to Create
				// unchanged.
				dictionaries.Add(new Url("crossTerm.ctddb"));
			}

			// sniff for Lingo dictionary files
			if (IsAvailable("lingo"))
			{
				foreach (IUrl folder in terminology_folders)
				{
					// "Med.de_en.mcddbf" is a dictionary of category "Med" (see CreateDatabase).
					FileSystem.Shared.CollectFolders(folder, dictionaries,
					                                 String.Format("{0}_{1}.mcddbf;*.{0}_{1}.mcddbf", LeftLanguage, RightLanguage),
					                                 FileTreeOperation.CollectFilesAndSubTrees);
					// Longer codes also collect files named by their first two characters, so
					// "de-DE" and "en-US" add a search for "de_en".
					if (LeftLanguage.Length > 2 || RightLanguage.Length > 2)
					{
						string left2 = LeftLanguage.Substring(0, 2);
						string right2 = RightLanguage.Substring(0, 2);
						FileSystem.Shared.CollectFolders(folder, dictionaries,
						                                 String.Format("{0}_{1}.mcddbf;*.{0}_{1}.mcddbf", left2, right2),
						                                 FileTreeOperation.CollectFilesAndSubTrees);
					}
				}
			}

			// do the actual loading
			return LoadDictionaries(dictionaries);
		}

		#endregion

		private static bool IsAvailable(string type)
		{
			switch(type)
			{
			case "lingo":
				return SqlKit.SqlHelpers.IsSqlServerExpressAvailable() || GlobalVariables.CheckSqlServerCompactAvailable();
			case "across":
				return CheckAvailableFrom("TELTATRO.LingoTranslationDictionaryAcrossKit", "AcrossDictionaryDatabaseWrapper", "ShouldUseCrossTerm");
			default:
				return false;
			}
		}

		private static bool CheckAvailableFrom(string assembly, string tmclass, string method)
		{
			Url dllpath = new Url("app:" + assembly + ".dll");
			// If the DLL is missing, the method returns false without trying to load anything.
			if (!dllpath.DoesFileExist())
			{
				return false;
			}

			Assembly library = Assembly.LoadFile(dllpath.ToFileSystemPath());
			Type type = library.GetType(assembly + "." + tmclass);
			MethodInfo mi = type.GetMethod(method);

			bool result = false;
			try
			{
				// Any exception from the invoked static method is swallowed, and the result stays
				// false.
				result = (bool) mi.Invoke(null, null);
			}
			catch (Exception)
			{
			}
			return result;
		}

		#region Caso d'uso - Search a term in all loaded dictionaries

		public virtual IList<IDictionaryTerm> Lookup(string queryString)
		{
			List<IDictionaryTerm> result = new List<IDictionaryTerm>();
			foreach (DictionaryDatabaseWrapper dictionary in Databases)
			{
				// Every wrapper appends to the same list in Databases order; duplicate terms from
				// different dictionaries are all kept.
				dictionary.Lookup(queryString, result);
			}
			return result;
		}

		#endregion
		
		#region Upload support

		public virtual int Upload(XmlDocument document)
		{
			int result = 0;
			foreach (IDatabaseWrapper dictionary in Databases)
			{
				// The total is the sum of the counts each wrapper's Upload returns for the same
				// document.
				result += dictionary.Upload(document);
			}
			return result;
		}

		#endregion
	}
}
