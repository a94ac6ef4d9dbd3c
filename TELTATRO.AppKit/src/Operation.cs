using System;
using System.Collections.Generic;

namespace TELTATRO.AppKit {
	/// <summary>One undoable step of an operation.</summary>
	public abstract class Change {
		public abstract void Do();
		public abstract void Undo();

		public virtual void Redo() {
			Do();
		}
	}

	/// <summary>An editor whose edits run as named, undoable operations.</summary>
	public interface IOperationOriginator {
		Operation StartOperation(string name);
	}

	/// <summary>Something that counts its unsaved edits.</summary>
	public interface IModifiable {
		int Modified { get; set; }
	}

	/// <summary>
	/// Changes gathered under one name, run together and undone together. An operation started
	/// while another is open becomes part of it: its changes run when it is run, and are undone
	/// with the outer one.
	/// </summary>
	public class Operation {
		readonly List<Change> mChanges = new List<Change>();
		// The changes run so far, in the order they ran.
		readonly List<Change> mDone = new List<Change>();

		internal Operation(OperationManager manager, string name, Operation outer) {
			Manager = manager;
			Name = name;
			Outer = outer;
		}

		public string Name { get; private set; }
		public OperationManager Manager { get; private set; }
		internal Operation Outer { get; private set; }

		public int ChangeCount {
			get { return mChanges.Count; }
		}

		public void AddChange(Change change) {
			mChanges.Add(change);
		}

		/// <summary>Runs the changes not run yet and closes the operation.</summary>
		public void Run() {
			try {
				foreach (Change c in mChanges.ToArray()) {
					if (mDone.Contains(c))
						continue;
					c.Do();
					mDone.Add(c);
				}
			} finally {
				Manager.Close(this);
			}
		}

		/// <summary>Runs the operation; on a failure its changes are undone and the user is told.</summary>
		public void TryRunWithUI() {
			try {
				Run();
			} catch (Exception e) {
				Undo();
				Manager.Forget(this);
				new UserAgent().ReportException(string.Format("{0} failed: {1}", Name, e.Message));
			}
		}

		internal void TakeOver(Operation inner) {
			mChanges.AddRange(inner.mDone);
			mDone.AddRange(inner.mDone);
		}

		internal void Undo() {
			for (int i = mDone.Count - 1; i >= 0; i--)
				mDone[i].Undo();
		}

		internal void Redo() {
			foreach (Change c in mDone)
				c.Redo();
		}
	}

	/// <summary>The undo and redo history of one document.</summary>
	public class OperationManager {
		readonly List<Operation> mUndo = new List<Operation>();
		readonly List<Operation> mRedo = new List<Operation>();

		public OperationManager(IModifiable owner) {
			Owner = owner;
		}

		public IModifiable Owner { get; private set; }

		/// <summary>The innermost operation started and not run yet.</summary>
		public Operation CurrentOperation { get; private set; }

		public Operation StartOperation(string name) {
			CurrentOperation = new Operation(this, name, CurrentOperation);
			return CurrentOperation;
		}

		internal void Close(Operation op) {
			if (CurrentOperation == op)
				CurrentOperation = op.Outer;
			if (op.Outer != null) {
				op.Outer.TakeOver(op);
				return;
			}
			if (op.ChangeCount == 0)
				return;
			mUndo.Add(op);
			mRedo.Clear();
			// Below zero, the saved state was among the redo steps just dropped: no undo may count back to it.
			if (Owner != null)
				Owner.Modified = Owner.Modified < 0 ? mUndo.Count + 1 : Owner.Modified + 1;
		}

		internal void Forget(Operation op) {
			mUndo.Remove(op);
			if (op.Outer == null && op.ChangeCount > 0 && Owner != null)
				Owner.Modified--;
		}

		public bool CanUndo {
			get { return mUndo.Count > 0; }
		}

		public bool CanRedo {
			get { return mRedo.Count > 0; }
		}

		public string UndoName {
			get { return CanUndo ? mUndo[mUndo.Count - 1].Name : null; }
		}

		public string RedoName {
			get { return CanRedo ? mRedo[mRedo.Count - 1].Name : null; }
		}

		public void Undo() {
			if (!CanUndo)
				return;
			Operation op = mUndo[mUndo.Count - 1];
			mUndo.RemoveAt(mUndo.Count - 1);
			op.Undo();
			mRedo.Add(op);
			if (Owner != null)
				Owner.Modified--;
		}

		public void Redo() {
			if (!CanRedo)
				return;
			Operation op = mRedo[mRedo.Count - 1];
			mRedo.RemoveAt(mRedo.Count - 1);
			op.Redo();
			mUndo.Add(op);
			if (Owner != null)
				Owner.Modified++;
		}

		public void Clear() {
			mUndo.Clear();
			mRedo.Clear();
		}
	}
}
