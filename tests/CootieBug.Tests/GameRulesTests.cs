/*
 * Tests the scoring, labels and camera rules and the in-play jab and bounce rules of the game. The
 * first four tests build library objects directly: the high-score test uses a Game1 that was never
 * constructed, with its private list put in place by reflection. The last two drive a running game
 * frame by frame through GameSession.Play and read Game1's private fields by name. Renaming any of
 * those fields breaks these tests when they run, not when they compile.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using CootieLibrary;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace CootieBug.Tests
{
    /// <summary>
    /// The game's rules that the jobs rest on.
    /// </summary>
    public class GameRulesTests
    {
        [Fact]
        public void AddHighScoreKeepsTheBestFiveAndATieDoesNotEnter()
        {
            // Only the score list is used, so the game is not constructed.
            Game1 game = (Game1)RuntimeHelpers.GetUninitializedObject(typeof(Game1));
            List<HighScore> scores = new List<HighScore> { new HighScore("a", 300, 3), new HighScore("b", 100, 1) };
            // GetField returns null if Game1 has no private field of this name, and the SetValue
            // call then fails. The asserts below read this same list, so they only pass if
            // AddHighScore changes it in place.
            typeof(Game1).GetField("highScores", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(game, scores);

            // Below five entries any score enters, and the list is kept highest first.
            Assert.True(game.AddHighScore(new HighScore("c", 50, 1)));
            Assert.True(game.AddHighScore(new HighScore("d", 400, 4)));
            Assert.True(game.AddHighScore(new HighScore("e", 200, 2)));
            Assert.Equal(new[] { 400, 300, 200, 100, 50 }, scores.Select(h => h.Score));

            // The list is full here and 50 is its lowest entry, so a new score must beat 50, not
            // equal it, to enter.
            Assert.False(game.AddHighScore(new HighScore("tie", 50, 1)));
            Assert.False(game.AddHighScore(new HighScore("low", 10, 1)));
            Assert.Equal(5, scores.Count);
            Assert.DoesNotContain(scores, h => h.Gamertag == "tie" || h.Gamertag == "low");

            // 60 beats the lowest, 50, which drops out, so the list stays at five.
            Assert.True(game.AddHighScore(new HighScore("f", 60, 1)));
            Assert.Equal(new[] { 400, 300, 200, 100, 60 }, scores.Select(h => h.Score));
        }

        [Fact]
        public void BonusDropsTwoDollarsEveryThreeSecondsAndStopsAtZero()
        {
            Bonus bonus = new Bonus();
            // 2.9 seconds is short of 3, so no drop yet.
            bonus.Update(new GameTime(default, System.TimeSpan.FromSeconds(2.9)));
            Assert.Equal(100, bonus.Value);
            // One drop a frame at most, and the time left over counts toward the next.
            bonus.Update(new GameTime(default, System.TimeSpan.FromSeconds(3.6)));
            Assert.Equal(98, bonus.Value);
            bonus.Update(new GameTime(default, System.TimeSpan.FromSeconds(2.6)));
            // The leftover is carried: 2.9 + 3.6 = 6.5 seconds gives one drop and keeps 3.5. Then
            // 3.5 + 2.6 = 6.1 gives the second drop, which would not come if the time were reset.
            Assert.Equal(96, bonus.Value);

            bonus.Value = 1;
            bonus.Update(new GameTime(default, System.TimeSpan.FromSeconds(3.5)));
            // A drop of 2 from 1 stops at 0 rather than going to -1.
            Assert.Equal(0, bonus.Value);
            bonus.Update(new GameTime(default, System.TimeSpan.FromSeconds(30)));
            Assert.Equal(0, bonus.Value);
        }

        [Fact]
        public void LabelsShowTheirValues()
        {
            Assert.Equal("Cooties: 12", new Counter { Value = 12 }.Text);
            Assert.Equal("Income: $1,234", new Income { Value = 1234 }.Text);
            Assert.Equal("Bonus: $100", new Bonus().Text);
        }

        [Fact]
        public void CameraZoomHasAFloor()
        {
            Camera2d camera = new Camera2d();
            camera.Zoom = 0f;
            // Zero and negative zoom are both raised to the floor, 0.1.
            Assert.Equal(0.1f, camera.Zoom);
            camera.Zoom = -2f;
            Assert.Equal(0.1f, camera.Zoom);
        }

        [Fact]
        public void JabRingsDamageByDistanceAndBugsLimpThenCrush()
        {
            // Play runs this script in a game process of its own, between frames of the real game.
            GameSession.Play(s =>
            {
                s.Join();
                s.TakeClient();
                Reticule reticule = s.Get<Reticule>("reticule");
                List<Cootie> cooties = s.Get<List<Cootie>>("cooties");
                Cootie bug = cooties[0];
                Vector2 at = s.Get<Customer>("customer").CenterPoint;
                s.Get<Camera2d>("camera").Position = at;
                reticule.Position = at;
                // The second bug is kept 300 pixels away, far outside the widest ring of 25.6
                // pixels, so only the first bug can be hit.
                cooties[1].Position = at - new Vector2(300, 0);
                cooties[1].Velocity = new Vector2(1, 0);
                // Read again on each call, since a hit changes the bug's texture.
                Texture2D texture() => GameSession.Field<Texture2D>(bug, "texture");
                Assert.Equal(Cootie.WALK_ASSET_NAME, texture().Name);

                // The rings are 0.4, 0.6 and 0.8 of the 32-pixel bug: 100, 50 and 25 damage.
                foreach (var (distance, health, name) in new[] { (15, 50, Cootie.LIMP_ASSET_NAME), (40, 50, Cootie.LIMP_ASSET_NAME), (22, 25, Cootie.LIMP_ASSET_NAME), (5, 0, Cootie.CRUSH_ASSET_NAME) })
                {
                    // Rings of 0.4, 0.6 and 0.8 of 32 are 12.8, 19.2 and 25.6 pixels. At 15 pixels
                    // the bug is in the middle ring and goes from 100 to 50. At 40 it is outside
                    // every ring and counts as a miss. At 22 it is in the outer ring and drops to
                    // 25. At 5 it takes 100 and is crushed at 0.
                    bug.Position = at + new Vector2(distance, 0);
                    bug.Velocity = new Vector2(1, 0);
                    s.Jab();
                    Assert.Equal(health, bug.Health);
                    Assert.Equal(name, texture().Name);
                }
                // Three hits and one miss, the jab at 40 pixels.
                Assert.Equal(3, s.Get<int>("hits"));
                Assert.Equal(1, s.Get<int>("misses"));
                Assert.Equal(Vector2.Zero, bug.Velocity);
            });
        }

        [Fact]
        public void BugsBounceOffTheOutlineAndOffEachOther()
        {
            GameSession.Play(s =>
            {
                s.Join();
                s.TakeClient();
                Customer customer = s.Get<Customer>("customer");
                List<Cootie> cooties = s.Get<List<Cootie>>("cooties");

                // Heading right, 20 pixels inside the edge from (1862, 984) to (1852, 1172).
                cooties[1].Position = customer.CenterPoint - new Vector2(300, 0);
                // Starts 20 pixels inside the edge, which lies near x 1857 at this height. At 300
                // pixels a second it reaches the edge within a few of the 60 frames allowed.
                cooties[0].Position = new Vector2(1837, 1080);
                cooties[0].Velocity = new Vector2(300, 0);
                s.Until(() => cooties[0].Velocity.X < 0, 1);
                Assert.True(customer.Perimeter.Contains(cooties[0].Position));
                // Bouncing neither adds nor removes a bug.
                Assert.Equal(2, cooties.Count);

                // Two bugs closing on each other turn apart.
                cooties[0].Position = customer.CenterPoint;
                cooties[0].Velocity = new Vector2(60, 0);
                cooties[1].Position = customer.CenterPoint + new Vector2(30, 0);
                // The bugs are 30 pixels apart and close at 120 pixels a second.
                cooties[1].Velocity = new Vector2(-60, 0);
                s.Until(() => cooties[0].Velocity.X < 0, 1);
                // Five more frames check that the bugs stay turned apart and do not flip back.
                s.Frames(5);
                Assert.True(cooties[0].Velocity.X < 0);
                Assert.True(cooties[1].Velocity.X > 0);

                // A bug crushed 10 pixels inside the edge, where a push from another bug can leave
                // it, stays there: it has no speed to be pushed off with.
                Vector2 nearEdge = new Vector2(1847, 1080);
                cooties[1].Position = customer.CenterPoint;
                s.Get<Camera2d>("camera").Position = nearEdge;
                s.Get<Reticule>("reticule").Position = nearEdge;
                // One press starts the swab. The loop then pins the bug in place with full speed
                // each frame until the swab lands, failing after 60 frames.
                s.Press(Keys.Space);
                for (int i = 0; cooties[0].Health > 0; i++)
                {
                    Assert.True(i < 60, "the swab never landed");
                    cooties[0].Position = nearEdge;
                    cooties[0].Velocity = new Vector2(300, 0);
                    s.Frames();
                }
                // The crushed bug has not moved from where it was pinned, even though its velocity
                // was set to 300 before that frame.
                Assert.Equal(nearEdge, cooties[0].Position);
            });
        }
    }
}
