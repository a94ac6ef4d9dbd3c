/*
 * Declares the menu and toolbar commands of an alignment editor. Each is a Command subclass that
 * overrides only display properties: a menu title, a tooltip and, for most, an image from
 * LoadImage, which is given the Editor type and a path under AlignMdiEditor. The attribute on each
 * class puts it in the File, Edit or View group. No command here holds state or runs an action.
 * The getters return constants, or call LoadImage each time they are read.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using TELTATRO.AppKit;


namespace TELTATRO.AlignMdiEditorApi {

    //---------------------------------------------------- 
    // Commands
    //---------------------------------------------------- 

    [FileCommandGroup]
    public class FileAlignProjectCommand : Command {
         public override Image Image {
            // The resource path is the class name plus ".Image", a pattern every image-bearing
            // command in this file follows.
            get {return LoadImage(typeof(Editor),"AlignMdiEditor/FileAlignProjectCommand.Image");} 
        }
       public override string MenuTitle {
            get {return "New Align Project...";}
        }
        public override string ToolTipText {
            get {return "Starts the New Align Project Wizard";}
        }
    }
    [EditCommandGroup]     public class EditAlignShiftUpCommand : Command {
        public override string MenuTitle {
            get {  return "Shift Up...";}
        }
        public override string ToolTipText {
            get {return "Swaps the selected cell(s) with the one(s) above.";}
        }
        public override Image Image {
            get {return LoadImage(typeof(Editor),"AlignMdiEditor/EditAlignShiftUpCommand.Image");} 
        }
    }
    [ViewCommandGroup] public class ViewFilterFilesCommand : Command {
        public override string MenuTitle {
            get {return "Type:";}
        }
        /// <summary>
        /// This command is shown as a combo box rather than a button, and Width fixes that box at
        /// 150; unlike its neighbours, it overrides no Image.
        /// </summary>
        public override CommandControlType PrimaryControlType {
            get {return CommandControlType.ComboBox;}
        }
        public override int Width {
            get {return 150;}
        }

     public override string ToolTipText {
            get {return "Filter the type of files to align";}
        }
   }

[ViewCommandGroup] public class ViewOpenFileMapCommand : Command {

        public override Image Image {
            get {return LoadImage(typeof(Editor),"AlignMdiEditor/ViewOpenFileMapCommand.Image");} 
        }
       public override string MenuTitle {
            get {return "File Map";}
        }
        /// <summary>
        /// Only this command overrides AutoWaitCursor, returning true; the others keep whatever the
        /// Command base returns.
        /// </summary>
        public override bool AutoWaitCursor{
            get { return true; }
        }
        public override Keys ShortcutKeys {
            // The Keys flags are OR-ed into one value for Ctrl+Shift+R, the only shortcut defined
            // in this file.
            get {return (Keys.R | Keys.Shift | Keys.Control);}
        }
        public override string ToolTipText {
            get {return "Open the File Map";}
        }
    }
    [EditCommandGroup] public class EditAlignSwapCellsCommand : Command {
        public override string MenuTitle {
            get {return "Swap Cells...";}
        }
        public override string ToolTipText {
            get {return "Swaps the two selected cells.";}
        }
        public override Image Image {
            get {return LoadImage(typeof(Editor),"AlignMdiEditor/EditAlignSwapCellsCommand.Image");} 
        }
    }

    [EditCommandGroup] public class EditRemoveCellCommand : Command {
        public override string MenuTitle {
            get {return "Remove";}
        }
        public override string ToolTipText {
            get {return "Remove an empty cell";}
        }
        public override Image Image {
            get {return LoadImage(typeof(Editor),"AlignMdiEditor/EditRemoveCellCommand.Image");} 
        }
    }

    /// <summary>
    /// With no Image override, Add keeps whatever the Command base returns, unlike its Remove
    /// counterpart above.
    /// </summary>
    [EditCommandGroup] public class EditAddCellCommand : Command {
        public override string MenuTitle {
            get {return "Add";}
        }
        public override string ToolTipText {
            get {return "Insert an empty cell";}
        }
    }
    
    public class Resources {
        public Resources() { }
    }

    /// <summary>
    /// Mirrors EditAlignShiftUpCommand with the direction reversed; its image path follows the same
    /// class-name pattern.
    /// </summary>
    [EditCommandGroup] public class EditAlignShiftDownCommand : Command {
        public override string MenuTitle {
            get {  return "Shift Down...";}
        }
        public override string ToolTipText {
            get {return "Swaps the selected cell(s) with the one(s) below.";}
        }
        public override Image Image {
            get {return LoadImage(typeof(Editor),"AlignMdiEditor/EditAlignShiftDownCommand.Image");} 
        }
    }
}
