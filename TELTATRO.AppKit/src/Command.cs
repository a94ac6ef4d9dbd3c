/*
 * Describes commands as objects that know how they look and build the tool strip items that run
 * them. Each item's Tag holds a CommandBinding with the command, the responder it was added for
 * and its argument. The shared click and combo handlers read that binding and hand it to
 * CommandRouter. Command group attributes on command classes name the top-level menu a command
 * belongs in. IndexOfCommand and RemoveCommand find items by the command type in their binding, so
 * items without a binding never match.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace TELTATRO.AppKit {
	/// <summary>
	/// CreateToolStripItem chooses the item kind from this value. The four combo kinds all become a
	/// ToolStripComboBox, which is editable only for ComboBoxText.
	/// </summary>
	public enum CommandControlType {
		Button,
		Combo,
		ComboBox,
		ComboBoxOneTime,
		ComboBoxText,
		Toolbar
	}

	/// <summary>
	/// The attribute is inherited, so a command subclass lands in its base class's menu unless it
	/// declares its own group.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = true)]
	public abstract class CommandGroupAttribute : Attribute {
		public abstract string MenuName { get; }
	}

	public class FileCommandGroupAttribute : CommandGroupAttribute {
		public override string MenuName { get { return "&File"; } }
	}

	public class EditCommandGroupAttribute : CommandGroupAttribute {
		public override string MenuName { get { return "&Edit"; } }
	}

	public class ViewCommandGroupAttribute : CommandGroupAttribute {
		public override string MenuName { get { return "&View"; } }
	}

	public class ToolsCommandGroupAttribute : CommandGroupAttribute {
		public override string MenuName { get { return "&Tools"; } }
	}

	public class MenuCommandGroupAttribute : CommandGroupAttribute {
		/// <summary>
		/// A null menu name makes MdiEditor.AddCommands place the command under Tools.
		/// </summary>
		public override string MenuName { get { return null; } }
	}

	/// <summary>What a menu or toolbar item runs: the command, who it goes to first, and its argument.</summary>
	public class CommandBinding {
		public Command Command { get; set; }
		public object Responder { get; set; }
		public object Argument { get; set; }
		public bool ItemsLoaded { get; set; }
	}

	/// <summary>
	/// A user action with its title, tooltip, image and shortcut. Items made from it are routed to
	/// the responder they were added for (CommandRouter).
	/// </summary>
	public abstract class Command {
		public virtual string MenuTitle { get { return GetType().Name; } }
		public virtual string CheckedMenuTitle { get { return null; } }
		/// <summary>
		/// For example, "&amp;Save As..." becomes "Save As".
		/// </summary>
		public virtual string OperationName { get { return MenuTitle.Replace("...", "").Replace("&", ""); } }
		public virtual string ToolTipText { get { return null; } }
		public virtual Image Image { get { return null; } }
		public virtual Keys ShortcutKeys { get { return Keys.None; } }
		public virtual bool AutoWaitCursor { get { return false; } }
		public virtual bool HighlightCheckedState { get { return false; } }
		public virtual CommandControlType PrimaryControlType { get { return CommandControlType.Button; } }
		/// <summary>
		/// This is the width in pixels, used only for combo items, whose AutoSize is turned off.
		/// </summary>
		public virtual int Width { get { return 120; } }
		public virtual string Label { get { return null; } }

		public string Caption { get; set; }
		public object DefaultArgument { get; set; }

		/// <summary>The text an item shows: the caption when one is set, else the menu title.</summary>
		public string DisplayTitle {
			get { return Caption ?? MenuTitle; }
		}

		protected Image LoadImage(Type anchor, string name) {
			return ApplicationResources.Shared.GetImage(anchor, name);
		}

		/// <summary>
		/// inMenu is true for drop-downs and menu bars, where buttons become menu items. On a
		/// toolbar, a button with an image shows only the image. Combo items get no click handler:
		/// picking an entry runs the command with that entry's value.
		/// </summary>
		protected virtual ToolStripItem CreateToolStripItem(ToolStrip strip) {
			bool inMenu = strip is ToolStripDropDown || strip is MenuStrip;
			switch (PrimaryControlType) {
				case CommandControlType.Combo:
				case CommandControlType.ComboBox:
				case CommandControlType.ComboBoxOneTime:
				case CommandControlType.ComboBoxText:
					var combo = new ToolStripComboBox { DropDownStyle = PrimaryControlType == CommandControlType.ComboBoxText ? ComboBoxStyle.DropDown : ComboBoxStyle.DropDownList, AutoSize = false, Width = Width };
					combo.SelectedIndexChanged += OnComboSelected;
					return combo;
				case CommandControlType.Toolbar:
					return inMenu ? (ToolStripItem)new ToolStripMenuItem(DisplayTitle) : new ToolStripDropDownButton(DisplayTitle);
				default:
					ToolStripItem item = inMenu ? (ToolStripItem)new ToolStripMenuItem(DisplayTitle) : new ToolStripButton(DisplayTitle);
					// The shortcut is only shown as text beside the menu item. The key press
					// itself is matched by MdiEditor.LookupAccelerator, not by the menu item.
					if (item is ToolStripMenuItem && ShortcutKeys != Keys.None) {
						((ToolStripMenuItem)item).ShortcutKeyDisplayString = new KeysConverter().ConvertToString(ShortcutKeys);
					}
					item.Image = Image;
					if (!inMenu && Image != null)
						item.DisplayStyle = ToolStripItemDisplayStyle.Image;
					item.Click += OnItemClicked;
					return item;
			}
		}

		static void OnItemClicked(object sender, EventArgs e) {
			var item = (ToolStripItem)sender;
			// An item without a binding in Tag does nothing when clicked. The item itself goes to
			// CommandRouter as the command's sender.
			var binding = item.Tag as CommandBinding;
			if (binding != null)
				CommandRouter.TryInvoke(binding.Responder, item, binding.Command, binding.Argument);
		}

		static void OnComboSelected(object sender, EventArgs e) {
			var combo = (ToolStripComboBox)sender;
			var binding = combo.Tag as CommandBinding;
			var selected = combo.SelectedItem as DialogItem;
			// A selection made while CommandRouter is updating is ignored, so refilling or
			// reselecting the combo during an update doesn't run the command. Entries must be
			// DialogItems, whose Value becomes the argument.
			if (binding != null && selected != null && !CommandRouter.Updating)
				CommandRouter.TryInvoke(binding.Responder, combo, binding.Command, selected.Value);
		}

		ToolStripItem MakeItem(object responder, ToolStrip strip, object argument, string caption) {
			ToolStripItem item = CreateToolStripItem(strip);
			// A null argument falls back to DefaultArgument, so a null can't override a default. A
			// caption changes only this item's text, not the command's Caption.
			item.Tag = new CommandBinding { Command = this, Responder = responder, Argument = argument ?? DefaultArgument };
			item.ToolTipText = ToolTipText;
			if (caption != null)
				item.Text = caption;
			return item;
		}

		public ToolStripItem AddTo(object responder, ToolStrip strip) {
			// A combo-style command with a Label gets a ToolStripLabel in front of it on a toolbar
			// or menu bar, but not in a drop-down.
			if (PrimaryControlType != CommandControlType.Button && PrimaryControlType != CommandControlType.Toolbar && Label != null && !(strip is ToolStripDropDown))
				AddLabelTo(strip, Label);
			ToolStripItem item = MakeItem(responder, strip, null, null);
			strip.Items.Add(item);
			return item;
		}

		public ToolStripItem AddToWithStyle(object responder, ToolStrip strip, ToolStripItemDisplayStyle style) {
			ToolStripItem item = AddTo(responder, strip);
			item.DisplayStyle = style;
			return item;
		}

		/// <summary>Items inserted into a collection are menu items.</summary>
		static readonly ToolStripDropDownMenu sMenu = new ToolStripDropDownMenu();

		public ToolStripItem InsertAt(int index, object responder, ToolStripItemCollection items, object argument, string caption) {
			ToolStripItem item = MakeItem(responder, sMenu, argument, caption);
			// The index is clamped into the range 0 to Count, so a negative index inserts at the
			// start and any index past the end appends. For example, index 9 into four items
			// inserts at 4.
			items.Insert(Math.Max(0, Math.Min(index, items.Count)), item);
			return item;
		}

		public static void AddSeparatorTo(ToolStrip strip) {
			strip.Items.Add(new ToolStripSeparator());
		}

		public static void AddLabelTo(ToolStrip strip, string text) {
			strip.Items.Add(new ToolStripLabel(text));
		}

		public static int IndexOfCommand(Type type, ToolStripItemCollection items) {
			// IsInstanceOfType also matches subclasses of the type. The method returns the first
			// match, or -1 when there is none.
			for (int i = 0; i < items.Count; i++) {
				var binding = items[i].Tag as CommandBinding;
				if (binding != null && type.IsInstanceOfType(binding.Command))
					return i;
			}
			return -1;
		}

		public static void RemoveCommand(Type type, ToolStripItemCollection items) {
			// The loop walks backwards so removing an item doesn't shift the ones still to be
			// checked, and every match is removed.
			for (int i = items.Count - 1; i >= 0; i--) {
				var binding = items[i].Tag as CommandBinding;
				if (binding != null && type.IsInstanceOfType(binding.Command))
					items.RemoveAt(i);
			}
		}

		/// <summary>A context menu whose items are brought up to date each time it opens.</summary>
		public static ContextMenuStrip NewContextMenuStrip(object responder) {
			var menu = new ContextMenuStrip();
			menu.Opening += (s, e) => CommandRouter.UpdateItems(menu.Items);
			return menu;
		}
	}

	/// <summary>A command shown as a drop-down whose items its handler fills.</summary>
	public abstract class MenuCommand : Command {
		/// <summary>
		/// Unlike the base class, this item gets no click handler, image or shortcut text.
		/// </summary>
		protected override ToolStripItem CreateToolStripItem(ToolStrip strip) {
			if (strip is ToolStripDropDown || strip is MenuStrip)
				return new ToolStripMenuItem(DisplayTitle);
			return new ToolStripDropDownButton(DisplayTitle);
		}
	}

	/// <summary>
	/// Pairs a value with the text a list shows; ToString returns the text, which is what a combo
	/// box displays.
	/// </summary>
	public class DialogItem {
		public DialogItem(object value, string text) {
			Value = value;
			Text = text;
		}

		public object Value { get; set; }
		public string Text { get; set; }

		public override string ToString() {
			return Text;
		}
	}

	public class DialogItemList : List<DialogItem> {
	}
}
