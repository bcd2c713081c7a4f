/*
 * Checks CootieLibrary rules on objects built directly, with no running game: polygon containment,
 * turning a perimeter into boundary walls, the rotation of walls and bugs, how damage scales a
 * bug's speed, and that copied bugs are independent of the originals.
 */
using System.Collections.Generic;
using System.Linq;
using CootieLibrary;
using Microsoft.Xna.Framework;
using Xunit;

namespace CootieBug.Tests
{
    public class LibraryRulesTests
    {
        /// <summary>
        /// Corners are in order, so consecutive points form the square's four edges.
        /// </summary>
        private static readonly Vector2[] Square =
        {
            new Vector2(0, 0), new Vector2(100, 0), new Vector2(100, 100), new Vector2(0, 100)
        };

        [Fact]
        public void PolygonContainsInsideNotOutsideNorPastItsBox()
        {
            // An L shape: its box holds (75, 25), which lies in the cut-out corner.
            Polygon l = new Polygon(new[]
            {
                new Vector2(0, 0), new Vector2(50, 0), new Vector2(50, 50),
                new Vector2(100, 50), new Vector2(100, 100), new Vector2(0, 100)
            });

            // Two points inside the L pass. (75, 25) is inside the bounding box but in the cut-out
            // corner, so the box alone cannot decide. The last two points lie outside the box.
            Assert.True(l.Contains(new Vector2(25, 25)));
            Assert.True(l.Contains(new Vector2(75, 75)));
            Assert.False(l.Contains(new Vector2(75, 25)));
            Assert.False(l.Contains(new Vector2(150, 75)));
            Assert.False(l.Contains(new Vector2(-1, 50)));
        }

        [Fact]
        public void PolygonOfFewerThanThreePointsContainsNothing()
        {
            // Two points, or none, enclose no area, so nothing is contained.
            Assert.False(new Polygon(new[] { new Vector2(0, 0), new Vector2(100, 100) }).Contains(new Vector2(50, 50)));
            Assert.False(new Polygon().Contains(new Vector2(0, 0)));
        }

        [Fact]
        public void PerimeterBuildsOneBoundaryPerEdgeClosedToTheFirstPoint()
        {
            Customer customer = new Customer();
            customer.Perimeter = new Polygon(Square);

            Assert.Equal(4, customer.Bounds.Length);
            for (int i = 0; i < 4; i++)
            {
                Assert.Equal(Square[i], customer.Bounds[i].BeginPt);
                // Wrapping with (i + 1) % 4 makes the last wall run from (0, 100) back to (0, 0).
                Assert.Equal(Square[(i + 1) % 4], customer.Bounds[i].EndPt);
            }
        }

        [Fact]
        public void RotationTurnsWallsAndBugsAlongTheirWayEvenStraightUpOrDown()
        {
            // A wall's texture is stretched along its Y, so a rotated (0, Length) must run from
            // BeginPt to EndPt; a bug's sprite faces up, so a rotated (0, -30) must run along its
            // velocity: across, back, down and up the screen.
            foreach (Vector2 end in new[] { new Vector2(30, 0), new Vector2(-30, 0), new Vector2(0, 30), new Vector2(0, -30) })
            {
                // The wall runs from (10, 10) to (10, 10) + end. Turning (0, Length) by its
                // Rotation must give `end`, including the straight up and down cases.
                Boundary wall = new Boundary(new Vector2(10, 10), new Vector2(10, 10) + end);
                Vector2 drawn = Vector2.Transform(new Vector2(0, wall.Length), Matrix.CreateRotationZ(wall.Rotation));
                Assert.Equal(end.X, drawn.X, 3);
                Assert.Equal(end.Y, drawn.Y, 3);

                Cootie cootie = new Cootie(new Vector2(10, 10));
                cootie.Velocity = end;
                // The sprite faces up (0, -30), so turning it by Rotation must point along the
                // velocity.
                Vector2 facing = Vector2.Transform(new Vector2(0, -30), Matrix.CreateRotationZ(cootie.Rotation));
                Assert.Equal(end.X, facing.X, 3);
                Assert.Equal(end.Y, facing.Y, 3);
            }
        }

        [Fact]
        public void DamageTakesHealthScalesSpeedAndStopsAtZero()
        {
            Cootie cootie = new Cootie(new Vector2(10, 10));
            cootie.Velocity = new Vector2(40, 0);

            // Taking 25 of 100 health leaves 75, and the speed becomes 40 x 0.75 = 30.
            cootie.Damage(25);
            Assert.Equal(75, cootie.Health);
            Assert.Equal(30f, cootie.Velocity.X, 3);

            // A second hit leaves half the health, so half the full speed, not 0.75 x 0.5 of it.
            cootie.Damage(25);
            // Health 50 gives 40 x 0.5 = 20, measured from the full speed.
            Assert.Equal(20f, cootie.Velocity.X, 3);

            // The damage stops health at 0, and the bug stops moving.
            cootie.Damage(100);
            Assert.Equal(0, cootie.Health);
            Assert.Equal(Vector2.Zero, cootie.Velocity);
        }

        [Fact]
        public void CopyCootiesLeavesTheOriginalsAlone()
        {
            Garfield garfield = new Garfield();
            // CopyCooties fills the list returned by GetCopyCooties, with values equal to the
            // originals.
            garfield.CopyCooties();
            List<Cootie> copies = garfield.GetCopyCooties();

            Assert.Equal(garfield.Cooties.Select(c => (c.Health, c.Position, c.Velocity)), copies.Select(c => (c.Health, c.Position, c.Velocity)));
            // Moving and killing the copy must leave the first original at full health and at its
            // starting position and velocity.
            copies[0].Position += new Vector2(5, 5);
            copies[0].Damage(100);
            Assert.Equal(100, garfield.Cooties[0].Health);
            Assert.Equal(new Vector2(521, 1029), garfield.Cooties[0].Position);
            Assert.Equal(new Vector2(50, 50), garfield.Cooties[0].Velocity);
        }
    }
}
