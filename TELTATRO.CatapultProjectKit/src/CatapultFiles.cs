/*
 * Holds the file extensions, written without leading dots, by which the authoring tool's files are
 * recognised. ExtensionList holds all of a type's extensions separated by semicolons, and
 * Extension holds just one of them.
 */
using System;

namespace TELTATRO.CatapultProjectKit
{
	/// <summary>The authoring tool's project file.</summary>
	public static class CatapultProject
	{
		public const string FlareExtension = "flprj";
	}

	/// <summary>Topics: XHTML files, segmented by the project.</summary>
	public static class CatapultTopicFile
	{
		/// <summary>
		/// Topics have no single Extension, only this list of three.
		/// </summary>
		public const string ExtensionList = "htm;html;xhtml";
	}

	// The authoring tool's other XML files: an "fl" extension, with a "bl" twin for the older form.
	public static class CatapultSnippetFile { public const string Extension = "flsnp"; public const string ExtensionList = "flsnp;blsnp"; }
	public static class CatapultMasterPageFile { public const string Extension = "flmsp"; public const string ExtensionList = "flmsp;blmsp"; }
	public static class CatapultPageLayoutFile { public const string Extension = "flpgl"; public const string ExtensionList = "flpgl;blpgl"; }
	/// <summary>
	/// Types with only an Extension have no second form listed here.
	/// </summary>
	public static class CatapultTargetFile { public const string Extension = "fltar"; }
	public static class CatapultSkinFile { public const string Extension = "flskn"; public const string ExtensionList = "flskn;blskn"; }
	public static class CatapultVariableSetFile { public const string Extension = "flvar"; }
	public static class CatapultSearchFilterSetFile { public const string Extension = "flsfs"; }
	public static class CatapultTocFile { public const string Extension = "fltoc"; }
	public static class CatapultBrowseSequenceFile { public const string Extension = "flbrs"; }
	public static class CatapultGlossaryFile { public const string Extension = "flglo"; }
	public static class CatapultAutoIndexFile { public const string Extension = "flaix"; public const string ExtensionList = "flaix;blaix"; }
	public static class CatapultSynonymFile { public const string Extension = "flsyn"; public const string ExtensionList = "flsyn;blsyn"; }
	public static class CatapultIndexLinkFile { public const string Extension = "flixl"; public const string ExtensionList = "flixl;blixl"; }
	/// <summary>
	/// CSS has no twin form, so its list holds the one extension.
	/// </summary>
	public static class CatapultCssFile { public const string Extension = "css"; public const string ExtensionList = "css"; }
}
