/*
 * Base class for dictionary database back ends, with factory methods that pick a concrete wrapper
 * from a file extension. The extension comes from an XML document's base URI or from a URL. A
 * folder URL is mapped to the database file inside it and resolved again. The Across-backed kinds
 * are built by reflection from a separate assembly. Disposing runs the subclass's Clear at most
 * once.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;

namespace TELTATRO.LingoTranslationDictionaryKit
{
	public abstract class DictionaryDatabaseWrapper : IDatabaseWrapper, IDisposable
	{
		/// <summary>
		/// Backing fields for the language pair; subclasses may override the virtual properties and
		/// bypass them.
		/// </summary>
		private string mLeftLanguage;
		private string mRightLanguage;

		public abstract void Connect();
		public abstract void Close();

		public abstract int Empty();

		public abstract XmlDocument Search(string filter);
		public abstract int Upload(XmlDocument doc);

		protected abstract void Clear();

		#region IDictionaryAdapter Members

		public abstract void Lookup(string term, List<IDictionaryTerm> list);

		public virtual string LeftLanguage
		{
			get { return mLeftLanguage; }
			set { mLeftLanguage = value; }
		}

		public virtual string RightLanguage
		{
			get { return mRightLanguage; }
			set { mRightLanguage = value; }
		}

		#endregion

		#region IDatabaseWrapper Members

		public virtual IList<ITranslationCategory> CategoryDataSource
		{
			get { throw new NotImplementedException(); }
		}

		public virtual ExecContext ExecContext
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		public virtual int LastFullCount
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		public virtual bool ComputeFullCount
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		public virtual IUrl SourceUrl
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		#endregion

		public DictionaryDatabaseWrapper(IUrl url)
		{
		}

		public DictionaryDatabaseWrapper(XmlDocument doc)
		{
		}

		public static DictionaryDatabaseWrapper Create(XmlDocument doc)
		{
			var url = new Url(doc.BaseURI);
			var ext = url.Extension;

			// Only "mcddb" yields a wrapper here; any unlisted extension returns null, so callers
			// must check the result.
			switch (ext)
			{
				case "catalyst": throw new NotImplementedException();
				case "mcddb": return new LingoDictionaryDatabaseWrapper(doc);
				case "lingo-service": throw new NotImplementedException();
				case "trados": throw new NotImplementedException();
				case "multitrans": throw new NotImplementedException();
				case "ctddb": throw new NotImplementedException();
				default: return null;
			}
		}

		public static DictionaryDatabaseWrapper Create(IUrl url)
		{
			var ext = url.Extension;

			switch (ext)
			{
				// A folder database is reached through a file inside it, so this case rewrites the
				// URL and re-enters Create.
				case "mcddbf": // folders
					if (!url.DoesDirectoryExist())
					{
						throw new ArgumentException("The dictionary wrapper folder does not exist.");
					}

					// The child name is the folder's own file name with its extension switched, so
					// "Terms.mcddbf" resolves to "Terms.mcddbf/Terms.mcddb", which the recursive
					// call handles as "mcddb".
					var newUrl = url.AddFileEscaped(url.ToFileOnly().ToExtension("mcddb").ToString());
					return Create(newUrl);

				case "catalyst": throw new NotImplementedException();
				case "mcddb": return new LingoDictionaryDatabaseWrapper(url);
				case "lingo-service": throw new NotImplementedException();
				case "trados": throw new NotImplementedException();
				case "multitrans": throw new NotImplementedException();
				// The crossTerm database that DictionaryManager adds when the Across library says
				// so is opened by that library too.
				case "ctddb":
				// Both extensions load the same wrapper type, so that one class must handle either
				// database kind.
				case "mxdb": return LoadFrom("TELTATRO.LingoTranslationDictionaryAcrossKit", "AcrossDictionaryDatabaseWrapper");

				default: return null;
			}
		}

		private static DictionaryDatabaseWrapper LoadFrom(string assembly, string tmclass)
		{
			var appUrl = new Url("app:" + assembly + ".dll");
			if (!appUrl.DoesFileExist())
			{
				throw new ArgumentException(string.Format("DictionaryDatabaseWrapper: LoadFrom: assembly {0} does not exist", appUrl.ToString()));
			}

			var asm = System.Reflection.Assembly.LoadFile(appUrl.ToFileSystemPath());
			// The type name is the assembly name joined to the class name, so the class must sit
			// in a namespace equal to its assembly name.
			var tmtype = asm.GetType(assembly + "." + tmclass);
			// The class needs a public parameterless constructor, because the lookup asks for an
			// empty parameter list.
			var ctor = tmtype.GetConstructor(new Type[] { });

			DictionaryDatabaseWrapper wrapper = null;
			try
			{
				wrapper = (DictionaryDatabaseWrapper)ctor.Invoke(new object[] { });
			}
			catch (Exception)
			{

			}
			return wrapper;
		}

		#region IDisposable Members

		private bool mDisposed;

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The flag is set before Clear runs, so repeated Dispose calls never clear twice; Clear
		/// runs only when disposing is true.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (!mDisposed)
			{
				mDisposed = true;
				if (disposing)
				{
					Clear();
				}
			}
		}

		#endregion
	}
}
