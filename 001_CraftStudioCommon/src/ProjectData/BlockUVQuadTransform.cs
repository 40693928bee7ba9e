/*
 * Bit flags for a quad's UV transform; each member is its own bit, so members combine with bitwise
 * OR.
 */
using System;

namespace CraftStudioCommon.ProjectData
{
	[Flags]
	public enum BlockUVQuadTransform : byte
	{
		None = 0,
		Rotate90 = 1,
		Rotate180 = 2,
		Rotate270 = 4,
		MirrorHorizontal = 8,
		MirrorVertical = 16
	}
}
