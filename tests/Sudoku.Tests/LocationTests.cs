/*
 * Checks Related on a middle cell of a 9-by-9 RegularMap: 20 distinct locations, none of them the
 * cell itself, each sharing its column, row or subgrid.
 */
using System.Linq;
using Sudoku.Logic;
using Xunit;

namespace Sudoku.Tests
{
    public class LocationTests
    {
        [Fact]
        public void RelatedHoldsTheOtherCellsOfItsRowColumnAndSubgridOnce()
        {
            var map = new RegularMap(9);
            var location = new Location(map, 4, 3);

            var related = location.Related.Select(l => l.Offset).ToList();

            Assert.Equal(20, related.Count);
            Assert.Equal(20, related.Distinct().Count());
            Assert.DoesNotContain(location.Offset, related);
            Assert.All(location.Related, l => Assert.True(l.X == 4 || l.Y == 3 || l.SubgridIndex == 4));
        }
    }
}
