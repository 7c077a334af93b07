using System.Collections.Generic;

namespace PtxUtils.UndoRedo
{
	/// <summary>
	/// A utility class that works like a using statement to monitor changes
	/// to a collection of items. When the object is disposed, it compares the current state of the items
	/// with clones of their originals using <see cref="IDeepEquatable{T}"/>. If there are changes
	/// your <see cref="CreateChange"/> function is called to return the appropriate undo/redo action. All the generated
	/// undo/redo actions are then grouped together in a <see cref="MultiItemChange"/> that is added to the <see cref="UndoRedoStack"/>
	/// 
	/// This allows changes like the ones in the example below to be undone together.
	/// <code>
	/// editButton.Clicked += (sender,args) =>
	/// {
	///		using (var changeWatcher = new ItemChangeWatcher(undoRedoStack, "Editing multiple Paragraphs", paragraphs))
	///		{
	///		  foreach(var paragraph in paratoedit)
	///		     paragraph.Style = "My Style"
	///		}
	/// }
	/// </code>
	/// </summary>
	/// <typeparam name="T">The type of object that has to implement ICloneable and <see cref="IDeepEquatable{T}"/></typeparam>
	public abstract class ItemChangeWatcher<T> : System.IDisposable where T : System.ICloneable, IDeepEquatable<T>
	{
		/// <summary>
		/// The two lists run in parallel: index i in the originals is the clone taken at
		/// construction of the item at index i in the watched items.
		/// </summary>
		private readonly List<T> itemOriginalState = new List<T>();
		private readonly List<T> itemsToWatch = new List<T>();
		private readonly UndoRedoStack stack;
		private readonly string description;

		/// <summary>
		/// Initializes a new instance of the <see cref="ItemChangeWatcher{T}"/> class
		/// </summary>
		/// <param name="stack">The stack responsible for the UndoActions</param>
		/// <param name="description">The description for the multi item change</param>
		/// <param name="itemsToWatch">The items you wish to monitor changes to</param>
		protected ItemChangeWatcher(UndoRedoStack stack, string description, IEnumerable<T> itemsToWatch)
		{
			this.stack = stack;
			this.description = description;

			foreach (var item in itemsToWatch)
			{
				this.itemsToWatch.Add(item);
				// Takes the snapshot here, so changes made before construction are never recorded.
				itemOriginalState.Add((T) item.Clone());
			}
		}
		
		/// <summary>
		/// Compares the original state of the items to the current state. If a change has occurred, it
		/// calls the <see cref="CreateChange"/> action to create the undo/redo action needed for this
		/// change
		/// </summary>
		public void Dispose()
		{
			// The array grows in steps of the item count. With 3 items and 2 changes it grows to
			// 3, then is trimmed to 2 at the end.
			UndoRedoChange[] changes = new UndoRedoChange[0];
			int changelength = 0;
			for(var i = 0; i < itemsToWatch.Count; ++i)
			{
				var original = itemOriginalState[i];
				var item = itemsToWatch[i];
				// Compare the item to the original item using the deep equals implementation
				if (!original.DeepEquals(item))
				{
					// The new state is cloned, so later edits to the live item do not change the
					// recorded change.
					var change = CreateChange(original, (T)item.Clone());
					if (change != null)
					{
						if (changes.Length <= changelength)
						{
							System.Array.Resize(ref changes, changes.Length + itemsToWatch.Count);
						}
						changes[changelength++] = change;
					}
				}
			}
			// When nothing changed, or CreateChange returned null for every item, nothing is
			// pushed and the redo stack stays intact.
			if(changelength > 0) // add the group
			{
				System.Array.Resize(ref changes, changelength);
				stack.AddChange(new MultiItemChange(changes, description));
			}
		}

		/// <summary>
		/// Handler that implements the creation of an undo/redo of an action. The parameters for the change
		/// are taken from the original state and new state in this function
		/// </summary>
		/// <param name="originalState">The original state.</param>
		/// <param name="newState">The new state.</param>
		/// <returns>UndoRedoChange</returns>
		protected abstract UndoRedoChange CreateChange(T originalState, T newState);
	}
}
