/*
 * A plain record of a game's slug, title and description; the description argument may be omitted.
 */
namespace CraftStudioMasterCommon.Store
{
	public class GameInfo
	{
		public GameInfo(string _strSlug, string _strTitle, string _strDescription = "")
		{
			Slug = _strSlug;
			Title = _strTitle;
			Description = _strDescription;
		}

		public string Slug;

		public string Title;

		public string Description;
	}
}
