/*
 * Checks RectPacker on a 128 by 128 area. After Compile, PackedRectList holds the placed rects and
 * RectList keeps only the ones that did not fit. Placed rects must lie inside the area, stay apart
 * from each other, and their summed area must match AreaCovered.
 */
using System.Linq;
using Xunit;

namespace LyricSpeaker.Tests
{
	public class RectPackerTests
	{
		class Box : RectPacker.IRect
		{
			public int x { get; set; }
			public int y { get; set; }
			public int width { get; set; }
			public int height { get; set; }
		}

		[Fact]
		public void PacksRectsWithoutOverlapAndLeavesWhatDoesNotFit()
		{
			var packer = new RectPacker(128, 128, 2000);
			// Widths step through 4, 7, 10, 13, 16 and heights from 20 down to 8; for example i =
			// 6 gives width 4 + 1·3 = 7 and height 20 − 6·2 = 8.
			var boxes = Enumerable.Range(0, 20).Select(i => new Box { width = 4 + i % 5 * 3, height = 20 - i % 7 * 2 }).ToList();
			// Its width of 129 exceeds the 128 px area, so it is the one rect expected to stay
			// unpacked.
			var tooBig = new Box { width = 129, height = 1 };
			boxes.ForEach(packer.AddRect);
			packer.AddRect(tooBig);

			packer.Compile();

			var packed = packer.PackedRectList;
			Assert.Equal(new RectPacker.IRect[] { tooBig }, packer.RectList);
			Assert.Equal(boxes.Count, packed.Count);
			Assert.All(packed, r => Assert.True(r.x >= 0 && r.y >= 0 && r.x + r.width <= 128 && r.y + r.height <= 128));
			for (int i = 0; i < packed.Count; i++)
				for (int j = i + 1; j < packed.Count; j++)
				{
					RectPacker.IRect a = packed[i], b = packed[j];
					// One pixel apart at least.
					Assert.True(a.x + a.width < b.x || b.x + b.width < a.x || a.y + a.height < b.y || b.y + b.height < a.y);
				}
			// AreaCovered is the packed area as a fraction of 128 × 128 = 16384, compared to 4
			// decimal places.
			Assert.Equal(boxes.Sum(b => b.width * b.height) / 16384f, packer.AreaCovered, 4);
		}
	}
}
