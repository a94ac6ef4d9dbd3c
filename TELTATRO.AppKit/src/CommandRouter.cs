using System;
using System.Linq;
using System.Windows.Forms;

namespace TELTATRO.AppKit {
	/// <summary>Something that handles commands and knows who comes before and after it.</summary>
	public interface IResponder {
		/// <summary>True when handled; called with cc.InUpdate first to set Enabled/Checked, then to run.</summary>
		bool OnCommand(CommandContext cc);
		IResponder GetNextResponder();
		IResponder GetFirstResponder();
	}

	public class CommandContext {
		public CommandContext(Command command, object sender, object argument, bool inUpdate) {
			Command = command;
			Sender = sender;
			Argument = argument;
			InUpdate = inUpdate;
			Enabled = true;
		}

		public Command Command { get; private set; }
		public object Sender { get; private set; }
		public object Argument { get; private set; }
		public bool InUpdate { get; private set; }
		public IResponder FirstResponder { get; set; }
		public bool Enabled { get; set; }
		public bool Checked { get; set; }
		public object Value { get; set; }
		public DialogItemList Items { get; set; }
		public bool LoadNewItems { get; set; }
		public bool Aborted { get; set; }
		public bool Failed { get; set; }
		public string Caption { get; set; }

		public string OperationName {
			get { return Command.OperationName; }
		}
	}

	/// <summary>
	/// Sends a command along the responder chain: from the first responder of the target (the
	/// focused pane or editor inside it) to each next responder, up to the main window.
	/// </summary>
	public static class CommandRouter {
		/// <summary>True while items are being brought up to date, so that their events do not run commands.</summary>
		public static bool Updating { get; private set; }

		public static IResponder FindResponder(object target) {
			for (object o = target; o != null; o = (o as Control)?.Parent) {
				if (o is IResponder)
					return (IResponder)o;
			}
			return null;
		}

		public static Editor FindEditor(object caller) {
			for (Control c = caller as Control; c != null; c = c.Parent) {
				if (c is Editor)
					return (Editor)c;
			}
			return null;
		}

		static IResponder FirstResponderOf(IResponder responder) {
			for (int i = 0; i < 16; i++) {
				IResponder first = responder.GetFirstResponder();
				if (first == null || first == responder)
					break;
				responder = first;
			}
			return responder;
		}

		/// <summary>Offers cc to each responder in turn; true when one handled it.</summary>
		public static bool Route(object target, CommandContext cc) {
			IResponder responder = FindResponder(target);
			if (responder == null)
				return false;
			IResponder first = FirstResponderOf(responder);
			cc.FirstResponder = first;
			int hops = 0;
			for (IResponder r = first; r != null && hops < 64; r = r.GetNextResponder(), hops++) {
				if (r.OnCommand(cc))
					return true;
			}
			// The target itself when its first responder's chain does not lead back to it.
			return first != responder && responder.OnCommand(cc);
		}

		/// <summary>Asks the chain whether the command is enabled, then runs it; true when it ran.</summary>
		public static bool TryInvoke(object target, object sender, Command command, object argument = null) {
			var update = new CommandContext(command, sender, argument ?? command.DefaultArgument, true);
			if (!Route(target, update) || !update.Enabled)
				return false;
			var cc = new CommandContext(command, sender, argument ?? command.DefaultArgument, false);
			Cursor cursor = Cursor.Current;
			if (command.AutoWaitCursor)
				Cursor.Current = Cursors.WaitCursor;
			try {
				Route(target, cc);
			} finally {
				Cursor.Current = cursor;
			}
			return !cc.Aborted && !cc.Failed;
		}

		/// <summary>The state of a command for a target: a routed update pass, disabled when no one handles it.</summary>
		public static CommandContext QueryState(object target, object sender, Command command, object argument, bool loadNewItems) {
			var cc = new CommandContext(command, sender, argument ?? command.DefaultArgument, true) { LoadNewItems = loadNewItems };
			if (!Route(target, cc))
				cc.Enabled = false;
			return cc;
		}

		public static void UpdateUI(Control root) {
			if (root == null)
				return;
			if (root is ToolStrip)
				UpdateItems(((ToolStrip)root).Items);
			foreach (Control child in root.Controls)
				UpdateUI(child);
		}

		public static void UpdateItems(ToolStripItemCollection items) {
			bool updating = Updating;
			Updating = true;
			try {
				foreach (ToolStripItem item in items.Cast<ToolStripItem>().ToList())
					UpdateItem(item);
			} finally {
				Updating = updating;
			}
		}

		static void UpdateItem(ToolStripItem item) {
			var binding = item.Tag as CommandBinding;
			if (binding != null) {
				Command command = binding.Command;
				bool oneTime = command.PrimaryControlType == CommandControlType.ComboBoxOneTime;
				CommandContext cc = QueryState(binding.Responder, item, command, binding.Argument, !(oneTime && binding.ItemsLoaded));
				var updater = item as ICommandItemUpdater;
				if (updater != null) {
					updater.Update(cc);
				} else {
					item.Enabled = cc.Enabled;
					if (item is ToolStripMenuItem)
						((ToolStripMenuItem)item).Checked = cc.Checked && command.CheckedMenuTitle == null;
					else if (item is ToolStripButton)
						((ToolStripButton)item).Checked = cc.Checked && command.HighlightCheckedState;
					if (command.CheckedMenuTitle != null && !(item is ToolStripComboBox))
						item.Text = cc.Checked ? command.CheckedMenuTitle : command.DisplayTitle;
					if (cc.Caption != null)
						item.Text = cc.Caption;
					if (item is ToolStripComboBox)
						UpdateCombo((ToolStripComboBox)item, binding, cc);
				}
			}
			var dropDown = item as ToolStripDropDownItem;
			if (dropDown != null && dropDown.HasDropDownItems)
				UpdateItems(dropDown.DropDownItems);
		}

		static void UpdateCombo(ToolStripComboBox combo, CommandBinding binding, CommandContext cc) {
			if (cc.Items != null) {
				combo.Items.Clear();
				combo.Items.AddRange(cc.Items.ToArray());
				binding.ItemsLoaded = true;
			}
			if (cc.Value == null)
				return;
			for (int i = 0; i < combo.Items.Count; i++) {
				var item = combo.Items[i] as DialogItem;
				if (item != null && Equals(item.Value, cc.Value) && combo.SelectedIndex != i)
					combo.SelectedIndex = i;
			}
		}
	}

	/// <summary>A toolbar item that takes its state from the command context itself.</summary>
	public interface ICommandItemUpdater {
		void Update(CommandContext cc);
	}
}
