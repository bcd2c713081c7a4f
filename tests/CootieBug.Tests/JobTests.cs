using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CootieLibrary;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace CootieBug.Tests
{
    /// <summary>
    /// One test for each job of the game, each on a real Game1 in a process of its own.
    /// </summary>
    public class JobTests
    {
        private static string ScoreFile
        {
            get { return Path.Combine(GameSession.StorageFolder, "GameData", "HighScoreData.xml"); }
        }

        private static string[] Tags(GameSession s)
        {
            return s.Get<List<HighScore>>("highScores").Select(h => h.Gamertag + " " + h.Score + " " + h.Level).ToArray();
        }

        [Fact]
        public void StartLoadsContentOnTheStartScreenAndPlaysThePlaylist()
        {
            GameSession.Play(s =>
            {
                Assert.Equal(new Point(1280, 720), s.Game1.GraphicsDevice.Viewport.Bounds.Size);
                Assert.Equal(Game1.START_STATE, s.Game1.State);

                // customer_data comes from the game's content as the two clients' constructors
                // set them.
                Customer[] customers = s.Get<Customer[]>("customers");
                Customer[] expected = { new Garfield(), new ScoobyDoo() };
                Assert.Equal(expected.Length, customers.Length);
                for (int i = 0; i < expected.Length; i++)
                {
                    Customer c = customers[i], e = expected[i];
                    Assert.IsType(e.GetType(), c);
                    Assert.Equal(e.ToString(), c.ToString());
                    Assert.Equal(e.BruiseAssetName, c.BruiseAssetName);
                    Assert.Equal(e.CenterPoint, c.CenterPoint);
                    Assert.Equal(e.Cooties.Select(b => (b.Health, b.Dead, b.Position, b.Velocity)), c.Cooties.Select(b => (b.Health, b.Dead, b.Position, b.Velocity)));
                    Assert.Equal(e.Perimeter.Points, c.Perimeter.Points);
                    Assert.Equal(e.Perimeter.Points.Length, c.Bounds.Length);
                    Assert.Equal(e.Zones?.Select(z => z.Points), c.Zones?.Select(z => z.Points));
                }
                Assert.NotNull(customers[0].Zones);

                // Each three-second song ends and the next one starts.
                Assert.Equal(MediaState.Playing, MediaPlayer.State);
                int song = s.Get<int>("songIndex");
                s.Until(() => s.Get<int>("songIndex") == (song + 1) % 5, 4);
                Assert.Equal(MediaState.Playing, MediaPlayer.State);
            });
        }

        [Fact]
        public void JoinSignsInTakesStorageAndLoadsTheSavedScores()
        {
            GameSession.Play(s =>
            {
                Directory.CreateDirectory(Path.GetDirectoryName(ScoreFile));
                File.WriteAllText(ScoreFile, "<List><HighScore><Gamertag>Saved</Gamertag><Score>900</Score><Level>2</Level></HighScore>" +
                    "<HighScore><Gamertag>Kept</Gamertag><Score>50</Score><Level>1</Level></HighScore></List>");
                s.Frames(10);
                Assert.Null(SignedInGamer.SignedInGamers[PlayerIndex.One]);
                Assert.Equal(Game1.START_STATE, s.Game1.State);

                s.Join();
                Assert.Equal(PlayerIndex.One, s.Get<PlayerIndex?>("controllingPlayer"));
                Assert.Equal(Environment.UserName, s.Get<SignedInGamer>("gamer").Gamertag);
                Assert.NotNull(s.Get<Texture2D>("gamerPicture"));
                Assert.Equal(new[] { "Saved 900 2", "Kept 50 1" }, Tags(s));
            });
        }

        [Fact]
        public void MenuMovesWrapsAndReachesEachItem()
        {
            GameSession.Play(s =>
            {
                s.Join();
                Menu menu = s.Get<Menu>("menu");
                s.Press(Keys.Up);
                Assert.Equal(4, GameSession.Field<int>(menu, "selectedEntry"));
                s.Press(Keys.Down);
                Assert.Equal(0, GameSession.Field<int>(menu, "selectedEntry"));

                int[] states = { Game1.SETTINGS_STATE, Game1.HELP_STATE, Game1.HIGHSCORE_STATE };
                foreach (int state in states)
                {
                    s.Press(Keys.Down);
                    s.Press(Keys.Enter);
                    Assert.Equal(state, s.Game1.State);
                    s.Press(Keys.B);
                    Assert.Equal(Game1.MENU_STATE, s.Game1.State);
                }
                s.Press(Keys.Escape);
                Assert.Equal(Game1.VICTORY_STATE, s.Game1.State);
            });
        }

        [Fact]
        public void TakingAClientShowsTheContractThenPlays()
        {
            GameSession.Play(s =>
            {
                s.Join();
                s.Press(Keys.Space);
                s.Press(Keys.A);
                Assert.Equal(Game1.CONTRACT_STATE, s.Game1.State);
                Assert.Equal(1, s.Game1.Level);
                Assert.IsType<Garfield>(s.Get<Customer>("customer"));
                Assert.Contains("Base Fee:  $100  Speed Bonus:  $100", s.Get<Banner>("banner").Text);
                Assert.Equal(2, s.Get<List<Cootie>>("cooties").Count);
                Assert.Equal(100, s.Get<Bonus>("bonus").Value);
                Assert.Equal(2, s.Get<Counter>("counter").Value);
                Assert.True(s.Get<bool>("isPaused"));

                s.Press(Keys.A);
                Assert.Equal(Game1.CUSTOMER_STATE, s.Game1.State);
                Assert.False(s.Get<bool>("isPaused"));
            });
        }
    }
}
