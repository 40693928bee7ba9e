/*
 * Base for the map block meshes, holding the texture-coordinate pipeline they share. For each quad
 * of a block type, SetupQuadUVs asks the shape's own class, through the GetUVCenter and
 * GetUVPoints switches, for the quad's pixel center and four pixel corners. It mirrors and rotates
 * those corners about the center according to the quad's transform flags. It then nudges them
 * inward, divides them by the tileset size and hands the result to the inherited SetupQuadUV.
 * Unlike the geometry generator, the two dispatch switches throw NotSupportedException for a shape
 * they don't list.
 */
using CraftStudio.Render.Primitives;
using CraftStudioCommon.ProjectData;
using Microsoft.Xna.Framework;
using System;

namespace CraftStudio.Render.Map.Blocks
{
	public abstract class BaseBlock : Primitive
	{
		protected BaseBlock() : base()
		{

		}

		/// <summary>
		/// Delegates to the static method of the class that matches the shape, passing the quad
		/// index, offset and tile size through unchanged.
		/// </summary>
		public static Point GetUVCenter(BlockShape _shape, int _iQuad, Point _uvOffset, ushort _uiTileSize)
		{
			//Adjust for any offsets.
			switch(_shape)
			{
				case BlockShape.Cube:
					return CubeBlock.GetUVCenter(_iQuad, _uvOffset, _uiTileSize);
				case BlockShape.Pane:
					return PaneBlock.GetUVCenter(_iQuad, _uvOffset, _uiTileSize);
				case BlockShape.PaneCorner:
					return PaneCornerBlock.GetUVCenter(_iQuad, _uvOffset, _uiTileSize);
				case BlockShape.Stairs:
					return StairsBlock.GetUVCenter(_iQuad, _uvOffset, _uiTileSize);
				case BlockShape.InvertedStairs:
					return InvertedStairsBlock.GetUVCenter(_iQuad, _uvOffset, _uiTileSize);
				case BlockShape.StairsCorner:
					return StairsCornerBlock.GetUVCenter(_iQuad, _uvOffset, _uiTileSize);
				case BlockShape.Slope:
					return SlopeBlock.GetUVCenter(_iQuad, _uvOffset, _uiTileSize);
				case BlockShape.InvertedSlope:
					return InvertedSlopeBlock.GetUVCenter(_iQuad, _uvOffset, _uiTileSize);
				case BlockShape.SlopeCorner:
					return SlopeCornerBlock.GetUVCenter(_iQuad, _uvOffset, _uiTileSize);
				case BlockShape.HorizontalSlab:
					return HorizontalSlabBlock.GetUVCenter(_iQuad, _uvOffset, _uiTileSize);
				case BlockShape.VerticalSlab:
					return VerticalSlabBlock.GetUVCenter(_iQuad, _uvOffset, _uiTileSize);
				case BlockShape.Post:
					return PostBlock.GetUVCenter(_iQuad, _uvOffset, _uiTileSize);
			}

			throw new NotSupportedException();
		}

		public static Point[] GetUVPoints(BlockShape _shape, int _iQuad, Point _uvOffset, ushort _uiTileSize)
		{
			//Adjust for any offsets.
			switch (_shape)
			{
				case BlockShape.Cube:
					return CubeBlock.GetUVPoints(_iQuad, _uvOffset, _uiTileSize);
				case BlockShape.Pane:
					return PaneBlock.GetUVPoints(_iQuad, _uvOffset, _uiTileSize);
				case BlockShape.PaneCorner:
					return PaneCornerBlock.GetUVPoints(_iQuad, _uvOffset, _uiTileSize);
				case BlockShape.Stairs:
					return StairsBlock.GetUVPoints(_iQuad, _uvOffset, _uiTileSize);
				case BlockShape.InvertedStairs:
					return InvertedStairsBlock.GetUVPoints(_iQuad, _uvOffset, _uiTileSize);
				case BlockShape.StairsCorner:
					return StairsCornerBlock.GetUVPoints(_iQuad, _uvOffset, _uiTileSize);
				case BlockShape.Slope:
					return SlopeBlock.GetUVPoints(_iQuad, _uvOffset, _uiTileSize);
				case BlockShape.InvertedSlope:
					return InvertedSlopeBlock.GetUVPoints(_iQuad, _uvOffset, _uiTileSize);
				case BlockShape.SlopeCorner:
					return SlopeCornerBlock.GetUVPoints(_iQuad, _uvOffset, _uiTileSize);
				case BlockShape.HorizontalSlab:
					return HorizontalSlabBlock.GetUVPoints(_iQuad, _uvOffset, _uiTileSize);
				case BlockShape.VerticalSlab:
					return VerticalSlabBlock.GetUVPoints(_iQuad, _uvOffset, _uiTileSize);
				case BlockShape.Post:
					return PostBlock.GetUVPoints(_iQuad, _uvOffset, _uiTileSize);
			}

			throw new NotSupportedException();
		}

		/// <summary>
		/// Needs at least four points. On each axis a coordinate moves 0.01 pixel toward the
		/// center: one at or past the center drops, and one below it rises. Example: corner (32,16)
		/// with center (24,8) and a 256×256 tileset becomes (31.99,15.99), then about
		/// (0.12496,0.06246).
		/// </summary>
		public static Vector2[] GetNormalizedUVQuad(Point[] _aUVPoints, Point _center, Vector2 _vTileSetSize)
		{
			//Total hack to bump UV here to hide rendering glitches.
			Vector2[] aNormalizedUVQuad = new Vector2[4];
			for (int i = 0; i < 4; i++)
			{
				aNormalizedUVQuad[i] = new Vector2(_aUVPoints[i].X + (0.01f * ((_aUVPoints[i].X >= _center.X) ? -1 : 1)), _aUVPoints[i].Y + (0.01f * ((_aUVPoints[i].Y >= _center.Y) ? -1 : 1)));
				aNormalizedUVQuad[i].X /= _vTileSetSize.X;
				aNormalizedUVQuad[i].Y /= _vTileSetSize.Y;
			}

			return aNormalizedUVQuad;
		}

		/// <summary>
		/// Mirroring writes back into the caller's _aUV array, then rotation builds a new array, so
		/// mirroring always comes before rotation. Both act about _origin, so the quad stays
		/// centered where it was.
		/// </summary>
		public static Point[] ApplyQuadUVTransform(Point[] _aUV, Point _origin, CraftStudioCommon.ProjectData.BlockUVQuadTransform _transform)
		{
			//Mirror.
			if(_transform.HasFlag(BlockUVQuadTransform.MirrorX))
			{
				for(int i = 0; i < 4; i++)
				{
					// Reflects X across the origin: with origin X 8, an X of 16 becomes 0.
					_aUV[i] = new Point(_origin.X + (_origin.X - _aUV[i].X), _aUV[i].Y);
				}
			}

			if(_transform.HasFlag(BlockUVQuadTransform.MirrorY))
			{
				for (int i = 0; i < 4; i++)
				{
					_aUV[i] = new Point(_aUV[i].X, _origin.Y + (_origin.Y - _aUV[i].Y));
				}
			}

			//Rotation about the origin.
			Point[] aFinalUV = new Point[4];
			// iSin carries the cosine term and iCos the sine term of the turn; these defaults of 1
			// and 0 leave the points unchanged. Only one rotation applies, checked in the order
			// RotateCW, RotateFlip, RotateCCW.
			int iSin = 1;
			int iCos = 0;
			if(_transform.HasFlag(BlockUVQuadTransform.RotateCW))
			{
				iSin = 0;
				iCos = 1;
			}
			else if (_transform.HasFlag(BlockUVQuadTransform.RotateFlip))
			{
				iSin = -1;
				iCos = 0;
			}
			else if (_transform.HasFlag(BlockUVQuadTransform.RotateCCW))
			{
				iSin = 0;
				iCos = -1;
			}

			for(int i = 0; i < 4; i++)
			{
				// Integer quarter turns about the origin. With origin (8,8), the point (16,8) goes
				// to (8,16) under RotateCW, to (0,8) under RotateFlip and to (8,0) under
				// RotateCCW.
				aFinalUV[i].X = _origin.X + (_aUV[i].X - _origin.X) * iSin - (_aUV[i].Y - _origin.Y) * iCos;
				aFinalUV[i].Y = _origin.Y + (_aUV[i].X - _origin.X) * iCos + (_aUV[i].Y - _origin.Y) * iSin;
			}

			return aFinalUV;
		}

		/// <summary>
		/// Loops over UVQuadOffsets, so UVQuadTransforms must have at least as many entries. The
		/// index i both chooses the shape's UV layout and names the target quad in SetupQuadUV.
		/// </summary>
		public void SetupQuadUVs(BlockType _blockType, ushort _uiTileSize, Vector2 _vTileSetSize)
		{
			//Setup UVs
			for(int i = 0; i < _blockType.UVQuadOffsets.Length; i++)
			{
				//Generate new quad UVs (pixels relative to image)
				Point center = GetUVCenter(_blockType.Shape, i, _blockType.UVQuadOffsets[i], _uiTileSize);
				// The same center serves as the pivot for the transform and as the reference for
				// the inward nudge, so the corners shrink toward the point they were turned about.
				Point[] aUVPoints = GetUVPoints(_blockType.Shape, i, _blockType.UVQuadOffsets[i], _uiTileSize);

				//Apply transform.
				aUVPoints = ApplyQuadUVTransform(aUVPoints, center, _blockType.UVQuadTransforms[i]);

				//Normalize UVs.
				Vector2[] normalizedQuad = GetNormalizedUVQuad(aUVPoints, center, _vTileSetSize);

				this.SetupQuadUV(i, normalizedQuad);
			}
		}
	}
}
