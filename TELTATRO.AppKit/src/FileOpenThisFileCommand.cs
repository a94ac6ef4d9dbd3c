using System;

using TELTATRO.CoreKit;

namespace TELTATRO.AppKit {
	/// <summary>Opens the file it was made for, as a log from a list.</summary>
	public class FileOpenThisFileCommand : Command {
		public FileOpenThisFileCommand(IUrl url) {
			DefaultArgument = url;
		}

		public override string MenuTitle { get { return "Open"; } }
	}

	public static class DataGridViewExtensions {
		/// <summary>Adds a read-only text column of that name and header.</summary>
		public static System.Windows.Forms.DataGridViewTextBoxColumn AddStandardTextColumn(this System.Windows.Forms.DataGridView grid, string name, string header) {
			var column = new System.Windows.Forms.DataGridViewTextBoxColumn { Name = name, HeaderText = header, ReadOnly = true };
			grid.Columns.Add(column);
			return column;
		}
	}
}
