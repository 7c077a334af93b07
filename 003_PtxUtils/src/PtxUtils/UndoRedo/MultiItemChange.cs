using System.Collections.Generic;

namespace PtxUtils.UndoRedo
{
	/// <summary>
	/// An undoredochange that is a composition of several other undo/redo actions
	/// </summary>
	public sealed class MultiItemChange : UndoRedoChange
	{
		private readonly UndoRedoChange[] itemChanges;

		/// <summary>
		/// Initializes a new instance of the <see cref="MultiItemChange"/> class
		/// </summary>
		/// <param name="itemChanges">The item changes.</param>
		/// <param name="description">The description.</param>
		public MultiItemChange(UndoRedoChange[] itemChanges, string description)
		{
			this.itemChanges = itemChanges;
			Description = description;
		}

		/// <summary>
		/// All the changes that were completed as part of this action
		/// </summary>
		/// <value>All changes.</value>
		public IEnumerable<UndoRedoChange> AllChanges { get { return itemChanges; } }

		/// <summary>
		/// Undoes all the changes in the group
		/// </summary>
		public void Undo()
		{
			// Undo runs in insertion order rather than reverse, so the item changes are assumed to
			// be independent of one another.
			foreach (var change in itemChanges)
			{
				change.Undo();
			}
		}


		/// <summary>
		/// Redo all the changes in the group
		/// </summary>
		public void Redo()
        {
            foreach (var change in itemChanges)
            {
                change.Redo();
            }
        }


        #region UndoRedoChange Members

        /// <summary>
        /// The description of this change for the UndoRedo stack
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; private set; }

		#endregion
	}
}
