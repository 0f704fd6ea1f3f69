/*
 * Unit checks of the library's data structures and math helpers that need no running game: grid
 * bounds, lookback lookup, weighted and levelled random draws, floored Mod and Div, and angle
 * wrapping.
 */
using System;
using System.Linq;
using GameLib;
using Microsoft.Xna.Framework;
using Xunit;

namespace BossRush.Tests
{
    public class FoundationTests
    {
        [Fact]
        public void GridGivesDefaultInsideAndConstructorValueOutside()
        {
            // A 3 by 2 grid whose outside value is 7: cells in 0..2 by 0..1 read 0, the int
            // default, while (-1, 0), (3, 1) and (0, 2) each lie one step outside and read 7.
            var grid = new Grid<int, Position, VirtualPosition>(3, 2, 7, Position.StaticConstructor, VirtualPosition.StaticConstructor);
            Assert.All(grid.AllPos(), p => Assert.Equal(0, grid.Get(p)));
            Assert.Equal(7, grid.Get(new VirtualPosition(-1, 0)));
            Assert.Equal(7, grid.Get(3, 1));
            Assert.Equal(7, grid.Get(new VirtualPosition(0, 2)));
        }

        [Fact]
        public void LookbackGivesLargestKeyNotAboveElseDefault()
        {
            // Lookback(k) gives the value of the largest key not above k: 7 falls between 3 and 8
            // and gives three, and 2 lies below every key and gives the default.
            var list = new LookbackList<int, string>("none");
            list.Add(3, "three");
            list.Add(8, "eight");
            Assert.Equal("none", list.Lookback(2));
            Assert.Equal("three", list.Lookback(3));
            Assert.Equal("three", list.Lookback(7));
            Assert.Equal("eight", list.Lookback(100));
        }

        [Fact]
        public void DistributorDrawsFollowWeights()
        {
            var d = new Distributor<string>("default");
            d.AddNode("never", 0);
            d.AddNode("light", 1);
            // Weight 0 is never drawn, and with no default chance set the default is not drawn
            // either; at weights 9 to 1, heavy should win about nine to one if draws follow the
            // weights, so more than four to one over 2000 draws leaves a margin.
            d.AddNode("heavy", 9);
            var rand = new Random(1);
            var draws = Enumerable.Range(0, 2000).Select(i => d.GetRandomNode(rand)).ToList();
            Assert.DoesNotContain("never", draws);
            Assert.DoesNotContain("default", draws);
            Assert.True(draws.Count(s => s == "heavy") > 4 * draws.Count(s => s == "light"));

            d.SetDefaultChance(90);
            draws = Enumerable.Range(0, 2000).Select(i => d.GetRandomNode(rand)).ToList();
            Assert.True(draws.Count(s => s == "default") > 1500);

            // A distributor with no nodes always gives its default.
            Assert.Equal("default", new Distributor<string>("default").GetRandomNode(rand));
        }

        [Fact]
        public void DistributorRepeatsForTheSameSeed()
        {
            var d = new Distributor<int>(0);
            for (int i = 1; i <= 10; i++)
                d.AddNode(i, i);
            // Two Random objects with the same seed draw the same 50 nodes, and the Distinct check
            // rules out a distributor that returns one constant.
            var a = new Random(42);
            var b = new Random(42);
            var first = Enumerable.Range(0, 50).Select(i => d.GetRandomNode(a)).ToList();
            var second = Enumerable.Range(0, 50).Select(i => d.GetRandomNode(b)).ToList();
            Assert.Equal(first, second);
            Assert.True(first.Distinct().Count() > 1);
        }

        [Fact]
        public void LeveledDistributorOpensEntriesByLevel()
        {
            var d = new LeveledDistributor<string>("default");
            // AddChanceAfter(5) includes level 5 itself and AddChanceBetween(2, 4) includes both
            // ends; level 1 falls in neither window and gets the default.
            d.AddChanceAfter(5, "after5", 1);
            d.AddChanceBetween(2, 4, "2to4", 1);
            var rand = new Random(3);
            Assert.Equal("default", d.GetRandomNode(1, rand));
            Assert.Equal("2to4", d.GetRandomNode(2, rand));
            Assert.Equal("2to4", d.GetRandomNode(4, rand));
            Assert.Equal("after5", d.GetRandomNode(5, rand));
            Assert.Equal("after5", d.GetRandomNode(50, rand));
        }

        [Fact]
        public void ModAndDivRoundTowardNegativeInfinity()
        {
            // Mod stays in 0..divisor - 1 and Div rounds down: -1 = 4 * -1 + 3, and -5 = 4 * -2 +
            // 3.
            Assert.Equal(3, math.Mod(-1, 4));
            Assert.Equal(0, math.Mod(-8, 4));
            Assert.Equal(1, math.Mod(5, 4));
            Assert.Equal(-1, math.Div(-1, 4));
            Assert.Equal(-2, math.Div(-5, 4));
            Assert.Equal(-1, math.Div(-4, 4));
            Assert.Equal(1, math.Div(5, 4));
        }

        [Fact]
        public void AngleHelpersRoundTripAndWrap()
        {
            foreach (var angle in new[] { 0f, 1f, -2f, 3f })
                Assert.Equal(angle, math.FacingDirection(math.DirectionToVector(angle)), 4);
            Assert.Equal(math.fPI / 2, math.FacingDirection(Vector2.Zero, new Vector2(0, 5)), 4);

            // The difference wraps across ±π: the two angles are 0.2 apart round the circle, with
            // sign -0.2 in one order and 0.2 in the other, and the extra 4π in the last case is
            // dropped as whole turns.
            Assert.Equal(-0.2f, math.DiffBetweenDirections(math.fPI - 0.1f, -math.fPI + 0.1f), 4);
            Assert.Equal(0.2f, math.DiffBetweenDirections(-math.fPI + 0.1f, math.fPI - 0.1f), 4);
            Assert.Equal(0.5f, math.DiffBetweenDirections(0.5f + 4 * math.fPI, 0f), 4);
        }
    }
}
