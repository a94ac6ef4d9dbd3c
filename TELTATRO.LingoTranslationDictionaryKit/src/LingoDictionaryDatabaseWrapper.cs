using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Data.Common;
using System.Data;

 using TELTATRO.CoreKit;
 using TELTATRO.XmlKit;
 using TELTATRO.SqlKit;
 using TELTATRO.TextUtilitiesKit;
 using TELTATRO.AppKit;
 using TELTATRO.SqlServerCompactKit;

namespace TELTATRO.LingoTranslationDictionaryKit
{
    public class LingoDictionaryDatabaseWrapper : DictionaryDatabaseWrapper, ISimpleSyncable
    {
        /// <summary>
        /// Every property, query and update in this class goes through this wrapper. It is null
        /// after Clear.
        /// </summary>
        private DatabaseWrapper mInternalWrapper = null;

        public override IList<ITranslationCategory> CategoryDataSource
        {
            get
            {
                // Loaded on first access and cached for the object's lifetime. Categories added
                // later through AddCategoryToTermPair do not appear here.
                if (mTranslationCategories == null)
                    mTranslationCategories = FindAllDictionaryCategories();

                return mTranslationCategories;
            }
        }

        protected DbConnection Connection
        {
            get { return mInternalWrapper.Connection; }
        }

        private IList<ITranslationCategory> mTranslationCategories = null;

        public override IUrl SourceUrl { get { return mInternalWrapper.SourceUrl; } }

        public override ExecContext ExecContext
        {
            get { return mInternalWrapper.ExecContext; }
            set { mInternalWrapper.ExecContext = value; }
        }

        public override int LastFullCount
        {
            get { return mInternalWrapper.LastFullCount; }
            set { mInternalWrapper.LastFullCount = value; }
        }

        public override bool ComputeFullCount
        {
            get { return mInternalWrapper.ComputeFullCount; }
            set { mInternalWrapper.ComputeFullCount = value; }
        }

        public string Password
        {
            get { return mInternalWrapper.Password; }
            set { mInternalWrapper.Password = value; }
        }

        public string ServerName
        {
            get { return mInternalWrapper.ServerName; }
        }

        public string User
        {
            get { return mInternalWrapper.User; }
            set { mInternalWrapper.User = value; }
        }

        public int MaxSearchCount
        {
            get { return mInternalWrapper.MaxSearchCount; }
            set { mInternalWrapper.MaxSearchCount = value; }
        }

        /// <summary>
        /// The tables the queries of this class use, made when a dictionary's database is new: term
        /// pairs (Terms, TermTranslations, Categories, TermTranslationsCategories) and the word list
        /// that synchronization and AssignSyncIds work on (Word, Change, Admin).
        /// </summary>
        private const string DatabaseSchema =
            "CREATE TABLE [Terms] ([id] INTEGER PRIMARY KEY AUTOINCREMENT, [TermText] NVARCHAR(255) COLLATE NOCASE NOT NULL, [Hash] INT NOT NULL, [language_id] INT NOT NULL);" +
            "CREATE INDEX [IX_Terms_Hash] ON [Terms] ([Hash], [language_id]);" +
            "CREATE INDEX [IX_Terms_TermText] ON [Terms] ([TermText]);" +
            "CREATE TABLE [TermTranslations] ([id] INTEGER PRIMARY KEY AUTOINCREMENT, [sourceTerm_id] INT NOT NULL, [targetTerm_id] INT NOT NULL, " +
            "[creator_id] UNIQUEIDENTIFIER NULL, [modifier_id] UNIQUEIDENTIFIER NULL, [CreationTime] DATETIME NOT NULL, [ModificationTime] DATETIME NOT NULL, [Approved] BIT NOT NULL);" +
            "CREATE INDEX [IX_TermTranslations_Terms] ON [TermTranslations] ([sourceTerm_id], [targetTerm_id]);" +
            "CREATE TABLE [Categories] ([id] UNIQUEIDENTIFIER PRIMARY KEY, [Name] NVARCHAR(100) COLLATE NOCASE NOT NULL, [Description] NVARCHAR(255) NOT NULL DEFAULT '');" +
            "CREATE TABLE [TermTranslationsCategories] ([termTranslation_id] INT NOT NULL, [category_id] UNIQUEIDENTIFIER NOT NULL);" +
            "CREATE INDEX [IX_TermTranslationsCategories] ON [TermTranslationsCategories] ([termTranslation_id]);" +
            "CREATE TABLE [Word] ([ID] INTEGER PRIMARY KEY AUTOINCREMENT, [SyncID] INT NULL, [Word] NVARCHAR(255) COLLATE NOCASE NULL, [HyphenationRule] NVARCHAR(255) NULL, " +
            "[CreationDate] DATETIME NULL, [ChangeDate] DATETIME NULL, [Category] NVARCHAR(100) NULL);" +
            "CREATE TABLE [Change] ([ID] INTEGER PRIMARY KEY AUTOINCREMENT, [SyncID] INT NOT NULL, [Change] INT NOT NULL);" +
            "CREATE TABLE [Admin] ([LastDownloadedChangeID] INT NULL);";

        #region Constructor

		/// <summary>
		/// Loads the definition XML from the URL. Relative Database paths inside it are resolved
		/// against the document's BaseURI.
		/// </summary>
		public LingoDictionaryDatabaseWrapper( IUrl url )
            : base( url )
		{
			XmlDocument doc = new XmlDocument( );
			XmlDocumentWrapper.Load( doc, url );
			
			InitWithDocument( doc );
		}

        public LingoDictionaryDatabaseWrapper( XmlDocument doc )
            : base( doc )
        {
            InitWithDocument( doc );
        }

        protected virtual void InitWithDocument( XmlDocument doc )
        {
            LeftLanguage = XmlNodeWrapper.GetAttributeString( doc.DocumentElement, "LeftLanguage", null );
            RightLanguage = XmlNodeWrapper.GetAttributeString( doc.DocumentElement, "RightLanguage", null );
			
			// With no Database attribute the file name comes from the languages, e.g. "de" and
			// "en" give "de_en.sdf".
			string database = XmlNodeWrapper.GetAttributeString( doc.DocumentElement,
				"Database",
				LeftLanguage + "_" + RightLanguage + ".sdf" );
			
			IUrl databaseUrl = new Url( doc.BaseURI );
			databaseUrl = databaseUrl.ToFolder( ).AddFileEscaped( database );
			// An .mdf file is opened on the local SQL Server Express instance. Any other name is
			// opened as SQL Server Compact. The connection is opened at once, so construction
			// fails if the database cannot be reached.
			if ( database.EndsWith( "mdf" ) )
			{
				mInternalWrapper = new DatabaseWrapper( SqlHelpers.DetermineLocalExpressName( ), databaseUrl );
			}
			else
			{
				mInternalWrapper = new SqlServerCompactDatabaseWrapper( databaseUrl );
			}
			mInternalWrapper.Schema = DatabaseSchema;
			mInternalWrapper.Connect( );
		}
		
		#endregion
		
        #region Sync interface

        /// <summary>
        /// Applies a term-pair document to this dictionary. Nodes marked Deleted are removed. Any
        /// other node adds its Left/Right pair unless that right term is already a translation of
        /// the left term in the given category. Returns the count of deletions plus pairs added.
        /// </summary>
        public override int Upload( XmlDocument doc )
        {
            int count = 0;

            foreach ( XmlNode termPairNode in doc.DocumentElement.ChildNodes )
            {
                bool termPairDeleted = XmlNodeWrapper.GetAttributeBool( termPairNode, "Deleted", false );

                if ( termPairDeleted )
                {
                    count += Delete( termPairNode );
                    continue;
                }

                // The SyncID is the id of the pair the node was searched as; an edited pair replaces
                // it. New pairs get their ids from the database.
                int termPairSyncId = XmlNodeWrapper.GetAttributeInt( termPairNode, "SyncID", -1 );
                string category = XmlNodeWrapper.GetAttributeString( termPairNode, "Category", null );
                ITranslationCategory dictCategory = FindCategory( category );

                XmlNode leftTermNode = XmlNodeWrapper.LookupChild( termPairNode, "Left" );
                XmlNode rightTermNode = XmlNodeWrapper.LookupChild( termPairNode, "Right" );

                // A pair missing either side throws and stops the upload. Pairs handled before it
                // stay applied, since nothing here runs in a transaction.
                if ( leftTermNode == null || rightTermNode == null )
                {
                    throw new ArgumentException( "Missing term in term pair." );
                }

                string leftTerm = leftTermNode.InnerText;
                string rightTerm = rightTermNode.InnerText;

                // Lookup returns null when the left term is unknown, and the null check sends that
                // case straight to Add.
                IList<string> results = Lookup( leftTerm, dictCategory );
                if ( results == null || results.Count == 0 || results.Contains( rightTerm ) == false )
                {
                    if ( termPairSyncId > 0 )
                        Delete( termPairNode );
                    bool success = Add( leftTerm, rightTerm, dictCategory );
                    if ( success == true )
                        count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Returns the right terms linked to the left term, narrowed to one category unless its Id
        /// is Guid.Empty. Returns null, not an empty list, when the left term is not stored.
        /// </summary>
        private IList<string> Lookup( string leftTerm, ITranslationCategory category )
        {
            int leftId = FindTermID( LeftLanguage, leftTerm );

            if ( leftId <= 0 )
                return null;

            List<string> list = new List<string>( );

            using ( DbCommand command = mInternalWrapper.CreateCommand( ) )
            {
                command.Connection = Connection;
                command.CommandType = CommandType.Text;

                // The category link is joined on the left, so pairs without a category are found.
                command.CommandText = "SELECT t.[TermText] FROM [Terms] AS t INNER JOIN [TermTranslations] AS tt ON t.[id] = tt.[targetTerm_id] " +
                    "LEFT OUTER JOIN [TermTranslationsCategories] AS ttc ON ttc.[termTranslation_id] = tt.[id] " +
                    "WHERE tt.[sourceTerm_id] = @left ";

                // Guid.Empty stands for "no category" across this class, as with the unknown entry
                // in FindAllDictionaryCategories. The category filter is left out then, so all
                // categories match; a named category not stored yet has no pairs, so it matches
                // none. A null category throws here.
                if ( category.Id != Guid.Empty || !string.IsNullOrEmpty( category.Name ) )
                {
                    command.CommandText += "AND ttc.[category_id] = @category ";
                    mInternalWrapper.AddWithValue( command, "@category", category.Id );
                }

                mInternalWrapper.AddWithValue( command, "@left", leftId );
                using ( DbDataReader reader = command.ExecuteReader( ) )
                {
                    while ( reader.Read( ) )
                    {
                        list.Add( reader.GetString( 0 ) );
                    }
                }
            }

            return list;
        }

        // lookup the right terms for a given left term and add them to the list
        public override void Lookup( string term, List<IDictionaryTerm> list )
        {
            Lookup( term, list, "=" );
        }

        // the Dictionary pane looks a word up with "=", Search a pattern with "LIKE"
        private void Lookup( string term, List<IDictionaryTerm> list, string comparison )
        {
            using ( DbCommand command = mInternalWrapper.CreateCommand( ) )
            {
                command.Connection = Connection;
                command.CommandType = CommandType.Text;

                command.CommandText =
                    "SELECT leftTerms.[id], leftTerms.[TermText], rightTerms.[id], rightTerms.[TermText], cat.[Name] " +
                    "FROM [TermTranslations] AS tt " +
                    "LEFT OUTER JOIN [TermTranslationsCategories] AS ttc ON tt.[id] = ttc.[termTranslation_id] " +
                    "LEFT OUTER JOIN [Categories] AS cat ON ttc.[category_id] = cat.[id] " +
                    "INNER JOIN [Terms] AS rightTerms ON tt.[targetTerm_id] = rightTerms.[id] " +
                    "INNER JOIN [Terms] AS leftTerms ON tt.[sourceTerm_id] = leftTerms.[id] " +
                    "AND leftTerms.[TermText] " + comparison + " @left";

                mInternalWrapper.AddWithValue( command, "@left", term );
                using ( DbDataReader reader = command.ExecuteReader( ) )
                {
                    while ( reader.Read( ) )
                    {
                        DictionaryTerm entry = new DictionaryTerm( reader.GetString( 1 ), reader.GetString( 3 ),
                            new DbDataReaderWrapper( reader ).GetString( 4, null ), SourceUrl );
                        list.Add( entry );
                    }
                }
            }
        }

        /// <summary>
        /// Finds or creates both terms and the pair linking them, then links the category. Each
        /// step checks for an existing row first, so adding a pair that already exists does not
        /// insert a second TermTranslations row. It does insert another category link row.
        /// </summary>
        private bool Add( string left, string right, ITranslationCategory category )
        {
            // find the id of the left and right language term
            int leftTermId = FindTermID( LeftLanguage, left );
            if ( leftTermId <= 0 )
                leftTermId = InsertTerm( LeftLanguage, left );

            int rightTermId = FindTermID( RightLanguage, right );
            if ( rightTermId <= 0 )
                rightTermId = InsertTerm( RightLanguage, right );

            // find an existing entry for this term pair
            int pairId = FindTranslationID( leftTermId, rightTermId );

            // no entry exists - create a new one
            if ( pairId <= 0 )
                pairId = InsertTermPair( leftTermId, rightTermId );

            // The link is written before the success check, so a failed pair insert that returns
            // -1 still attempts a link row for id -1.
            AddCategoryToTermPair( pairId, category );

            // assume success when the entry exists
            return ( pairId > 0 );
        }

        /// <summary>
        /// Builds a &lt;Dictionary&gt; of &lt;Word&gt; nodes for the query and sets LastFullCount to
        /// their number. The SyncID of a Word is the id of its pair (the id Delete reads); those of
        /// Left and Right are the local Terms ids.
        /// </summary>
        public override XmlDocument Search( string queryString )
        {
            XmlDocument doc = new XmlDocument( );
            doc.InnerXml = "<Dictionary/>";

            // A '*' becomes '%', e.g. "hou*" becomes "hou%", matched with LIKE.
            string query = queryString.Replace( '*', '%' );
            List<IDictionaryTerm> list = new List<IDictionaryTerm>( );
            Lookup( query, list, "LIKE" );
            LastFullCount = list.Count;

            foreach ( IDictionaryTerm term in list )
            {
                int leftSyncID = FindTermID( LeftLanguage, term.SourceTerm );
                int rightSyncID = FindTermID( RightLanguage, term.ResultTerm );

                XmlNode parent = XmlNodeWrapper.AddChild( doc.DocumentElement, "Word" );
                XmlNodeWrapper.SetAttribute( parent, "Category", term.TermClass );
                XmlNodeWrapper.SetAttribute( parent, "SyncID", FindTranslationID( leftSyncID, rightSyncID ) );

                XmlNode left = XmlNodeWrapper.AddChild( parent, "Left" );
                left.InnerText = term.SourceTerm;
                XmlNodeWrapper.SetAttribute( left, "SyncID", leftSyncID );

                XmlNode right = XmlNodeWrapper.AddChild( parent, "Right" );
                right.InnerText = term.ResultTerm;
                XmlNodeWrapper.SetAttribute( right, "SyncID", rightSyncID );
            }

            return doc;
        }

        #endregion

        #region Public Interface

        public override void Connect( )
        {
            mInternalWrapper.Connect( );
        }

        public override void Close( )
        {
            mInternalWrapper.Close( );
        }

        public override int Empty( )
        {
            return mInternalWrapper.Empty( );
        }

        #endregion

        /// <summary>
        /// Releases the wrapper and sets it to null. Any member used after this throws, Connect
        /// included, since it goes through mInternalWrapper.
        /// </summary>
        protected override void Clear( )
        {
            mInternalWrapper.Close( );
            mInternalWrapper.Dispose( );
            mInternalWrapper = null;
        }

        #region Category Handling

        /// <summary>
        /// A null category, or an unnamed one with an empty Id, adds no link. A named category with
        /// an empty Id goes through InsertNewCategory first, and its Id is written back onto the
        /// caller's object.
        /// </summary>
        private void AddCategoryToTermPair( int pairID, ITranslationCategory category )
        {
            if ( category == null )
                return;

            if ( category.Id == Guid.Empty )
            {
                if ( string.IsNullOrEmpty( category.Name ) )
                    return;

                category.Id = InsertNewCategory( category );
            }

            using ( DbCommand command = mInternalWrapper.CreateCommand( ) )
            {
                command.Connection = Connection;
                command.CommandType = CommandType.Text;

                command.CommandText = "INSERT INTO [TermTranslationsCategories] ([termTranslation_id], [category_id]) VALUES (@transID, @categoryID)";

                mInternalWrapper.AddWithValue( command, "@transID", pairID );
                mInternalWrapper.AddWithValue( command, "@categoryID", category.Id );

                command.ExecuteNonQuery( );
            }
        }

        private Guid InsertNewCategory( ITranslationCategory category )
        {
            Guid id = Guid.NewGuid( );
            using ( DbCommand command = mInternalWrapper.CreateCommand(
                "INSERT INTO [Categories] ([id], [Name], [Description]) VALUES (@id, @name, @description)", Connection ) )
            {
                mInternalWrapper.AddWithValue( command, "@id", id );
                mInternalWrapper.AddWithValue( command, "@name", category.Name );
                mInternalWrapper.AddWithValue( command, "@description", category.Description ?? string.Empty );
                command.ExecuteNonQuery( );
            }
            return id;
        }

        /// <summary>
        /// The list always starts with the "unknown" category, Id Guid.Empty, in front of the
        /// stored rows. A Description that is NULL in the database makes GetString throw.
        /// </summary>
        private IList<ITranslationCategory> FindAllDictionaryCategories( )
        {
            List<ITranslationCategory> categories = new List<ITranslationCategory>( );

            TranslationCategory unknownCategory = new TranslationCategory( Guid.Empty );
            categories.Add( unknownCategory );

            using ( DbCommand command = mInternalWrapper.CreateCommand( ) )
            {
                command.Connection = Connection;
                command.CommandType = CommandType.Text;

                command.CommandText = "SELECT [id], [Name], [Description] FROM [Categories]";

                using ( DbDataReader reader = command.ExecuteReader( ) )
                {
                    while ( reader.Read( ) )
                    {
                        TranslationCategory category = new TranslationCategory( reader.GetGuid( 0 ), reader.GetString( 1 ), reader.GetString( 2 ) );

                        categories.Add( category );
                    }
                }
            }

            return categories;
        }

        /// <summary>
        /// Tries the pair in the given direction and then reversed. The int part of the result is
        /// -1 when neither direction exists, and the list is empty then. A pair with no category
        /// rows gets the unknown category (Guid.Empty), so the list is never empty once a pair is
        /// found.
        /// </summary>
        private KeyValuePair<int, IList<ITranslationCategory>> FindCategoriesForTermPair( int sourceID, int targetID )
        {
            int pairId = FindTranslationID( sourceID, targetID );
            if ( pairId < 0 )
                pairId = FindTranslationID( targetID, sourceID );

            KeyValuePair<int, IList<ITranslationCategory>> pair =
                new KeyValuePair<int, IList<ITranslationCategory>>( pairId, new List<ITranslationCategory>( ) );

            if ( pairId < 0 )
                return pair;

            using ( DbCommand command = mInternalWrapper.CreateCommand( ) )
            {
                command.Connection = Connection;
                command.CommandType = CommandType.Text;

                command.CommandText = "SELECT c.[id], c.[Name], c.[Description] FROM [Categories] AS c " +
                    "INNER JOIN [TermTranslationsCategories] AS j ON j.[category_id] = c.[id] " +
                    "WHERE (j.[termTranslation_id] = @transID)";

                mInternalWrapper.AddWithValue( command, "@transID", pairId );

                using ( DbDataReader reader = command.ExecuteReader( ) )
                {
                    while ( reader.Read( ) )
                    {
                        TranslationCategory category = new TranslationCategory( reader.GetGuid( 0 ), reader.GetString( 1 ), reader.GetString( 2 ) );
                        pair.Value.Add( category );
                    }
                }
            }

            if ( pair.Value == null || pair.Value.Count == 0 )
                pair.Value.Add( new TranslationCategory( Guid.Empty ) );

            return pair;
        }

        #endregion

        #region Database Update

        /// <summary>
        /// Returns the first matching TermTranslations id, or -1 when there is none. Callers test
        /// for &lt;= 0 or &lt; 0 to mean "not found".
        /// </summary>
        private int FindTranslationID( int sourceID, int targetID )
        {
            using ( DbCommand command = mInternalWrapper.CreateCommand( ) )
            {
                command.Connection = Connection;
                command.CommandText = "SELECT id FROM [TermTranslations] WHERE " +
                    "[sourceTerm_id] = @source AND [targetTerm_id] = @target";
                command.CommandType = CommandType.Text;

                mInternalWrapper.AddWithValue( command, "@source", sourceID );
                mInternalWrapper.AddWithValue( command, "@target", targetID );

                using ( DbDataReader reader = command.ExecuteReader( ) )
                {
                    if ( reader.Read( ) == true )
                        return reader.GetInt32( 0 );
                }
            }

            return -1;
        }

        /// <summary>
        /// Inserts an unapproved pair whose creation and modification times are the same UTC
        /// instant. It reads the new id back with FindTranslationID rather than from the insert, so
        /// a duplicate pair would return the older row's id.
        /// </summary>
        private int InsertTermPair( int sourceID, int targetID )
        {
            int pairID = -1;

            using ( DbCommand command = mInternalWrapper.CreateCommand( ) )
            {
                command.Connection = Connection;
                command.CommandType = CommandType.Text;

                command.CommandText = "INSERT INTO [TermTranslations] " +
                    "([sourceTerm_id], [targetTerm_id], [creator_id], [modifier_id], [CreationTime], [ModificationTime], [Approved]) " +
                    "VALUES (@source, @target, @creator, @modifier, @creationTime, @changedTime, @approved)";

                mInternalWrapper.AddWithValue( command, "@source", sourceID );
                mInternalWrapper.AddWithValue( command, "@target", targetID );

                // With no user set, creator and modifier are stored as NULL. With a user, FindUser
                // always returns the same fixed Guid, whatever the name.
                if ( string.IsNullOrEmpty( User ) == false )
                {
                    Guid user = FindUser( User );
                    mInternalWrapper.AddWithValue( command, "@creator", user );
                    mInternalWrapper.AddWithValue( command, "@modifier", user );
                }
                else
                {
                    mInternalWrapper.AddWithValue( command, "@creator", DBNull.Value );
                    mInternalWrapper.AddWithValue( command, "@modifier", DBNull.Value );
                }

                DateTime now = DateTime.UtcNow;
                mInternalWrapper.AddWithValue( command, "@creationTime", now );
                mInternalWrapper.AddWithValue( command, "@changedTime", now );
                mInternalWrapper.AddWithValue( command, "@approved", false );

                command.ExecuteNonQuery( );

                pairID = FindTranslationID( sourceID, targetID );
            }

            return pairID;
        }

        /// <summary>
        /// Stores the term with its StableHash value, then reads the id back through the hash
        /// lookup.
        /// </summary>
        private int InsertTerm( string language, string term )
        {
            using ( DbCommand command = mInternalWrapper.CreateCommand( ) )
            {
                command.Connection = Connection;
                command.CommandType = CommandType.Text;

                command.CommandText = "INSERT INTO [Terms] ([TermText], [Hash], [language_id]) VALUES (@text, @hash, @language)";

                mInternalWrapper.AddWithValue( command, "@text", term );
                mInternalWrapper.AddWithValue( command, "@hash", StableHash( term ) );
                mInternalWrapper.AddWithValue( command, "@language", FindLanguageID( language ) );

                command.ExecuteNonQuery( );
            }

            return FindTermID( language, term );
        }

        /// <summary>
        /// Terms are matched by hash, language and text, so two different terms with the same hash
        /// keep their own rows. Returns -1 when nothing matches.
        /// </summary>
        private int FindTermID( string language, string term )
        {
            int id = -1;

            using ( DbCommand command = mInternalWrapper.CreateCommand( ) )
            {
                command.Connection = Connection;
                command.CommandType = CommandType.Text;

                command.CommandText = "SELECT [id] FROM [Terms] WHERE [Hash] = @hash AND [language_id] = @language AND [TermText] = @text";
                mInternalWrapper.AddWithValue( command, "@hash", StableHash( term ) );
                mInternalWrapper.AddWithValue( command, "@text", term );
                mInternalWrapper.AddWithValue( command, "@language", FindLanguageID( language ) );

                using ( DbDataReader reader = command.ExecuteReader( ) )
                {
                    if ( reader.Read( ) )
                        id = reader.GetInt32( 0 );
                }
            }

            return id;
        }

        /// <summary>
        /// The stored hash of a term (FNV-1a over its characters): the same in every process and
        /// runtime, which String.GetHashCode is not.
        /// </summary>
        private static int StableHash( string term )
        {
            unchecked
            {
                int hash = (int)2166136261;
                foreach ( char c in term )
                    hash = ( hash ^ c ) * 16777619;
                return hash;
            }
        }

        /// <summary>
        /// Any language other than LeftLanguage maps to id 2, including null or a misspelled name.
        /// The ids 1 and 2 have to match the language_id values already stored in Terms.
        /// </summary>
        private int FindLanguageID( string language )
        {
            if ( language == LeftLanguage )
            {
                return 1;
            }
            else
            {
                return 2;
            }
        }

        private string FindLanguageEnglishName( string language )
        {
            return string.Empty;
        }
        #endregion
		
		#region Miscellaneous Functionality

        /// <summary>
        /// An empty name yields a new TranslationCategory(), which callers treat as "no category"
        /// through its empty Id. The name is matched with LIKE, so '%' or '_' in it act as
        /// wildcards. The first row read is taken; a name not stored yet gives a category with that
        /// name and an empty Id, which AddCategoryToTermPair inserts.
        /// </summary>
        private ITranslationCategory FindCategory( string category )
        {
            if ( string.IsNullOrEmpty( category ) )
                return new TranslationCategory( );

            string commandText = "SELECT [id], [Name], [Description] FROM [Categories] WHERE [Name] LIKE @cat";

            using ( DbCommand command = mInternalWrapper.CreateCommand( commandText, Connection ) )
            {
                // The parameter is added as "cat" without '@'. Whether that binds to @cat depends
                // on the provider.
                mInternalWrapper.AddWithValue( command, "cat", category );

                using ( DbDataReader reader = command.ExecuteReader( ) )
                {
                    if ( !reader.Read( ) )
                        return new TranslationCategory( category );
                    Guid id = reader.GetGuid( 0 );
                    string name = reader.GetString( 1 );
                    string description = reader.GetString( 2 );

                    return new TranslationCategory( id, name, description );
                }
            }
        }

        private Guid FindUser( string userName )
        {
            // this is only the dummy team id
            return new Guid( "{0365d3ac-22a1-4d6d-9c6d-27621e33d61f}" );
        }

        // find the translations for left and right side of a search pattern
        private IList<IDictionaryTerm> FindTermsWithWildcard( string searchPattern )
        {
            List<IDictionaryTerm> terms = new List<IDictionaryTerm>( );

            using ( DbCommand command = mInternalWrapper.CreateCommand( ) )
            {
                command.Connection = Connection;
                command.CommandType = CommandType.StoredProcedure;

                command.CommandText = "LeftSideSearch";
                mInternalWrapper.AddWithValue( command, "@searchPattern", searchPattern );

                using ( DbDataReader reader = command.ExecuteReader( ) )
                {
                    // Both passes share one cap of MaxSearchCount. A full left side leaves no room
                    // for right-side results.
                    while ( reader.Read( ) && terms.Count < MaxSearchCount )
                    {
                        DictionaryTerm term = new DictionaryTerm( reader.GetString( 1 ) );
                        terms.Add( term );
                    }
                }

                // The same command is reused with its @searchPattern parameter still attached.
                // Right-side results read column 0, while left-side results read column 1.
                command.CommandText = "RightSideSearch";
                using ( DbDataReader reader = command.ExecuteReader( ) )
                {
                    while ( reader.Read( ) && terms.Count < MaxSearchCount )
                    {
                        DictionaryTerm term = new DictionaryTerm( reader.GetString( 0 ) );
                        // Contains removes duplicates only if DictionaryTerm defines equality.
                        // Otherwise it compares references and never finds a match among new
                        // objects.
                        if ( terms.Contains( term ) == false )
                            terms.Add( term );
                    }
                }
            }

            return terms;
        }

        /// <summary>
        /// Quick and very Dirty ID assignment to all new and changed entries.
        /// </summary>
        /// <remarks>
        /// As we expect the dictionary applications to be single user applications it does
        /// assume that all new and changed entries haven't been synchronized before.
        /// </remarks>
        public int AssignSyncIds( )
        {
            using DbCommand cmd = mInternalWrapper.CreateCommand( );
            cmd.Connection = Connection;
            cmd.CommandText = "SELECT ID FROM [Word]";
            cmd.CommandType = CommandType.Text;

            using DbDataAdapter adapter = mInternalWrapper.CreateAdapter( cmd );
            DataTable table = new DataTable( );
            adapter.Fill( table );

            int updatedRows = 0;
            int id = 1;

            foreach ( DataRow row in table.Rows )
            {
                int localId = Convert.ToInt32( row.ItemArray[0] );
                string updateString = "UPDATE [Word] SET SyncID = @SyncID WHERE ID = @ID";

                using DbCommand updateCmd = mInternalWrapper.CreateCommand( updateString, Connection );
                mInternalWrapper.AddWithValue( updateCmd, "@SyncID", id++ );
                mInternalWrapper.AddWithValue( updateCmd, "@ID", localId );

                updatedRows += updateCmd.ExecuteNonQuery( );
            }

            return updatedRows;
        }

        /// <summary>
        /// Builds the folder and file names from category and languages, e.g. "Med.de_en" gives
        /// folder "Med.de_en.mcddbf" holding "Med.de_en.mcddb" and the database "Med.de_en.mdf";
        /// without a category the names are "de_en". The log path is computed and then dropped.
        /// </summary>
        public static void CreateDatabase( IUrl folder, string sourceLanguage, string targetLanguage, string category )
        {
            string baseName = ( string.IsNullOrEmpty( category ) ? "" : category + "." ) + sourceLanguage + "_" + targetLanguage;
            string definition = baseName + ".mcddb";
            string folderName = baseName + ".mcddbf";
            string databaseName = baseName + ".mdf";
            string dbLog = baseName + "_log.ldf";

            XmlDocument doc = new XmlDocument( );
            doc.InnerXml = "<DictionaryDatabase/>";
            XmlNode node = doc.DocumentElement;

            IUrl dbFolder = folder.AddFileEscaped( folderName );

            FileSystem.Shared.CreateDirectory( dbFolder );
            IUrl dbName = dbFolder.AddFileEscaped( databaseName );
            dbFolder.AddFileEscaped( dbLog );
            IUrl definitionUrl = dbFolder.AddFileEscaped( definition );
            XmlNodeWrapper.SetAttribute( node, "Database", dbName.ToRelative( dbFolder ).ToFileSystemPath( ) );
            XmlNodeWrapper.SetAttribute( node, "Category", category );
            XmlNodeWrapper.SetAttribute( node, "LeftLanguage", sourceLanguage );
            XmlNodeWrapper.SetAttribute( node, "RightLanguage", targetLanguage );

            XmlDocumentWrapper.Save( doc, definitionUrl );
            // opening the new definition creates its database
            new LingoDictionaryDatabaseWrapper( definitionUrl ).Dispose( );
        }

        #endregion

        #region ISimpleSyncable Members

        /// <summary>
        /// The SyncID of the given word.
        /// </summary>
        /// <returns>The SyncID of the given word, or -1 if it is not stored.</returns>
        public int LookupSyncID( string word )
        {
            using ( DbCommand command = mInternalWrapper.CreateCommand( "SELECT SyncID FROM [Word] WHERE Word = @Word", Connection ) )
            {
                mInternalWrapper.AddWithValue( command, "Word", word );
                using ( DbDataReader reader = command.ExecuteReader( ) )
                {
                    if ( !reader.Read( ) )
                        return -1;
                    return reader.GetInt32( 0 );
                }
            }
        }

        /// <summary>
        /// The last entry ID in the database.
        /// </summary>
        /// <returns>The last entry ID in the database.</returns>
        public int GetLastSyncID( )
        {
            using ( DbCommand command = mInternalWrapper.CreateCommand( ) )
            {
                command.Connection = Connection;
                command.CommandText = "SELECT Max(SyncID) FROM [Word]";
                command.CommandType = CommandType.Text;
                using ( DbDataReader reader = command.ExecuteReader( ) )
                {
                    reader.Read( );
                    // Max over an empty table is NULL, reported as 0 so that a sync range starting
                    // at 1 covers everything.
                    if ( reader.IsDBNull( 0 ) )
                        return 0;

                    return reader.GetInt32( 0 );
                }
            }
        }


        /// <summary>
        /// The last change ID in the database.
        /// </summary>
        /// <returns>The last change ID in the database.</returns>
        public int GetLastChangeID( )
        {
            using ( DbCommand command = mInternalWrapper.CreateCommand( ) )
            {
                command.Connection = Connection;
                command.CommandText = "SELECT Max(ID) FROM [Change]";
                command.CommandType = CommandType.Text;
                using ( DbDataReader reader = command.ExecuteReader( ) )
                {
                    reader.Read( );
                    if ( reader.IsDBNull( 0 ) )
                        return 0;

                    return reader.GetInt32( 0 );
                }
            }
        }

        /// <summary>
        /// The last downloaded change ID in the database.
        /// </summary>
        /// <returns>The last downloaded change ID, or -1 if none was stored.</returns>
        public int GetLastDownloadedChangeID( )
        {
            using ( DbCommand command = mInternalWrapper.CreateCommand( ) )
            {
                command.Connection = Connection;
                command.CommandText = "SELECT Max(LastDownloadedChangeID) FROM [Admin]";
                command.CommandType = CommandType.Text;
                using ( DbDataReader reader = command.ExecuteReader( ) )
                {
                    reader.Read( );
                    // -1 means no Admin row exists yet, not the ID of a downloaded change.
                    // SetLastDownloadedChangeID uses it to choose INSERT over UPDATE. In
                    // SynchronizeChanges it makes the first download start at 0.
                    if ( reader.IsDBNull( 0 ) )
                        return -1;

                    return reader.GetInt32( 0 );
                }
            }
        }

        protected void SetLastDownloadedChangeID( int ID )
        {
            if ( GetLastDownloadedChangeID( ) == -1 )
            {
                using ( DbCommand command = mInternalWrapper.CreateCommand( ) )
                {
                    command.Connection = Connection;
                    command.CommandText = "INSERT INTO [Admin] ([LastDownloadedChangeID]) VALUES (@ID)";
                    command.CommandType = CommandType.Text;
                    mInternalWrapper.AddWithValue( command, "ID", ID );
                    command.ExecuteNonQuery( );
                }
            }
            else
            {
                using ( DbCommand command = mInternalWrapper.CreateCommand( ) )
                {
                    command.Connection = Connection;
                    // No WHERE clause, so every Admin row gets the value. The table is expected to
                    // hold one row, made by the INSERT branch.
                    command.CommandText = "UPDATE [Admin] SET LastDownloadedChangeID = @ID";
                    command.CommandType = CommandType.Text;
                    mInternalWrapper.AddWithValue( command, "ID", ID );
                    command.ExecuteNonQuery( );
                }
            }
        }


        /// <summary>
        /// Adds the specified change for a specific SyncID to the change log.
        /// </summary>
        /// <param name="syncId">The SyncID the change refers to.</param>
        /// <param name="change">0 = Add, 1 = Delete, 2 = Edit</param>
        protected void AddChange( int syncId, int change )
        {
            using ( DbCommand command = mInternalWrapper.CreateCommand( ) )
            {
                command.Connection = Connection;
                command.CommandText = "INSERT INTO [Change] ([SyncID], [Change]) VALUES (@SyncID, @Change)";
                command.CommandType = CommandType.Text;
                mInternalWrapper.AddWithValue( command, "SyncID", syncId );
                mInternalWrapper.AddWithValue( command, "Change", change );
                command.ExecuteNonQuery( );
            }
        }

        /// <summary>
        /// This function synchronizes this database with the one specified as a parameter.
        /// </summary>
        /// <param name="other">The other database to sync with.</param>
        /// <returns>The number of tables that received new entries.</returns>
        public int Synchronize( ISimpleSyncable other )
        {
            ExecContext.SetStatus( "Synchronizing:" );
            ExecContext.SetProgress( 0, 2 );
            ExecContext.SetProgress2( 0, 0 );

            int retCode = 0;

            retCode += SynchronizeWords( other );
            ExecContext.IncProgress( 1 );

            retCode += SynchronizeChanges( other );
            ExecContext.IncProgress( 1 );

            return retCode;
        }

        /// <summary>
        /// Synchronizes the change table with the other database.
        /// </summary>
        /// <param name="other">The other database to sync with.</param>
        /// <returns>1 if changes were downloaded, otherwise 0.</returns>
        protected int SynchronizeChanges( ISimpleSyncable other )
        {
            ExecContext.SetStatus2( "Downloading changes:" );

            ExecContext.LogStandard( "Downloading changed entries..." );
            // Determine the range we haven't downloaded yet:
            int localID = GetLastDownloadedChangeID( );
            int otherID = other.GetLastChangeID( );
            // The other side's highest change ID is compared with our stored watermark. With no
            // watermark (-1) and an empty change log on the other side (0), there is nothing to
            // fetch.
            if ( localID >= otherID )
                return 0;    // there's no new entries, so we are done.

            int newEntries = otherID - localID;
            ExecContext.LogStandard( "Found {0} changed entries...", newEntries );

            // Ok, go and download the entries:
            int maxTransfer = 200;
            // Both ends are inclusive. From local 0 to other 450 the requests are 1–200, 201–400
            // and 401–600, which ends past 450 and is harmless.
            // The watermark each batch stores is the batch end, or the other side's last change ID
            // in the last batch.
            for ( int firstId = localID + 1; firstId <= otherID; firstId += maxTransfer )
            {
                ExecContext.ThrowOnAborted( );
                XmlDocument entries = other.DownloadChanges( firstId, firstId + maxTransfer - 1 );
                UploadChanges( entries );
            }

            return 1;
        }

        /// <summary>
        /// Synchronizes the word table with the other database.
        /// </summary>
        /// <param name="other">The other database to sync with.</param>
        /// <returns>1 if new entries were downloaded, otherwise 0.</returns>
        protected int SynchronizeWords( ISimpleSyncable other )
        {
            ExecContext.SetStatus2( "Downloading new:" );

            ExecContext.LogStandard( "Downloading new entries..." );

            // Determine the range we haven't downloaded yet:
            int localID = GetLastSyncID( );
            int otherID = other.GetLastSyncID( );
            // Range detection assumes SyncIDs are dense and increasing on both sides. A row whose
            // SyncID is at or below our current maximum is never pulled.
            if ( localID >= otherID )
                return 0;    // there's no new entries, so we are done.

            int newEntries = otherID - localID;
            ExecContext.LogStandard( "Found {0} new entries...", newEntries );
            ExecContext.SetProgress2( 0, newEntries );

            // Ok, go and download the entries:
            int maxTransfer = 200;
            for ( int firstId = localID + 1; firstId <= otherID; firstId += maxTransfer )
            {
                ExecContext.ThrowOnAborted( );
                XmlDocument newEntriesDocument = other.Download( firstId, firstId + maxTransfer - 1 );
                UploadNew( newEntriesDocument );
                // Progress moves by the batch size, not by rows received, so the last batch can
                // push it past newEntries.
                ExecContext.IncProgress2( maxTransfer );
            }

            return 1;
        }

        /// <summary>
        /// Downloads all entries from firstId to lastId (inclusive)
        /// </summary>
        /// <param name="firstId">The first ID.</param>
        /// <param name="lastId">The last ID.</param>
        /// <returns>An XmlDocument containing the entries.</returns>
        public XmlDocument Download( int firstId, int lastId )
        {
            XmlDocument doc = new XmlDocument( );
            doc.InnerXml = "<Dictionary/>";
            int cnt = 0;

            using ( DbCommand command = mInternalWrapper.CreateCommand( ) )
            {
                command.Connection = Connection;
                command.CommandText = "SELECT SyncID, Word, HyphenationRule, CreationDate, ChangeDate FROM [Word] " +
                    "WHERE SyncID >= @firstId AND SyncID <= @lastId";
                command.CommandType = CommandType.Text;

                mInternalWrapper.AddWithValue( command, "@firstId", firstId );
                mInternalWrapper.AddWithValue( command, "@lastId", lastId );
                using ( DbDataReader reader = command.ExecuteReader( ) )
                {

                    DbDataReaderWrapper readerWrapper = new DbDataReaderWrapper( reader );

                    while ( reader.Read( ) )
                    {
                        cnt++;
                        int i = 0;
                        int syncID = readerWrapper.GetInt( i++, 0 );
                        string word = readerWrapper.GetString( i++, null );
                        string rule = readerWrapper.GetString( i++, null );
                        DateTime creationDate = readerWrapper.GetDateTime( i++, DateTime.MinValue );
                        DateTime changeDate = readerWrapper.GetDateTime( i++, DateTime.MinValue );

                        // Each row becomes a <Hyphenation> node holding Word and Rule children
                        // with SyncID, CreationDate and ChangeDate attributes. UploadNewNode reads
                        // this shape. A NULL word or rule becomes empty text through the null
                        // default.
                        XmlNode hyphenationNode = XmlNodeWrapper.AddChild( doc.DocumentElement, "Hyphenation" );
                        XmlNode wordNode = XmlNodeWrapper.AddChild( hyphenationNode, "Word" );
                        XmlNode ruleNode = XmlNodeWrapper.AddChild( hyphenationNode, "Rule" );
                        XmlNodeWrapper.SetAttribute( hyphenationNode, "SyncID", syncID );
                        XmlNodeWrapper.SetAttribute( hyphenationNode, "CreationDate", creationDate );
                        XmlNodeWrapper.SetAttribute( hyphenationNode, "ChangeDate", changeDate );

                        wordNode.InnerText = word;
                        ruleNode.InnerText = rule;
                    }
                }
            }

            XmlNodeWrapper.SetAttribute( doc.DocumentElement, "Count", cnt );
            return doc;
        }

        /// <summary>
        /// Downloads all changes from firstId to lastId (inclusive)
        /// </summary>
        /// <param name="firstId">The first ID.</param>
        /// <param name="lastId">The last ID.</param>
        /// <returns>An XmlDocument containing the changes.</returns>
        public XmlDocument DownloadChanges( int firstId, int lastId )
        {
            XmlDocument doc = new XmlDocument( );
            doc.InnerXml = "<Dictionary/>";
            int cnt = 0;

            string selectText =
                   "SELECT Change.ID, Change.SyncID, Change.Change, Word.Word, Word.HyphenationRule, Word.ChangeDate FROM Word " +
                   "RIGHT OUTER JOIN Change ON Word.SyncID = Change.SyncID WHERE Change.ID >= @firstId AND Change.ID <= @lastId";

            using ( DbCommand command = mInternalWrapper.CreateCommand( selectText, Connection ) )
            {
                mInternalWrapper.AddWithValue( command, "firstId", firstId );
                mInternalWrapper.AddWithValue( command, "lastId", lastId );
                using ( DbDataReader reader = command.ExecuteReader( ) )
                {

                    DbDataReaderWrapper readerWrapper = new DbDataReaderWrapper( reader );

                    while ( reader.Read( ) )
                    {
                        cnt++;
                        int i = 0;
                        int changeID = readerWrapper.GetInt( i++, 0 );
                        int syncID = readerWrapper.GetInt( i++, 0 );
                        int change = readerWrapper.GetInt( i++, 0 ); // 0 = add, 1 = delete, 2 = edit
                        string word = readerWrapper.GetString( i++, null );
                        string rule = readerWrapper.GetString( i++, null );
                        DateTime changeDate = readerWrapper.GetDateTime( i++, DateTime.MinValue );

                        XmlNode hyphenationNode = XmlNodeWrapper.AddChild( doc.DocumentElement, "Hyphenation" );
                        XmlNode wordNode = XmlNodeWrapper.AddChild( hyphenationNode, "Word" );
                        XmlNode ruleNode = XmlNodeWrapper.AddChild( hyphenationNode, "Rule" );
                        // Only code 1 is marked. Adds (0) and edits (2) both go to SyncNode as
                        // updates of an existing SyncID.
                        if ( change == 1 )
                            XmlNodeWrapper.SetAttribute( hyphenationNode, "Deleted", true );
                        XmlNodeWrapper.SetAttribute( hyphenationNode, "SyncID", syncID );
                        XmlNodeWrapper.SetAttribute( hyphenationNode, "ChangeDate", changeDate );

                        wordNode.InnerText = word;
                        ruleNode.InnerText = rule;
                    }
                }
            }

            XmlNodeWrapper.SetAttribute( doc.DocumentElement, "Count", cnt );
            // The batch's last ID, or this database's maximum change ID when that is lower, goes out
            // with every batch and becomes the receiver's watermark.
            XmlNodeWrapper.SetAttribute( doc.DocumentElement, "LastChangeID", Math.Min( lastId, GetLastChangeID( ) ) );

            return doc;
        }

        protected int UploadNewNode( XmlNode node )
        {
            int syncID = XmlNodeWrapper.GetAttributeInt( node, "SyncID", -1 );
            DateTime creationDate = XmlNodeWrapper.GetAttributeDateTime( node, "CreationDate", DateTime.MinValue );
            DateTime changeDate = XmlNodeWrapper.GetAttributeDateTime( node, "ChangeDate", DateTime.MinValue );
            string category = XmlNodeWrapper.GetAttributeString( node, "Category", null );

            XmlNode wordNode = XmlNodeWrapper.LookupChild( node, "Word" );
            XmlNode ruleNode = XmlNodeWrapper.LookupChild( node, "Rule" );

            // LookupChild results are used without a null check, so a node with no Word or Rule
            // child throws here and stops the whole batch.
            string word = wordNode.InnerText;
            string rule = ruleNode.InnerText;


            using DbCommand command = mInternalWrapper.CreateCommand( );
            command.Connection = Connection;
            command.CommandText = "INSERT INTO [Word] ([SyncID], [Word], [HyphenationRule], [CreationDate], [ChangeDate]) " +
                "VALUES (@SyncID, @Word, @HyphenationRule, @CreationDate, @ChangeDate)";
            command.CommandType = CommandType.Text;

            // Add the new values to the data set:
            mInternalWrapper.AddWithValue( command, "SyncID", syncID );
            mInternalWrapper.AddWithValue( command, "Word", word );
            mInternalWrapper.AddWithValue( command, "HyphenationRule", rule );
            if ( string.IsNullOrEmpty( category ) )
                mInternalWrapper.AddWithValue( command, "Category", DBNull.Value );
            else
                mInternalWrapper.AddWithValue( command, "Category", category );

            // DateTime.MinValue is the "attribute absent" marker from the reads above and is
            // mapped to a database NULL, not stored as a date.
            if ( creationDate == DateTime.MinValue )
                mInternalWrapper.AddWithValue( command, "CreationDate", DBNull.Value );
            else
                mInternalWrapper.AddWithValue( command, "CreationDate", creationDate );

            if ( changeDate == DateTime.MinValue )
                mInternalWrapper.AddWithValue( command, "ChangeDate", DBNull.Value );
            else
                mInternalWrapper.AddWithValue( command, "ChangeDate", changeDate );

            return command.ExecuteNonQuery( );
        }

        /// <summary>
        /// Applies one downloaded change record. A node marked Deleted deletes the word with its
        /// SyncID. Any other node overwrites the word, rule, change date and category of the row
        /// with the same SyncID. Returns the rows affected, which is 0 when no local row has that
        /// SyncID, since nothing is inserted here.
        /// </summary>
        public int SyncNode( XmlNode node )
        {
            bool deleted = XmlNodeWrapper.GetAttributeBool( node, "Deleted", false );
            int syncID = XmlNodeWrapper.GetAttributeInt( node, "SyncID", -1 );
            // Deletion is checked before the Word and Rule children are read, so a delete record
            // needs only its attributes.
            if ( deleted )
            {
                using ( DbCommand deleteCommand = mInternalWrapper.CreateCommand( "DELETE FROM [Word] WHERE SyncID = @SyncID", Connection ) )
                {
                    mInternalWrapper.AddWithValue( deleteCommand, "SyncID", syncID );
                    return deleteCommand.ExecuteNonQuery( );
                }
            }
            
            DateTime changeDate = XmlNodeWrapper.GetAttributeDateTime( node, "ChangeDate", DateTime.MinValue );
            string category = XmlNodeWrapper.GetAttributeString( node, "Category", null );


            XmlNode wordNode = XmlNodeWrapper.LookupChild( node, "Word" );
            XmlNode ruleNode = XmlNodeWrapper.LookupChild( node, "Rule" );

            string word = wordNode.InnerText;
            string rule = ruleNode.InnerText;

            using DbCommand command = mInternalWrapper.CreateCommand( );
            command.Connection = Connection;
            command.CommandText = "UPDATE [Word] SET Word = @Word, HyphenationRule = @HyphenationRule, ChangeDate = @ChangeDate, Category = @Category " +
                "WHERE SyncID = @SyncID";
            command.CommandType = CommandType.Text;

            // Update values in the dataset	
            mInternalWrapper.AddWithValue( command, "SyncID", syncID );
            mInternalWrapper.AddWithValue( command, "Word", word );
            mInternalWrapper.AddWithValue( command, "HyphenationRule", rule );

            // An empty or missing category is written as NULL, not as an empty string.
            if ( string.IsNullOrEmpty( category ) )
                mInternalWrapper.AddWithValue( command, "Category", DBNull.Value );
            else
                mInternalWrapper.AddWithValue( command, "Category", category );

            if ( changeDate == DateTime.MinValue )
                mInternalWrapper.AddWithValue( command, "ChangeDate", DBNull.Value );
            else
                mInternalWrapper.AddWithValue( command, "ChangeDate", changeDate );

            return command.ExecuteNonQuery( );
        }

        /// <summary>
        /// Uploads the given changes contained in the xml document.
        /// </summary>
        /// <param name="doc">Changes to upload.</param>
        /// <returns>Number of changed rows.</returns>
        public int UploadChanges( XmlDocument doc )
        {
            // Nodes are applied one by one in document order, and the return value sums SyncNode's
            // rows, so updates that match nothing add 0.
            int count = 0;
            foreach ( XmlNode node in doc.DocumentElement.ChildNodes )
            {
                count += SyncNode( node );
            }

            // The batch's LastChangeID is stored as the download watermark after all its nodes are
            // applied. If a node throws first, the watermark stays put and the next sync fetches
            // the same range again. A document without the attribute sets the watermark to 0.
            int lastID = XmlNodeWrapper.GetAttributeInt( doc.DocumentElement, "LastChangeID", 0 );
            SetLastDownloadedChangeID( lastID );

            return count;
        }

        /// <summary>
        /// Upload the given words contained in the xml document.
        /// </summary>
        /// <param name="doc">Words to upload.</param>
        /// <returns>Number of added rows.</returns>
        public int UploadNew( XmlDocument doc )
        {
            // Each child of the root is inserted as a new Word row. A SyncID that is already
            // present locally goes to the database as a second insert with that SyncID.
            int count = 0;
            foreach ( XmlNode node in doc.DocumentElement.ChildNodes )
            {
                count += UploadNewNode( node );
            }

            return count;
        }

        /// <summary>
        /// Deletes an entry in the database.
        /// </summary>
        /// <param name="termPairNode">Term pair to delete.</param>
        /// <returns>Number of deleted rows.</returns>
        public int Delete( XmlNode termPairNode )
        {
            // The SyncID attribute is used as the TermTranslations id in both DELETEs. With no
            // attribute it stays -1 and matches nothing.
            int syncID = XmlNodeWrapper.GetAttributeInt( termPairNode, "SyncID", -1 );
            string catString = XmlNodeWrapper.GetAttributeString( termPairNode, "Category", null );
            // FindCategory returns a category with an empty Id when the attribute is missing or
            // empty, or names no stored category, and the category filter below is then dropped.
            ITranslationCategory category = FindCategory( catString );
            int deleted = 0;

            using ( DbCommand command = mInternalWrapper.CreateCommand( ) )
            {
                command.Connection = Connection;
                command.CommandType = CommandType.Text;

                // The link rows go first and the TermTranslations row after, so the translation is
                // never left deleted while its category links still point at it.
                command.CommandText = "DELETE FROM [TermTranslationsCategories] WHERE [termTranslation_id] = @translationID ";

                if ( category.Id != Guid.Empty )
                {
                    command.CommandText += "AND [category_id] = @categoryID";
                    mInternalWrapper.AddWithValue( command, "categoryID", category.Id );
                }

                mInternalWrapper.AddWithValue( command, "translationID", syncID );
                deleted = command.ExecuteNonQuery( );
            }

            // delete entry from translation table, unless it keeps a link to another category
            using ( DbCommand command = mInternalWrapper.CreateCommand(
                "DELETE FROM [TermTranslations] WHERE [id] = @translationID AND NOT EXISTS " +
                "(SELECT * FROM [TermTranslationsCategories] WHERE [termTranslation_id] = @translationID)", Connection ) )
            {
                mInternalWrapper.AddWithValue( command, "translationID", syncID );
                // The count from the first DELETE is overwritten here, so the result is only the
                // number of TermTranslations rows removed.
                deleted = command.ExecuteNonQuery( );
            }

            return deleted;
        }
        #endregion
    }
}
