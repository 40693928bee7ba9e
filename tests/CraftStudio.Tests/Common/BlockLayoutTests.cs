/*
 * Checks the UV quad offsets that BlockLayout computes for block shapes and for model boxes under
 * each unwrap mode. The first test loops over every shape in QuadsPerShape and requires the Full
 * layout to give each quad its own offset. It then pins the six cube faces for a 32,32 origin. The
 * second test covers offsets shared under Collapsed, a null result for Custom, and the Cross
 * layout sized by a model box.
 */
using System.Linq;
using CraftStudioCommon;
using CraftStudioCommon.ProjectData;
using Microsoft.Xna.Framework;
using Xunit;

namespace CraftStudio.Tests.Common
{
	public class BlockLayoutTests
	{
		[Fact]
		public void FullLayoutGivesEveryQuadOfEachShapeItsOwnOffset()
		{
			foreach (var shape in BlockLayout.QuadsPerShape)
			{
				Point[] offsets = BlockLayout.ComputeUVQuadOffsets(shape.Key, BlockUVUnwrapMode.Full, new Point(64, 64), 16);
				Assert.Equal(shape.Value, offsets.Length);
				Assert.Equal(shape.Value, offsets.Distinct().Count());
			}

			// With 16-pixel tiles from 32,32, Front sits one tile left of Right, Top one tile
			// right and Left two tiles right, while Back and Bottom sit one row above Right and
			// Top.
			Point[] cube = BlockLayout.ComputeUVQuadOffsets(BlockShape.Cube, BlockUVUnwrapMode.Full, new Point(32, 32), 16);
			Assert.Equal(new Point(32, 32), cube[(int)BlockFace.Right]);
			Assert.Equal(new Point(64, 32), cube[(int)BlockFace.Left]);
			Assert.Equal(new Point(48, 32), cube[(int)BlockFace.Top]);
			Assert.Equal(new Point(48, 16), cube[(int)BlockFace.Bottom]);
			Assert.Equal(new Point(16, 32), cube[(int)BlockFace.Front]);
			Assert.Equal(new Point(32, 16), cube[(int)BlockFace.Back]);
		}

		[Fact]
		public void CollapsedAndModelLayouts()
		{
			Point[] stairs = BlockLayout.ComputeUVQuadOffsets(BlockShape.Stairs, BlockUVUnwrapMode.Collapsed, new Point(0, 0), 16);
			// The faces found at 0,8 must be exactly these four and in this order, since each
			// index is cast back to its BlockFace.
			Assert.Equal(new[] { BlockFace.Left, BlockFace.Bottom, BlockFace.Side2, BlockFace.Side03 },
				Enumerable.Range(0, stairs.Length).Where(i => stairs[i] == new Point(0, 8)).Select(i => (BlockFace)i));
			Assert.Equal(new Point(8, 0), stairs[(int)BlockFace.Front]);
			// Every StairsCorner quad collapses onto the origin itself.
			Assert.All(BlockLayout.ComputeUVQuadOffsets(BlockShape.StairsCorner, BlockUVUnwrapMode.Collapsed, new Point(5, 6), 16), p => Assert.Equal(new Point(5, 6), p));
			Assert.Null(BlockLayout.ComputeUVQuadOffsets(BlockShape.Cube, BlockUVUnwrapMode.Custom, new Point(0, 0), 16));

			// Model blocks: older files' cross layout is the full one, sized by the block.
			Point[] box = BlockLayout.ComputeUVQuadOffsets(BlockUVUnwrapMode.Cross, new Point(10, 10), new IntVector3(8, 4, 2));
			// For size 8,4,2 at 10,10 the steps come from the box's own sizes rather than a tile:
			// 8 = 10 − 2, 18 = 10 + 8 and 20 = 18 + 2.
			Assert.Equal(new[] { new Point(10, 10), new Point(20, 10), new Point(18, 10), new Point(18, 8), new Point(8, 10), new Point(10, 8) }, box);
		}
	}
}
