/*
 * Builds block meshes: GetGeometryForBlockType picks the block class that matches the block type's
 * shape, and that class's constructor fills in positions, normals and UVs. The two Create methods
 * then rotate the positions and normals of every vertex about the Y axis to match the block's
 * orientation. CreateUnitBlock fixes the tile size at 16, which HorizontalSlabBlock and
 * InvertedSlopeBlock divide by 16 to get a block one unit wide. CreateBlock passes the caller's
 * tile size and tile set size through.
 */
using System;
using CraftStudio.Render.Map.Blocks;
using CraftStudio.Render.Primitives;
using CraftStudioCommon.ProjectData;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Microsoft.Xna.Framework.Graphics;

namespace CraftStudio.Render.Map
{
    public static class BlockGeometryGenerator
    {
        public static Primitive GetGeometryForBlockType(BlockType _blockType, ushort _uiTileSize, Vector2 _vTileSetSize)
        {
            // Each case constructs a new block object, so callers can rotate the returned vertices
            // in place without affecting any other block.
            switch (_blockType.Shape)
            {
                case BlockShape.Cube: { return new CubeBlock(_blockType, _uiTileSize, _vTileSetSize); }
                case BlockShape.Pane: { return new PaneBlock(_blockType, _uiTileSize, _vTileSetSize); }
                case BlockShape.PaneCorner: { return new PaneCornerBlock(_blockType, _uiTileSize, _vTileSetSize); }
                case BlockShape.Stairs: { return new StairsBlock(_blockType, _uiTileSize, _vTileSetSize); }
                case BlockShape.InvertedStairs: { return new InvertedStairsBlock(_blockType, _uiTileSize, _vTileSetSize); }
                case BlockShape.StairsCorner: { return new StairsCornerBlock(_blockType, _uiTileSize, _vTileSetSize); }
                case BlockShape.Slope: { return new SlopeBlock(_blockType, _uiTileSize, _vTileSetSize); }
                case BlockShape.InvertedSlope: { return new InvertedSlopeBlock(_blockType, _uiTileSize, _vTileSetSize); }
                case BlockShape.SlopeCorner: { return new SlopeCornerBlock(_blockType, _uiTileSize, _vTileSetSize); }
                case BlockShape.HorizontalSlab: { return new HorizontalSlabBlock(_blockType, _uiTileSize, _vTileSetSize); }
                case BlockShape.VerticalSlab: { return new VerticalSlabBlock(_blockType, _uiTileSize, _vTileSetSize); }
                case BlockShape.Post: { return new PostBlock(_blockType, _uiTileSize, _vTileSetSize); }
            }

            // Shapes without a case return null, and both Create methods read Vertices straight
            // from the result, so they need one of the listed shapes.
            return null;
        }
        
        /// <summary>
        /// Create the geometry for a unit block.
        /// </summary>
        public static Primitive CreateUnitBlock(BlockType _blockType, BlockOrientation _orientation)
        {
            // The tile set size of Vector2.Zero makes GetNormalizedUVQuad divide nudged, nonzero
            // UV values by zero, so the UVs of a unit block are not finite.
            Primitive res = GetGeometryForBlockType(_blockType, 16, Vector2.Zero);
            Matrix oTransform = Matrix.Identity;
            switch (_orientation)
            {
                case BlockOrientation.Deg0: { break; }
                case BlockOrientation.Deg90: { oTransform = Matrix.CreateRotationY(MathHelper.PiOver2); break; }
                case BlockOrientation.Deg180: { oTransform = Matrix.CreateRotationY(MathHelper.Pi); break; }
                case BlockOrientation.Deg270: { oTransform = Matrix.CreateRotationY(-MathHelper.PiOver2); break; }
                // Any orientation outside the four listed throws before any vertex is changed;
                // Deg270 uses -π/2, which is the same rotation as 3π/2.
                default: { throw new NotSupportedException(); }
            }
            for (int iVertex = 0; iVertex < res.Vertices.Length; iVertex++)
            {
                // Vertices is indexed directly, so each struct element is updated in place.
                // TransformNormal uses only the rotation part of the matrix, and these pure
                // rotations keep unit normals at unit length.
                res.Vertices[iVertex].Position = Vector3.Transform(res.Vertices[iVertex].Position, oTransform);
                res.Vertices[iVertex].Normal = Vector3.TransformNormal(res.Vertices[iVertex].Normal, oTransform);
            }
            return res;
        }

        /// <summary>
        /// Create the geometry for a block with the given tile size and orientation.
        /// </summary>
        public static Primitive CreateBlock(BlockType _blockType, ushort _uiTileSize, Vector2 _vTileSetSize, BlockOrientation _orientation, BlockShape[] _aNearBlocks)
        {
            // This follows the same path as CreateUnitBlock, but with the caller's tile size, so
            // the block is scaled and textured against the real tile set.
            Primitive res = GetGeometryForBlockType(_blockType, _uiTileSize, _vTileSetSize);
            Matrix oTransform = Matrix.Identity;
            switch (_orientation)
            {
                case BlockOrientation.Deg0: { break; }
                case BlockOrientation.Deg90: { oTransform = Matrix.CreateRotationY(MathHelper.PiOver2); break; }
                case BlockOrientation.Deg180: { oTransform = Matrix.CreateRotationY(MathHelper.Pi); break; }
                case BlockOrientation.Deg270: { oTransform = Matrix.CreateRotationY(-MathHelper.PiOver2); break; }
                default: { throw new NotSupportedException(); }
            }
            for (int iVertex = 0; iVertex < res.Vertices.Length; iVertex++)
            {
                res.Vertices[iVertex].Position = Vector3.Transform(res.Vertices[iVertex].Position, oTransform);
                res.Vertices[iVertex].Normal = Vector3.TransformNormal(res.Vertices[iVertex].Normal, oTransform);
            }
            return res;
        }
    }
}
