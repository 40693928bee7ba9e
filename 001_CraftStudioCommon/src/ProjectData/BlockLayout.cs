/*
 * Computes where on a tile set texture each quad of a block shape takes its pixels from, as one
 * Point offset per quad. Both ComputeUVQuadOffsets overloads size their result from QuadsPerShape
 * and then fill it according to the unwrap mode. Full spreads the faces out around the base offset
 * in a fixed layout, Collapsed puts them on the base offset (with half-tile shifts for some stair
 * faces), and any other mode yields null. The shape overload measures its steps in tiles or in
 * fractions derived from PaneDepthDivider and SlabDivider, while the size overload uses the
 * block's own X and Z extents. Each call builds and returns a new array.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;

namespace CraftStudioCommon.ProjectData
{
    /// <summary>
    /// Defines the UV offsets for all the quads of a block shape
    /// </summary>
    public static class BlockLayout
    {
        /// <summary>
        /// Pane and pane-corner thickness is the tile size divided by this with integer division,
        /// so a 16-pixel tile gives 4 and a 10-pixel tile gives 2.
        /// </summary>
        public const int PaneDepthDivider = 4;
        /// <summary>
        /// Vertical slab and post depth is the tile size divided by this, so a 16-pixel tile gives
        /// 8 and a 15-pixel tile gives 7.
        /// </summary>
        public const int SlabDivider = 2;

        /// <summary>
        /// Mapping of shape-specific quad count
        /// </summary>
        public static Dictionary<BlockShape, int> QuadsPerShape = new Dictionary<BlockShape, int>()
        {
            { BlockShape.Cube, 6 },
            { BlockShape.HorizontalSlab, 6 },
            { BlockShape.PaneCorner, 10 },
            { BlockShape.Stairs, 10 },
            { BlockShape.InvertedStairs, 10 },
            { BlockShape.StairsCorner, 12 },
            { BlockShape.Slope, 5 },
            { BlockShape.InvertedSlope, 5 },
            { BlockShape.SlopeCorner, 5 },
            { BlockShape.VerticalSlab, 6 },
            { BlockShape.Pane, 6 },
            { BlockShape.Post, 6 }
        };

        /// <summary>
        /// Compute the block's UV offsets associated with a shape and an UV unwrapping mode
        /// </summary>
        /// <param name="_shape">The block's shape</param>
        /// <param name="_unwrapMode">The block's UV unwrapping mode</param>
        /// <param name="_uvBaseOffset">The base UV offset</param>
        /// <param name="_uiTileSize">Size of a tile of the associated tile set texture, expressed in pixels</param>
        /// <returns>The UV offsets for each quad</returns>
        public static Point[] ComputeUVQuadOffsets(BlockShape _shape, BlockUVUnwrapMode _unwrapMode, Point _uvBaseOffset, UInt16 _uiTileSize)
        {
            // The length comes from QuadsPerShape, so a shape missing from that dictionary throws
            // KeyNotFoundException here. Each face is stored at the slot equal to its enum's
            // integer value, so every face written for a shape must map to an index below that
            // shape's count. Slots that no assignment reaches keep Point's default (0, 0).
            Point[] vUVOffsets = new Point[QuadsPerShape[_shape]];

            // The unwrap mode picks the layout family, and its default branch sets the result to
            // null, so an unrecognised mode gives null rather than an exception.
            switch (_unwrapMode)
            {
                // In Full mode each face gets its own region placed relative to the base offset.
                // Several faces subtract from the base, so results can be negative. For example, a
                // cube's Front with base X 0 and a 16-pixel tile lands at X -16.
                case BlockUVUnwrapMode.Full:
                    switch (_shape)
                    {
                        // Cube and horizontal slab share one cross layout in whole-tile steps.
                        // With a 16-pixel tile and base (32, 48) the offsets are Right (32, 48),
                        // Left (64, 48), Top (48, 48), Bottom (48, 32), Front (16, 48) and Back
                        // (32, 32).
                        case BlockShape.Cube:
                        case BlockShape.HorizontalSlab:
                            vUVOffsets[(int)BlockFace.Right].X = _uvBaseOffset.X;
                            vUVOffsets[(int)BlockFace.Right].Y = _uvBaseOffset.Y;
                            vUVOffsets[(int)BlockFace.Left].X = _uvBaseOffset.X + _uiTileSize * 2;
                            vUVOffsets[(int)BlockFace.Left].Y = _uvBaseOffset.Y;
                            vUVOffsets[(int)BlockFace.Top].X = _uvBaseOffset.X + _uiTileSize;
                            vUVOffsets[(int)BlockFace.Top].Y = _uvBaseOffset.Y;
                            vUVOffsets[(int)BlockFace.Bottom].X = _uvBaseOffset.X + _uiTileSize;
                            vUVOffsets[(int)BlockFace.Bottom].Y = _uvBaseOffset.Y - _uiTileSize;
                            vUVOffsets[(int)BlockFace.Front].X = _uvBaseOffset.X - _uiTileSize;
                            vUVOffsets[(int)BlockFace.Front].Y = _uvBaseOffset.Y;
                            vUVOffsets[(int)BlockFace.Back].X = _uvBaseOffset.X;
                            vUVOffsets[(int)BlockFace.Back].Y = _uvBaseOffset.Y - _uiTileSize;
                            break;
                        // Pane keeps the cube arrangement, but every step across its thickness is
                        // a quarter tile. With a 16-pixel tile and base (32, 48) the depth is 4,
                        // giving Left (52, 48), Top (48, 48), Bottom (48, 44), Front (28, 48) and
                        // Back (32, 44).
                        case BlockShape.Pane:
                            // Integer division truncates, so a tile size that is not a multiple of
                            // 4 gives a rounded-down depth, and every depth-based offset shifts
                            // with it.
                            UInt16 uiPaneDepth = (UInt16)(_uiTileSize / PaneDepthDivider);

                            vUVOffsets[(int)BlockFace.Right].X = _uvBaseOffset.X;
                            vUVOffsets[(int)BlockFace.Right].Y = _uvBaseOffset.Y;
                            vUVOffsets[(int)BlockFace.Left].X = _uvBaseOffset.X + _uiTileSize + uiPaneDepth;
                            vUVOffsets[(int)BlockFace.Left].Y = _uvBaseOffset.Y;
                            vUVOffsets[(int)BlockFace.Top].X = _uvBaseOffset.X + _uiTileSize;
                            vUVOffsets[(int)BlockFace.Top].Y = _uvBaseOffset.Y;
                            vUVOffsets[(int)BlockFace.Bottom].X = _uvBaseOffset.X + _uiTileSize;
                            vUVOffsets[(int)BlockFace.Bottom].Y = _uvBaseOffset.Y - uiPaneDepth;
                            vUVOffsets[(int)BlockFace.Front].X = _uvBaseOffset.X - uiPaneDepth;
                            vUVOffsets[(int)BlockFace.Front].Y = _uvBaseOffset.Y;
                            vUVOffsets[(int)BlockFace.Back].X = _uvBaseOffset.X;
                            vUVOffsets[(int)BlockFace.Back].Y = _uvBaseOffset.Y - uiPaneDepth;
                            break;
                        // Pane corner places Left through Back in one row at the base Y, using
                        // depth and half-depth steps along X. Its four side quads are stacked
                        // along Y at the base X. With a 16-pixel tile and base (32, 48), depth 4
                        // gives X values Left 22, Back 42, Front 46, Bottom 52 and Top 58. The
                        // side Y values are Side23 38, Side03 44, Side2 64 and Side1 68.
                        case BlockShape.PaneCorner:
                            UInt16 uiCornerPaneDepth = (UInt16)(_uiTileSize / PaneDepthDivider);

                            vUVOffsets[(int)BlockFace.Right].X = _uvBaseOffset.X;
                            vUVOffsets[(int)BlockFace.Right].Y = _uvBaseOffset.Y;
                            // The depth / 2 term truncates on its own, so an odd depth loses half
                            // a pixel. A 12-pixel tile gives depth 3, and Left X becomes base - 6
                            // - 1.
                            vUVOffsets[(int)BlockFace.Left].X = _uvBaseOffset.X - uiCornerPaneDepth * 2 - uiCornerPaneDepth / 2;
                            vUVOffsets[(int)BlockFace.Left].Y = _uvBaseOffset.Y;
                            vUVOffsets[(int)BlockFace.Top].X = _uvBaseOffset.X + uiCornerPaneDepth * 2 * 3 + uiCornerPaneDepth / 2;
                            vUVOffsets[(int)BlockFace.Top].Y = _uvBaseOffset.Y;
                            vUVOffsets[(int)BlockFace.Bottom].X = _uvBaseOffset.X + uiCornerPaneDepth * 2 * 2 + uiCornerPaneDepth;
                            vUVOffsets[(int)BlockFace.Bottom].Y = _uvBaseOffset.Y;
                            vUVOffsets[(int)BlockFace.Front].X = _uvBaseOffset.X + uiCornerPaneDepth * 2 * 2 - uiCornerPaneDepth / 2;
                            vUVOffsets[(int)BlockFace.Front].Y = _uvBaseOffset.Y;
                            vUVOffsets[(int)BlockFace.Back].X = _uvBaseOffset.X + uiCornerPaneDepth * 2 + uiCornerPaneDepth / 2;
                            vUVOffsets[(int)BlockFace.Back].Y = _uvBaseOffset.Y;
                            vUVOffsets[(int)BlockFace.Side2].X = _uvBaseOffset.X;
                            vUVOffsets[(int)BlockFace.Side2].Y = _uvBaseOffset.Y + _uiTileSize;
                            vUVOffsets[(int)BlockFace.Side1].X = _uvBaseOffset.X;
                            vUVOffsets[(int)BlockFace.Side1].Y = _uvBaseOffset.Y + _uiTileSize + uiCornerPaneDepth;
                            vUVOffsets[(int)BlockFace.Side03].X = _uvBaseOffset.X;
                            vUVOffsets[(int)BlockFace.Side03].Y = _uvBaseOffset.Y - uiCornerPaneDepth;
                            vUVOffsets[(int)BlockFace.Side23].X = _uvBaseOffset.X;
                            vUVOffsets[(int)BlockFace.Side23].Y = _uvBaseOffset.Y - uiCornerPaneDepth * 2 - uiCornerPaneDepth / 2;
                            break;
                        // Stairs place Right through Back on half-tile steps along Y, with their
                        // four side quads in a column one tile before the base X. In _uiTileSize *
                        // 3 / 2 the multiply happens first, so a 16-pixel tile gives 24 and a
                        // 5-pixel tile gives 7, while _uiTileSize / 2 for 5 gives 2.
                        case BlockShape.Stairs:
                            vUVOffsets[(int)BlockFace.Right].X = _uvBaseOffset.X;
                            vUVOffsets[(int)BlockFace.Right].Y = _uvBaseOffset.Y;
                            vUVOffsets[(int)BlockFace.Left].X = _uvBaseOffset.X + _uiTileSize;
                            vUVOffsets[(int)BlockFace.Left].Y = _uvBaseOffset.Y + _uiTileSize * 3 / 2;
                            vUVOffsets[(int)BlockFace.Top].X = _uvBaseOffset.X + _uiTileSize;
                            vUVOffsets[(int)BlockFace.Top].Y = _uvBaseOffset.Y + _uiTileSize;
                            vUVOffsets[(int)BlockFace.Bottom].X = _uvBaseOffset.X + _uiTileSize;
                            vUVOffsets[(int)BlockFace.Bottom].Y = _uvBaseOffset.Y + _uiTileSize / 2;
                            vUVOffsets[(int)BlockFace.Front].X = _uvBaseOffset.X + _uiTileSize * 3 / 2;
                            vUVOffsets[(int)BlockFace.Front].Y = _uvBaseOffset.Y;
                            vUVOffsets[(int)BlockFace.Back].X = _uvBaseOffset.X;
                            vUVOffsets[(int)BlockFace.Back].Y = _uvBaseOffset.Y + _uiTileSize;
                            vUVOffsets[(int)BlockFace.Side2].X = _uvBaseOffset.X - _uiTileSize;
                            vUVOffsets[(int)BlockFace.Side2].Y = _uvBaseOffset.Y + _uiTileSize / 2;
                            vUVOffsets[(int)BlockFace.Side1].X = _uvBaseOffset.X - _uiTileSize;
                            vUVOffsets[(int)BlockFace.Side1].Y = _uvBaseOffset.Y;
                            vUVOffsets[(int)BlockFace.Side03].X = _uvBaseOffset.X - _uiTileSize;
                            vUVOffsets[(int)BlockFace.Side03].Y = _uvBaseOffset.Y + _uiTileSize * 3 / 2;
                            vUVOffsets[(int)BlockFace.Side23].X = _uvBaseOffset.X - _uiTileSize;
                            vUVOffsets[(int)BlockFace.Side23].Y = _uvBaseOffset.Y + _uiTileSize;
                            break;
                        // Inverted stairs use the same X positions as Stairs but reorder the Y
                        // steps. Left moves from +1.5 tiles to the base Y, Top from +1 to +0.5,
                        // Bottom from +0.5 to +1, and Front from the base Y to +1.5. The side
                        // column trades rows the same way.
                        case BlockShape.InvertedStairs:
                            vUVOffsets[(int)BlockFace.Right].X = _uvBaseOffset.X;
                            vUVOffsets[(int)BlockFace.Right].Y = _uvBaseOffset.Y;
                            vUVOffsets[(int)BlockFace.Left].X = _uvBaseOffset.X + _uiTileSize;
                            vUVOffsets[(int)BlockFace.Left].Y = _uvBaseOffset.Y;
                            vUVOffsets[(int)BlockFace.Top].X = _uvBaseOffset.X + _uiTileSize;
                            vUVOffsets[(int)BlockFace.Top].Y = _uvBaseOffset.Y + _uiTileSize / 2;
                            vUVOffsets[(int)BlockFace.Bottom].X = _uvBaseOffset.X + _uiTileSize;
                            vUVOffsets[(int)BlockFace.Bottom].Y = _uvBaseOffset.Y + _uiTileSize;
                            vUVOffsets[(int)BlockFace.Front].X = _uvBaseOffset.X + _uiTileSize * 3 / 2;
                            vUVOffsets[(int)BlockFace.Front].Y = _uvBaseOffset.Y + _uiTileSize * 3 / 2;
                            vUVOffsets[(int)BlockFace.Back].X = _uvBaseOffset.X;
                            vUVOffsets[(int)BlockFace.Back].Y = _uvBaseOffset.Y + _uiTileSize;
                            vUVOffsets[(int)BlockFace.Side2].X = _uvBaseOffset.X - _uiTileSize;
                            vUVOffsets[(int)BlockFace.Side2].Y = _uvBaseOffset.Y + _uiTileSize;
                            vUVOffsets[(int)BlockFace.Side1].X = _uvBaseOffset.X - _uiTileSize;
                            vUVOffsets[(int)BlockFace.Side1].Y = _uvBaseOffset.Y + _uiTileSize * 3 / 2;
                            vUVOffsets[(int)BlockFace.Side03].X = _uvBaseOffset.X - _uiTileSize;
                            vUVOffsets[(int)BlockFace.Side03].Y = _uvBaseOffset.Y;
                            vUVOffsets[(int)BlockFace.Side23].X = _uvBaseOffset.X - _uiTileSize;
                            vUVOffsets[(int)BlockFace.Side23].Y = _uvBaseOffset.Y + _uiTileSize / 2;
                            break;
                        // Stairs corner fills twelve quads, including Side01 and Side12, which no
                        // other case writes. Every Y is at or under the base Y, on a half-tile
                        // grid. With a 16-pixel tile and base (32, 48) the offsets include Left
                        // (40, 40), Top (48, 40), Back (56, 32), Side2 (56, 24), Side23 (24, 24)
                        // and Side12 (32, 40).
                        case BlockShape.StairsCorner:
                            vUVOffsets[(int)BlockFace.Right].X = _uvBaseOffset.X;
                            vUVOffsets[(int)BlockFace.Right].Y = _uvBaseOffset.Y;
                            vUVOffsets[(int)BlockFace.Left].X = _uvBaseOffset.X + _uiTileSize / 2;
                            vUVOffsets[(int)BlockFace.Left].Y = _uvBaseOffset.Y - _uiTileSize / 2;
                            vUVOffsets[(int)BlockFace.Top].X = _uvBaseOffset.X + _uiTileSize;
                            vUVOffsets[(int)BlockFace.Top].Y = _uvBaseOffset.Y - _uiTileSize / 2;
                            vUVOffsets[(int)BlockFace.Bottom].X = _uvBaseOffset.X + _uiTileSize / 2;
                            vUVOffsets[(int)BlockFace.Bottom].Y = _uvBaseOffset.Y;
                            vUVOffsets[(int)BlockFace.Front].X = _uvBaseOffset.X - _uiTileSize / 2;
                            vUVOffsets[(int)BlockFace.Front].Y = _uvBaseOffset.Y;
                            vUVOffsets[(int)BlockFace.Back].X = _uvBaseOffset.X + _uiTileSize * 3 / 2;
                            vUVOffsets[(int)BlockFace.Back].Y = _uvBaseOffset.Y - _uiTileSize;
                            vUVOffsets[(int)BlockFace.Side2].X = _uvBaseOffset.X + _uiTileSize * 3 / 2;
                            vUVOffsets[(int)BlockFace.Side2].Y = _uvBaseOffset.Y - _uiTileSize * 3 / 2;
                            vUVOffsets[(int)BlockFace.Side1].X = _uvBaseOffset.X + _uiTileSize / 2;
                            vUVOffsets[(int)BlockFace.Side1].Y = _uvBaseOffset.Y - _uiTileSize * 3 / 2;
                            vUVOffsets[(int)BlockFace.Side03].X = _uvBaseOffset.X - _uiTileSize / 2;
                            vUVOffsets[(int)BlockFace.Side03].Y = _uvBaseOffset.Y - _uiTileSize;
                            vUVOffsets[(int)BlockFace.Side23].X = _uvBaseOffset.X - _uiTileSize / 2;
                            vUVOffsets[(int)BlockFace.Side23].Y = _uvBaseOffset.Y - _uiTileSize * 3 / 2;
                            vUVOffsets[(int)BlockFace.Side01].X = _uvBaseOffset.X - _uiTileSize / 2;
                            vUVOffsets[(int)BlockFace.Side01].Y = _uvBaseOffset.Y - _uiTileSize / 2;
                            vUVOffsets[(int)BlockFace.Side12].X = _uvBaseOffset.X;
                            vUVOffsets[(int)BlockFace.Side12].Y = _uvBaseOffset.Y - _uiTileSize / 2;
                            break;
                        // Slope and inverted slope share one five-quad layout, and no Back face is
                        // written. With a 16-pixel tile and base (32, 48) the offsets are Right
                        // (32, 48), Left (48, 48), Top (48, 32), Bottom (16, 48) and Front (32,
                        // 32).
                        case BlockShape.Slope:
                        case BlockShape.InvertedSlope:
                            vUVOffsets[(int)BlockFace.Right].X = _uvBaseOffset.X;
                            vUVOffsets[(int)BlockFace.Right].Y = _uvBaseOffset.Y;
                            vUVOffsets[(int)BlockFace.Left].X = _uvBaseOffset.X + _uiTileSize;
                            vUVOffsets[(int)BlockFace.Left].Y = _uvBaseOffset.Y;
                            vUVOffsets[(int)BlockFace.Top].X = _uvBaseOffset.X + _uiTileSize;
                            vUVOffsets[(int)BlockFace.Top].Y = _uvBaseOffset.Y - _uiTileSize;
                            vUVOffsets[(int)BlockFace.Bottom].X = _uvBaseOffset.X - _uiTileSize;
                            vUVOffsets[(int)BlockFace.Bottom].Y = _uvBaseOffset.Y;
                            vUVOffsets[(int)BlockFace.Front].X = _uvBaseOffset.X;
                            vUVOffsets[(int)BlockFace.Front].Y = _uvBaseOffset.Y - _uiTileSize;
                            break;
                        // Slope corner puts Right, Bottom, Top and Left in one row at 0, 1, 2 and
                        // 3 tiles past the base X. Front is placed one tile further along Y than
                        // Bottom.
                        case BlockShape.SlopeCorner:
                            vUVOffsets[(int)BlockFace.Right].X = _uvBaseOffset.X;
                            vUVOffsets[(int)BlockFace.Right].Y = _uvBaseOffset.Y;
                            vUVOffsets[(int)BlockFace.Left].X = _uvBaseOffset.X + _uiTileSize * 3;
                            vUVOffsets[(int)BlockFace.Left].Y = _uvBaseOffset.Y;
                            vUVOffsets[(int)BlockFace.Top].X = _uvBaseOffset.X + _uiTileSize * 2;
                            vUVOffsets[(int)BlockFace.Top].Y = _uvBaseOffset.Y;
                            vUVOffsets[(int)BlockFace.Bottom].X = _uvBaseOffset.X + _uiTileSize;
                            vUVOffsets[(int)BlockFace.Bottom].Y = _uvBaseOffset.Y;
                            vUVOffsets[(int)BlockFace.Front].X = _uvBaseOffset.X + _uiTileSize;
                            vUVOffsets[(int)BlockFace.Front].Y = _uvBaseOffset.Y + _uiTileSize;
                            break;
                        // Vertical slab keeps the pane layout with a half-tile thickness. With a
                        // 16-pixel tile and base (32, 48), depth 8 gives Left (56, 48), Bottom
                        // (48, 40), Front (24, 48) and Back (32, 40).
                        case BlockShape.VerticalSlab:
                            UInt16 uiSlabDepth = (UInt16)(_uiTileSize / SlabDivider);

                            vUVOffsets[(int)BlockFace.Right].X = _uvBaseOffset.X;
                            vUVOffsets[(int)BlockFace.Right].Y = _uvBaseOffset.Y;
                            vUVOffsets[(int)BlockFace.Left].X = _uvBaseOffset.X + _uiTileSize + uiSlabDepth;
                            vUVOffsets[(int)BlockFace.Left].Y = _uvBaseOffset.Y;
                            vUVOffsets[(int)BlockFace.Top].X = _uvBaseOffset.X + _uiTileSize;
                            vUVOffsets[(int)BlockFace.Top].Y = _uvBaseOffset.Y;
                            vUVOffsets[(int)BlockFace.Bottom].X = _uvBaseOffset.X + _uiTileSize;
                            vUVOffsets[(int)BlockFace.Bottom].Y = _uvBaseOffset.Y - uiSlabDepth;
                            vUVOffsets[(int)BlockFace.Front].X = _uvBaseOffset.X - uiSlabDepth;
                            vUVOffsets[(int)BlockFace.Front].Y = _uvBaseOffset.Y;
                            vUVOffsets[(int)BlockFace.Back].X = _uvBaseOffset.X;
                            vUVOffsets[(int)BlockFace.Back].Y = _uvBaseOffset.Y - uiSlabDepth;
                            break;
                        // Post measures every step in half tiles, including the Left and Top steps
                        // that are whole tiles for a cube. With a 16-pixel tile and base (32, 48)
                        // the offsets are Left (48, 48), Top (40, 48), Bottom (40, 40), Front (24,
                        // 48) and Back (32, 40).
                        case BlockShape.Post:
                            UInt16 uiPostDepth = (UInt16)(_uiTileSize / SlabDivider);

                            vUVOffsets[(int)BlockFace.Right].X = _uvBaseOffset.X;
                            vUVOffsets[(int)BlockFace.Right].Y = _uvBaseOffset.Y;
                            vUVOffsets[(int)BlockFace.Left].X = _uvBaseOffset.X + uiPostDepth * 2;
                            vUVOffsets[(int)BlockFace.Left].Y = _uvBaseOffset.Y;
                            vUVOffsets[(int)BlockFace.Top].X = _uvBaseOffset.X + uiPostDepth;
                            vUVOffsets[(int)BlockFace.Top].Y = _uvBaseOffset.Y;
                            vUVOffsets[(int)BlockFace.Bottom].X = _uvBaseOffset.X + uiPostDepth;
                            vUVOffsets[(int)BlockFace.Bottom].Y = _uvBaseOffset.Y - uiPostDepth;
                            vUVOffsets[(int)BlockFace.Front].X = _uvBaseOffset.X - uiPostDepth;
                            vUVOffsets[(int)BlockFace.Front].Y = _uvBaseOffset.Y;
                            vUVOffsets[(int)BlockFace.Back].X = _uvBaseOffset.X;
                            vUVOffsets[(int)BlockFace.Back].Y = _uvBaseOffset.Y - uiPostDepth;
                            break;
                    }
                    break;
                // In Collapsed mode the quads overlap on the base offset instead of being spread
                // out. Only the two stair shapes shift some quads, by half a tile.
                case BlockUVUnwrapMode.Collapsed:
                    switch (_shape)
                    {
                        // Both stair shapes split their quads into three groups. Left, Bottom,
                        // Side2 and Side03 sit half a tile further along Y, Front sits half a tile
                        // further along X, and the rest stay on the base. With a 16-pixel tile and
                        // base (32, 48) these are (32, 56), (40, 48) and (32, 48).
                        case BlockShape.Stairs:
                        case BlockShape.InvertedStairs:
                            vUVOffsets[(int)BlockFace.Left].X = _uvBaseOffset.X;
                            vUVOffsets[(int)BlockFace.Left].Y = _uvBaseOffset.Y + _uiTileSize / 2;
                            vUVOffsets[(int)BlockFace.Bottom].X = _uvBaseOffset.X;
                            vUVOffsets[(int)BlockFace.Bottom].Y = _uvBaseOffset.Y + _uiTileSize / 2;
                            vUVOffsets[(int)BlockFace.Side2].X = _uvBaseOffset.X;
                            vUVOffsets[(int)BlockFace.Side2].Y = _uvBaseOffset.Y + _uiTileSize / 2;
                            vUVOffsets[(int)BlockFace.Side03].X = _uvBaseOffset.X;
                            vUVOffsets[(int)BlockFace.Side03].Y = _uvBaseOffset.Y + _uiTileSize / 2;
                            vUVOffsets[(int)BlockFace.Front].X = _uvBaseOffset.X + _uiTileSize / 2;
                            vUVOffsets[(int)BlockFace.Front].Y = _uvBaseOffset.Y;
                            vUVOffsets[(int)BlockFace.Right].X = _uvBaseOffset.X;
                            vUVOffsets[(int)BlockFace.Right].Y = _uvBaseOffset.Y;
                            vUVOffsets[(int)BlockFace.Top].X = _uvBaseOffset.X;
                            vUVOffsets[(int)BlockFace.Top].Y = _uvBaseOffset.Y;
                            vUVOffsets[(int)BlockFace.Back].X = _uvBaseOffset.X;
                            vUVOffsets[(int)BlockFace.Back].Y = _uvBaseOffset.Y;
                            vUVOffsets[(int)BlockFace.Side1].X = _uvBaseOffset.X;
                            vUVOffsets[(int)BlockFace.Side1].Y = _uvBaseOffset.Y;
                            vUVOffsets[(int)BlockFace.Side23].X = _uvBaseOffset.X;
                            vUVOffsets[(int)BlockFace.Side23].Y = _uvBaseOffset.Y;
                            break;
                        // Every other shape, StairsCorner included, puts all QuadsPerShape[_shape]
                        // quads on the base offset. A cube therefore gets six identical offsets
                        // and a pane corner ten.
                        default:
                            for (Int32 iQuad = 0; iQuad < vUVOffsets.Length; iQuad++)
                            {
                                vUVOffsets[iQuad].X = _uvBaseOffset.X;
                                vUVOffsets[iQuad].Y = _uvBaseOffset.Y;
                            }
                            break;
                    }
                    break;
                default:
                    // The allocated array is dropped and null is returned, so callers must check
                    // for null.
                    vUVOffsets = null;
                    break;
            }

            return vUVOffsets;
        }

        /// <summary>
        /// Compute the shape-generic block's UV offsets associated with an UV unwrapping mode
        /// </summary>
        /// <param name="_unwrapMode">The block's UV unwrapping mode</param>
        /// <param name="_uvBaseOffset">The base UV offset</param>
        /// <param name="_vSize">The size of the block</param>
        /// <returns>The UV offsets for each quad</returns>
        public static Point[] ComputeUVQuadOffsets(BlockUVUnwrapMode _unwrapMode, Point _uvBaseOffset, IntVector3 _vSize)
        {
            // The result is always sized from the cube's six-quad count, because this overload
            // only ever writes the six cube faces.
            Point[] vUVOffsets = new Point[QuadsPerShape[BlockShape.Cube]];

            switch (_unwrapMode)
            {
                // This reproduces the cube cross with the block's X extent as the width step and
                // its Z extent as the depth step. For size (8, 12, 4) and base (32, 48) the
                // offsets are Left (44, 48), Top (40, 48), Bottom (40, 44), Front (28, 48) and
                // Back (32, 44).
                case BlockUVUnwrapMode.Full:
                    vUVOffsets[(int)BlockFace.Right].X = _uvBaseOffset.X;
                    vUVOffsets[(int)BlockFace.Right].Y = _uvBaseOffset.Y;
                    vUVOffsets[(int)BlockFace.Left].X = _uvBaseOffset.X + _vSize.X + _vSize.Z;
                    vUVOffsets[(int)BlockFace.Left].Y = _uvBaseOffset.Y;
                    vUVOffsets[(int)BlockFace.Top].X = _uvBaseOffset.X + _vSize.X;
                    vUVOffsets[(int)BlockFace.Top].Y = _uvBaseOffset.Y;
                    vUVOffsets[(int)BlockFace.Bottom].X = _uvBaseOffset.X + _vSize.X;
                    vUVOffsets[(int)BlockFace.Bottom].Y = _uvBaseOffset.Y - _vSize.Z;
                    vUVOffsets[(int)BlockFace.Front].X = _uvBaseOffset.X - _vSize.Z;
                    vUVOffsets[(int)BlockFace.Front].Y = _uvBaseOffset.Y;
                    vUVOffsets[(int)BlockFace.Back].X = _uvBaseOffset.X;
                    vUVOffsets[(int)BlockFace.Back].Y = _uvBaseOffset.Y - _vSize.Z;
                    break;
                // All six quads get the base offset, with no half-tile shifts because no shape is
                // involved.
                case BlockUVUnwrapMode.Collapsed:
                    for (Int32 iQuad = 0; iQuad < vUVOffsets.Length; iQuad++)
                    {
                        vUVOffsets[iQuad].X = _uvBaseOffset.X;
                        vUVOffsets[iQuad].Y = _uvBaseOffset.Y;
                    }
                    break;
                // Any other mode returns null, as in the shape overload.
                default:
                    vUVOffsets = null;
                    break;
            }

            return vUVOffsets;
        }
    }
}
