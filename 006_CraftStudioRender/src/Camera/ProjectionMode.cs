namespace CraftStudio.Render.Camera
{
	/// <summary>
	/// How a camera projects; Perspective and Orthographic have the values of the project's camera
	/// setting.
	/// </summary>
	public enum ProjectionMode
	{
		Perspective = 0,
		Orthographic = 1,
		Custom = 2
	}
}
