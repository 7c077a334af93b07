namespace PtxUtils
{
	/// <summary>
	/// The settings that PtxUtils keeps for the user (see <see cref="Memento"/>).
	/// </summary>
	public interface IPtxUtilsSettings
	{
		/// <summary>
		/// The keyed store of Memento: XML strings by key.
		/// </summary>
		SerializableStringDictionary MementoData { get; set; }

		void SafeSave();
	}
}
