/*
 * Builds the mesh for one map block. It picks the block class that matches the block type's shape
 * and constructs it with the tile size and the tileset size. It then rotates every vertex position
 * and normal about the vertical axis to face the requested orientation. CreateUnitBlock fixes the
 * tile size at 16 and passes a zero tileset size, while CreateBlock forwards the caller's values.
 * Both share GetGeometryForBlockType and the same rotation step, which edits the new primitive's
 * vertex array in place.
 */
using CraftStudio.Render.Map.Blocks;
using CraftStudio.Render.Primitives;
using CraftStudioCommon.ProjectData;
using Microsoft.Xna.Framework;
using System;

namespace CraftStudio.Render.Map
{
	public static class BlockGeometryGenerator
	{
		/// <summary>
		/// Each listed shape maps to its own block class, built from the same three arguments; a
		/// shape without a case falls out of the switch and gets null rather than an exception.
		/// </summary>
		public static Primitive GetGeometryForBlockType(BlockType _blockType, ushort _uiTileSize, Vector2 _vTileSetSize)
		{
			//Handle each block's display...
			switch (_blockType.Shape)
			{
				case BlockShape.Cube:
					return new CubeBlock(_blockType, _uiTileSize, _vTileSetSize);

				case BlockShape.Pane:
					return new PaneBlock(_blockType, _uiTileSize, _vTileSetSize);

				case BlockShape.PaneCorner:
					return new PaneCornerBlock(_blockType, _uiTileSize, _vTileSetSize);

				case BlockShape.Stairs:
					return new StairsBlock(_blockType, _uiTileSize, _vTileSetSize);

				case BlockShape.InvertedStairs:
					return new InvertedStairsBlock(_blockType, _uiTileSize, _vTileSetSize);

				case BlockShape.StairsCorner:
					return new StairsCornerBlock(_blockType, _uiTileSize, _vTileSetSize);

				case BlockShape.Slope:
					return new SlopeBlock(_blockType, _uiTileSize, _vTileSetSize);

				case BlockShape.InvertedSlope:
					return new InvertedSlopeBlock(_blockType, _uiTileSize, _vTileSetSize);

				case BlockShape.SlopeCorner:
					return new SlopeCornerBlock(_blockType, _uiTileSize, _vTileSetSize);

				case BlockShape.HorizontalSlab:
					return new HorizontalSlabBlock(_blockType, _uiTileSize, _vTileSetSize);

				case BlockShape.VerticalSlab:
					return new VerticalSlabBlock(_blockType, _uiTileSize, _vTileSetSize);

				case BlockShape.Post:
					return new PostBlock(_blockType, _uiTileSize, _vTileSetSize);
			}

			return null;
		}

		public static Primitive CreateUnitBlock(BlockType _blockType, BlockOrientation _orientation)
		{
			// This fixed size, together with the Vector2.Zero tileset size below, replaces the
			// values that CreateBlock takes from its caller.
			const ushort uiTileSize = 16;

			Primitive oPrimitive = GetGeometryForBlockType(_blockType, uiTileSize, Vector2.Zero);

			// Angles are radians about +Y, and North leaves the identity. With XNA's
			// CreateRotationY, a vertex at (1,0,0) goes to (0,0,-1) for East (π/2), to (-1,0,0)
			// for South (π) and to (0,0,1) for West (-π/2).
			Matrix rot = Matrix.Identity;
			switch (_orientation)
			{
				case BlockOrientation.North:
					//No rotation needed
					break;
				case BlockOrientation.East:
					rot = Matrix.CreateRotationY((float)(Math.PI / 2.0));
					break;
				case BlockOrientation.South:
					rot = Matrix.CreateRotationY((float)Math.PI);
					break;
				case BlockOrientation.West:
					rot = Matrix.CreateRotationY(-(float)(Math.PI / 2.0));
					break;
				// Any other orientation value throws, after the geometry has already been built.
				default:
					throw new NotSupportedException();
			}

			// Rotation is about the model-space origin. Normals go through TransformNormal, which
			// ignores translation, so they stay direction vectors.
			for (int iVertex = 0; iVertex < oPrimitive.Vertices.Length; iVertex++)
			{
				oPrimitive.Vertices[iVertex].Position = Vector3.Transform(oPrimitive.Vertices[iVertex].Position, rot);
				oPrimitive.Vertices[iVertex].Normal = Vector3.TransformNormal(oPrimitive.Vertices[iVertex].Normal, rot);
			}

			return oPrimitive;
		}

		/// <summary>
		/// Same build-and-rotate sequence as CreateUnitBlock, but the tile size and tileset size
		/// come from the caller.
		/// </summary>
		public static Primitive CreateBlock(BlockType _blockType, ushort _uiTileSize, Vector2 _vTileSetSize, BlockOrientation _orientation, BlockShape[] _aNearBlocks)
		{
			Primitive oPrimitive = GetGeometryForBlockType(_blockType, _uiTileSize, _vTileSetSize);

			Matrix rot = Matrix.Identity;
			switch (_orientation)
			{
				case BlockOrientation.North:
					//No rotation needed
					break;
				case BlockOrientation.East:
					rot = Matrix.CreateRotationY((float)(Math.PI / 2.0));
					break;
				case BlockOrientation.South:
					rot = Matrix.CreateRotationY((float)Math.PI);
					break;
				case BlockOrientation.West:
					rot = Matrix.CreateRotationY(-(float)(Math.PI / 2.0));
					break;
				// Any other orientation value throws, after the geometry has already been built.
				default:
					throw new NotSupportedException();
			}

			for (int iVertex = 0; iVertex < oPrimitive.Vertices.Length; iVertex++)
			{
				oPrimitive.Vertices[iVertex].Position = Vector3.Transform(oPrimitive.Vertices[iVertex].Position, rot);
				oPrimitive.Vertices[iVertex].Normal = Vector3.TransformNormal(oPrimitive.Vertices[iVertex].Normal, rot);
			}

			return oPrimitive;
		}
	}
}
