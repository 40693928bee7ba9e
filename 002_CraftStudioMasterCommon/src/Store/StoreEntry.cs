/*
 * A plain store item record whose id, title and description are set by the constructor.
 */
namespace CraftStudioMasterCommon.Store
{
	public class StoreEntry
	{
		public StoreEntry(uint _uiId, string _strTitle, string _strDescription)
		{
			Id = _uiId;
			Title = _strTitle;
			Description = _strDescription;
		}

		public uint Id;

		public string Title;

		public string Description;
	}
}
