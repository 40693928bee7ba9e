namespace CraftStudio.Render
{
	/// <summary>
	/// Something the renderer draws for each camera that sees it.
	/// </summary>
	public interface IRenderable
	{
		void Draw();
	}
}
