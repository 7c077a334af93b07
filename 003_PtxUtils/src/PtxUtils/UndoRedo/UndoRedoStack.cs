using System;
using System.Collections.Generic;

namespace PtxUtils.UndoRedo
{
	/// <summary>
	/// A stack of actions that can be undone and redone
	/// </summary>
	public sealed class UndoRedoStack
	{
		/// <summary>
		/// A modification has occurred to the undo/redo stack, either
		/// a change, redo or an undo
		/// </summary>
		public event Action Modified;

		/// <summary>
		/// A change on the undo/redo stack has been undone
		/// </summary>
		public event ChangeUndoneRedoneDelegate ChangeUndone;

        /// <summary>
        /// A change on the undo/redo stack has been redone
        /// </summary>
        public event ChangeUndoneRedoneDelegate ChangeRedone;

		/// <summary>
		/// Receives the change that was just undone or redone.
		/// </summary>
		public delegate void ChangeUndoneRedoneDelegate(UndoRedoChange change);

		private readonly Stack<UndoRedoChange> undoStack = new Stack<UndoRedoChange>();
		private readonly Stack<UndoRedoChange> redoStack = new Stack<UndoRedoChange>();


		/// <summary>
		/// Determines if the change stack can be undone; i.e. there are changes to be undone
		/// </summary>
		/// <value><c>true</c> if [can undo]; otherwise, <c>false</c>.</value>
		public bool CanUndo { get { return undoStack.Count > 0; } }

		/// <summary>
		/// Determines if the change stack can be redone; i.e. there are changes that were undone
		/// and not followed by a new change
		/// </summary>
		/// <value><c>true</c> if [can redo]; otherwise, <c>false</c>.</value>
		public bool CanRedo { get { return redoStack.Count > 0; } }

		/// <summary>
		/// Returns the next change description if this stack were to be
		/// undone; otherwise if no undo's are available, returns the empty
		/// string
		/// </summary>
		/// <value>The description.</value>
		public string UndoDescription { get { return !CanUndo ? string.Empty : undoStack.Peek().Description; } }

		/// <summary>
		/// Returns the next change description if this stack were to be
		/// redone; otherwise if there any no redo's queued, returns the empty
		/// string
		/// </summary>
		/// <value>The description.</value>
		public string RedoDescription { get { return !CanRedo ? string.Empty : redoStack.Peek().Description; } }

		/// <summary>
		/// Adds a change to the undo and redo stack to allow users to undo and redo a change that occurred
		/// </summary>
		/// <param name="change">The change describing something that has occurred.</param>
		public void AddChange(UndoRedoChange change)
		{
			if (change == null) throw new ArgumentNullException("change");
			// Rejects an instance that is already on either stack, so the same change cannot be
			// added twice. The check is a linear scan.
			if (undoStack.Contains(change) || redoStack.Contains(change))
				throw new ArgumentException("The specified change is already on the undo/redo stack", "change");
			undoStack.Push(change);
			// Any new change throws away the redo history.
			redoStack.Clear();
            OnModified();
		}

		/// <summary>
		/// Undo the last change on the undo/redo stack
		/// </summary>
		public void Undo()
		{
			if (!CanUndo)
				throw new InvalidOperationException("Can't undo when there is nothing to undo");
			var change = undoStack.Pop();
			// If change.Undo throws, the change has already been popped and is lost from both
			// stacks.
			change.Undo();
			redoStack.Push(change);
			// Modified fires before ChangeUndone, so Modified handlers already see the updated
			// stacks.
			OnModified();
			if(ChangeUndone != null)
				ChangeUndone(change);
		}

		/// <summary>
		/// Redo the last change on the undo/redo stack
		/// </summary>
		public void Redo()
		{
			if (!CanRedo)
				throw new InvalidOperationException("Can't redo when there is nothing to redo");
			var change = redoStack.Pop();
			change.Redo();
			undoStack.Push(change);
			OnModified();
			if(ChangeRedone != null)
				ChangeRedone(change);
		}

		/// <summary>
		/// Clears the <see cref="UndoRedoStack"/>
		/// </summary>
		public void Clear()
		{
			// Clear always raises Modified, even when both stacks were already empty.
			undoStack.Clear();
			redoStack.Clear();
			OnModified();
		}

		private void OnModified()
		{
			if (Modified != null) Modified();
		}
	}
}
