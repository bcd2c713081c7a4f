/*
 * Drives a running Game1 through each of its jobs and checks the game's state after each step.
 * Each test passes a callback to GameSession.Play, which hands it a session `s`. Inside the
 * callback, `s` steps frames, presses keys and reads or writes the game's named values. Most tests
 * first call Join to sign in a player and reach the menu. Those that need a round also call
 * TakeClient before driving gameplay. The checks pin the state machine, scoring arithmetic,
 * high-score table and file, volumes, and the pause rules for sign-out, storage loss and focus
 * loss.
 */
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
        /// <summary>
        /// The high-score file sits under the session's storage folder, so tests can seed it before
        /// Join and read it back after a save.
        /// </summary>
        private static string ScoreFile
        {
            get { return Path.Combine(GameSession.StorageFolder, "GameData", "HighScoreData.xml"); }
        }

        /// <summary>
        /// Flattens each high score to "gamertag score level", so a whole table compares as one
        /// string array in file order.
        /// </summary>
        private static string[] Tags(GameSession s)
        {
            return s.Get<List<HighScore>>("highScores").Select(h => h.Gamertag + " " + h.Score + " " + h.Level).ToArray();
        }

        [Fact]
        public void StartLoadsContentOnTheStartScreenAndPlaysThePlaylist()
        {
            GameSession.Play(s =>
            {
                // The back buffer is 1280x720; later assertions on screen position and zoom depend
                // on these numbers.
                Assert.Equal(new Point(1280, 720), s.Game1.GraphicsDevice.Viewport.Bounds.Size);
                Assert.Equal(Game1.START_STATE, s.Game1.State);

                // customer_data comes from the game's content as the two clients' constructors
                // set them.
                Customer[] customers = s.Get<Customer[]>("customers");
                // Freshly built clients are the reference: the loaded customers must match them
                // member by member, in this order.
                Customer[] expected = { new Garfield(), new ScoobyDoo() };
                Assert.Equal(expected.Length, customers.Length);
                for (int i = 0; i < expected.Length; i++)
                {
                    Customer c = customers[i], e = expected[i];
                    Assert.IsType(e.GetType(), c);
                    Assert.Equal(e.ToString(), c.ToString());
                    Assert.Equal(e.BruiseAssetName, c.BruiseAssetName);
                    Assert.Equal(e.CenterPoint, c.CenterPoint);
                    // Bugs are compared as value tuples, so the check covers contents only, not
                    // object identity.
                    Assert.Equal(e.Cooties.Select(b => (b.Health, b.Dead, b.Position, b.Velocity)), c.Cooties.Select(b => (b.Health, b.Dead, b.Position, b.Velocity)));
                    Assert.Equal(e.Perimeter.Points, c.Perimeter.Points);
                    // Bounds is built with one boundary per perimeter point, so the counts must
                    // match.
                    Assert.Equal(e.Perimeter.Points.Length, c.Bounds.Length);
                    // The `?.` lets a client without zones compare as null on both sides.
                    Assert.Equal(e.Zones?.Select(z => z.Points), c.Zones?.Select(z => z.Points));
                }
                Assert.NotNull(customers[0].Zones);

                // Each three-second song ends and the next one starts.
                Assert.Equal(MediaState.Playing, MediaPlayer.State);
                // The playlist index wraps modulo 5. Waiting up to four seconds covers one
                // three-second song; for example, index 4 must become 0.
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
                // The file is written before Join, so the scores shown afterwards can only come
                // from this file, not from the defaults.
                Directory.CreateDirectory(Path.GetDirectoryName(ScoreFile));
                File.WriteAllText(ScoreFile, "<List><HighScore><Gamertag>Saved</Gamertag><Score>900</Score><Level>2</Level></HighScore>" +
                    "<HighScore><Gamertag>Kept</Gamertag><Score>50</Score><Level>1</Level></HighScore></List>");
                // Ten frames with nobody signed in must leave the game on the start screen.
                s.Frames(10);
                Assert.Null(SignedInGamer.SignedInGamers[PlayerIndex.One]);
                Assert.Equal(Game1.START_STATE, s.Game1.State);

                s.Join();
                Assert.Equal(PlayerIndex.One, s.Get<PlayerIndex?>("controllingPlayer"));
                Assert.Equal(Environment.UserName, s.Get<SignedInGamer>("gamer").Gamertag);
                Assert.NotNull(s.Get<Texture2D>("gamerPicture"));
                // Scores appear in file order, not re-sorted, and the default table is not merged
                // in.
                Assert.Equal(new[] { "Saved 900 2", "Kept 50 1" }, Tags(s));
            });
        }

        [Fact]
        public void MenuMovesAndWrapsAndEscapeEndsTheGame()
        {
            GameSession.Play(s =>
            {
                s.Join();
                Menu menu = s.Get<Menu>("menu");
                // The menu starts at entry 0; Up wraps to entry 4, so it has five entries, and
                // Down from 4 wraps back to 0.
                s.Press(Keys.Up);
                Assert.Equal(4, GameSession.Field<int>(menu, "selectedEntry"));
                s.Press(Keys.Down);
                Assert.Equal(0, GameSession.Field<int>(menu, "selectedEntry"));
                s.Press(Keys.Down);
                Assert.Equal(1, GameSession.Field<int>(menu, "selectedEntry"));
                // Escape leaves the menu for the victory screen, the same end the last menu entry
                // reaches.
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
                // After Space, A on menu entry 0 takes the first client.
                s.Press(Keys.Space);
                s.Press(Keys.A);
                Assert.Equal(Game1.CONTRACT_STATE, s.Game1.State);
                Assert.Equal(1, s.Game1.Level);
                Assert.IsType<Garfield>(s.Get<Customer>("customer"));
                // Level 1 pays a $100 base fee, and the speed bonus starts at that same $100, as
                // the Bonus assertion below shows.
                Assert.Contains("Base Fee:  $100  Speed Bonus:  $100", s.Get<Banner>("banner").Text);
                // Two bugs live in the round's list, and the counter starts at that count.
                Assert.Equal(2, s.Get<List<Cootie>>("cooties").Count);
                Assert.Equal(100, s.Get<Bonus>("bonus").Value);
                Assert.Equal(2, s.Get<Counter>("counter").Value);
                // The contract screen holds the round paused until A is pressed again.
                Assert.True(s.Get<bool>("isPaused"));

                s.Press(Keys.A);
                Assert.Equal(Game1.CUSTOMER_STATE, s.Game1.State);
                Assert.False(s.Get<bool>("isPaused"));
            });
        }

        [Fact]
        public void PlayMovesJabsHitsMissesBruisesAndLosesBugs()
        {
            GameSession.Play(s =>
            {
                s.Join();
                s.TakeClient();
                Reticule reticule = s.Get<Reticule>("reticule");
                Camera2d camera = s.Get<Camera2d>("camera");
                Customer customer = s.Get<Customer>("customer");
                List<Cootie> cooties = s.Get<List<Cootie>>("cooties");
                Counter counter = s.Get<Counter>("counter");
                // The view is rebuilt on each call, so it follows the camera as it moves.
                Matrix view() => camera.GetTransformationMatrix(s.Game1.GraphicsDevice);

                // D moves the camera and the reticule keeps its place on screen.
                Vector2 screen = Vector2.Transform(reticule.Position, view());
                // Holding D for ten frames scrolls the camera; the reticule's screen x must stay
                // the same to one decimal.
                float cameraX = camera.Position.X;
                s.Press(Keys.D, 10);
                Assert.True(camera.Position.X > cameraX);
                Assert.Equal(screen.X, Vector2.Transform(reticule.Position, view()).X, 1);

                // The right arrow moves the reticule until 80% across, then pushes the camera.
                cameraX = camera.Position.X;
                float reticuleX = reticule.Position.X;
                // Holding Right for 90 frames moves the reticule over 90 world units in total. It
                // then stops at screen x 1024 (0.8 x 1280) while the camera takes over the motion.
                s.Press(Keys.Right, 90);
                Assert.True(reticule.Position.X > reticuleX + 90);
                Assert.Equal(1280 * 0.8f, Vector2.Transform(reticule.Position, view()).X, 1);
                Assert.True(camera.Position.X > cameraX);

                // Bugs slowed and put in place, away from the outline and each other.
                Vector2 skin = customer.CenterPoint;
                // The camera, reticule and first bug all sit on the customer's centre, and the
                // second bug is put 300 units left, out of reach of a jab there.
                camera.Position = skin;
                reticule.Position = skin;
                // A speed of one unit per frame keeps the bugs near where they are placed during
                // the waits below.
                foreach (Cootie c in cooties)
                    c.Velocity = new Vector2(1, 0);
                cooties[1].Position = skin - new Vector2(300, 0);
                cooties[0].Position = skin;

                // The jab lands on bug 0: its health drops to 0 and a hit is counted.
                s.Jab();
                Assert.Equal(0, cooties[0].Health);
                Assert.Equal(1, s.Get<int>("hits"));
                Assert.Equal(0, s.Get<int>("misses"));
                // A dead bug leaves the list within three seconds, and the counter follows it from
                // 2 to 1.
                s.Until(() => cooties.Count == 1, 3);
                Assert.Equal(1, counter.Value);

                // A miss on bare skin bruises it; one inside a zone does not.
                Assert.False(customer.Zones[0].Contains(skin));
                s.Jab();
                Assert.Equal(1, s.Get<int>("misses"));
                Assert.Equal(new[] { skin }, s.Get<List<Vector2>>("bruises"));
                // This point lies inside zone 0, so the jab counts a second miss but adds no
                // bruise.
                Vector2 zone = new Vector2(1032, 1200);
                Assert.True(customer.Zones[0].Contains(zone));
                camera.Position = zone;
                reticule.Position = zone;
                s.Jab();
                Assert.Equal(2, s.Get<int>("misses"));
                Assert.Single(s.Get<List<Vector2>>("bruises"));

                // A bug outside the outline is lost.
                cooties[0].Position = new Vector2(100, 100);
                // After the removal above, index 0 is the second bug; moving it to (100, 100) puts
                // it off the outline, and it is dropped.
                s.Until(() => counter.Value == 0, 1);
                Assert.Empty(cooties);
            });
        }

        [Fact]
        public void PauseStopsPlayAndYGoesToTheMenuWhoseResumeGoesBack()
        {
            GameSession.Play(s =>
            {
                s.Join();
                s.TakeClient();
                List<Cootie> cooties = s.Get<List<Cootie>>("cooties");
                // B toggles the pause. While paused, ten frames must leave the bug's position
                // unchanged.
                s.Press(Keys.B);
                Assert.True(s.Get<bool>("isPaused"));
                Vector2 at = cooties[0].Position;
                s.Frames(10);
                Assert.Equal(at, cooties[0].Position);
                Assert.Equal("Paused", s.Get<Banner>("banner").Text);

                // A second B resumes play; ten frames at the bug's speed must move it.
                s.Press(Keys.B);
                Assert.False(s.Get<bool>("isPaused"));
                s.Frames(10);
                Assert.NotEqual(at, cooties[0].Position);

                // Y works from the paused round and opens the menu. Enter on entry 0 returns to
                // the round at the same level.
                s.Press(Keys.B);
                s.Press(Keys.Y);
                Assert.Equal(Game1.MENU_STATE, s.Game1.State);
                s.Press(Keys.Enter);
                Assert.Equal(Game1.CUSTOMER_STATE, s.Game1.State);
                Assert.Equal(1, s.Game1.Level);
                // The same list instance comes back, so resuming keeps the round's bugs rather
                // than building new ones.
                Assert.Same(cooties, s.Get<List<Cootie>>("cooties"));
            });
        }

        [Fact]
        public void FinishingClientsPaysFeeSpeedAndAccuracyThenLeadsToVictory()
        {
            GameSession.Play(s =>
            {
                s.Join();
                s.TakeClient();
                Income income = s.Get<Income>("income");
                Bonus bonus = s.Get<Bonus>("bonus");
                int expected = 0;
                foreach (int level in new[] { 1, 2 })
                {
                    Customer customer = s.Get<Customer>("customer");
                    // Three jabs landed of four, then every bug runs off.
                    s.Set("hits", 3);
                    // Set hits and misses directly to fix accuracy at 3 of 4; putting every bug at
                    // the origin makes them all run off, which ends the round.
                    s.Set("misses", 1);
                    foreach (Cootie c in s.Get<List<Cootie>>("cooties"))
                        c.Position = Vector2.Zero;
                    s.Until(() => s.Game1.State == Game1.SCORE_STATE, 1);
                    // Pay is fee + bonus + fee x hits / (hits + misses) in integer maths. For
                    // example, at level 1's $100 fee: 100 + bonus + 75. The bonus is read here, on
                    // the score screen, before it is cleared.
                    expected += customer.Fee + bonus.Value + customer.Fee * 3 / 4;

                    // Within seven seconds the score screen gives way to the portrait, where
                    // income holds the running total and the bonus is zero.
                    s.Until(() => s.Game1.State == Game1.PORTRAIT_STATE, 7);
                    Assert.Equal(expected, income.Value);
                    Assert.Equal(0, bonus.Value);

                    s.Until(() => s.Get<bool>("showButton"), 6);
                    // Zoomed out until the whole portrait fits the screen's height.
                    Assert.InRange(s.Get<float>("zoom"), 720f / customer.GetBounds().Height, 720f / customer.GetBounds().Height + 0.01f);
                    s.Press(Keys.A);
                    if (level == 1)
                    {
                        Assert.Equal(Game1.CONTRACT_STATE, s.Game1.State);
                        Assert.IsType<ScoobyDoo>(s.Get<Customer>("customer"));
                        // The second client comes with these movement and attack values, checked
                        // to three decimals.
                        Assert.Equal(6.1f, s.Get<float>("movementSpeed"), 3);
                        Assert.Equal(1.01f, s.Get<float>("attackSpeedMult"), 3);
                        s.Press(Keys.A);
                    }
                }
                // A after the second portrait leads to victory, and the banner repeats the total
                // with thousands separators.
                Assert.Equal(Game1.VICTORY_STATE, s.Game1.State);
                Assert.StartsWith("You earned: Income: $" + expected.ToString("N0"), s.Get<Banner>("banner").Text);
            });
        }

        [Fact]
        public void VictorySavesATopFiveScoreAndQuitExitsAfterFourSeconds()
        {
            GameSession.Play(s =>
            {
                s.Join();
                // With income set to 350 and no client taken, the entry is saved at level 0. Up
                // wraps to the last menu entry, and Enter ends the game.
                s.Get<Income>("income").Value = 350;
                s.Press(Keys.Up);
                s.Press(Keys.Enter);
                Assert.Equal(Game1.VICTORY_STATE, s.Game1.State);
                Assert.Contains("You achieved a new high score!", s.Get<Banner>("banner").Text);
                string me = Environment.UserName + " 350 0";
                // The score 350 falls between 400 and 300, so the table stays at five rows and
                // SquirmVerm's 100 drops out.
                string[] table = { "TigerBlood 500 5", "HeavyMetal 400 4", me, "SmellyOgre 300 3", "FuzzyPeach 200 2" };
                Assert.Equal(table, Tags(s));
                string saved = File.ReadAllText(ScoreFile);
                // The saved XML must list the same rows in the same order.
                Assert.Equal(table, System.Xml.Linq.XElement.Parse(saved).Elements("HighScore")
                    .Select(h => h.Element("Gamertag").Value + " " + h.Element("Score").Value + " " + h.Element("Level").Value));

                s.Press(Keys.A);
                Assert.Equal(Game1.QUIT_STATE, s.Game1.State);
                // Quitting must exit 230 to 250 frames later, which brackets four seconds at 60
                // frames a second.
                int quitFrame = s.Frame;
                s.Until(() => s.Exited, 5);
                Assert.InRange(s.Frame - quitFrame, 230, 250);
            });
        }

        [Fact]
        public void SettingsStepClampAndSnapTheVolumes()
        {
            GameSession.Play(s =>
            {
                s.Join();
                // Menu entry 1 opens the settings.
                s.Press(Keys.Down);
                s.Press(Keys.Enter);
                Assert.Equal(Game1.SETTINGS_STATE, s.Game1.State);
                List<SettingsItem> items = GameSession.Field<List<SettingsItem>>(s.Get<Settings>("settings"), "settingsItems");

                // Music volume steps by 10 from 50 to 40, and MediaPlayer.Volume follows as value
                // / 100.
                s.Press(Keys.Left);
                Assert.Equal(40, items[0].Value);
                Assert.Equal(0.4f, MediaPlayer.Volume, 3);
                // Five more Left presses go 30, 20, 10, 0, 0: the value stops at 0.
                for (int i = 0; i < 5; i++)
                    s.Press(Keys.Left);
                Assert.Equal(0, items[0].Value);
                Assert.Equal(0f, MediaPlayer.Volume, 3);

                s.Press(Keys.Down);
                // The value 37 is off the grid. Right gives 47, which snaps to 50; Left then gives
                // 40.
                items[1].Value = 37;
                s.Press(Keys.Right);
                Assert.Equal(50, items[1].Value);
                Assert.Equal(0.5f, SoundEffect.MasterVolume, 3);
                s.Press(Keys.Left);
                Assert.Equal(40, items[1].Value);
                // Seven Right presses from 40 reach 100 after six; the seventh stays at 100.
                for (int i = 0; i < 7; i++)
                    s.Press(Keys.Right);
                Assert.Equal(100, items[1].Value);
                Assert.Equal(1f, SoundEffect.MasterVolume, 3);

                // B leaves the settings for the menu.
                s.Press(Keys.B);
                Assert.Equal(Game1.MENU_STATE, s.Game1.State);
            });
        }

        [Fact]
        public void HelpAndHighScoresShowAndReturnWithTheDefaultTable()
        {
            GameSession.Play(s =>
            {
                s.Join();
                // With no saved file, Join loads this built-in table of five rows.
                Assert.Equal(new[] { "TigerBlood 500 5", "HeavyMetal 400 4", "SmellyOgre 300 3", "FuzzyPeach 200 2", "SquirmVerm 100 1" }, Tags(s));
                // Two Downs reach entry 2, help. Each pass returns on B and steps down once, so
                // the second pass opens entry 3, high scores.
                s.Press(Keys.Down);
                s.Press(Keys.Down);
                foreach (int state in new[] { Game1.HELP_STATE, Game1.HIGHSCORE_STATE })
                {
                    s.Press(Keys.Enter);
                    Assert.Equal(state, s.Game1.State);
                    // Two frames let each screen draw before leaving it.
                    s.Frames(2);
                    s.Press(Keys.B);
                    Assert.Equal(Game1.MENU_STATE, s.Game1.State);
                    s.Press(Keys.Down);
                }
            });
        }

        [Fact]
        public void SignOutAndStorageLossPauseAndWarnAndStorageComesBack()
        {
            GameSession.Play(s =>
            {
                s.Join();
                s.TakeClient();
                // Console output is captured so the warnings can be checked as text.
                StringWriter console = new StringWriter();
                Console.SetOut(console);

                // The playing gamer signs out.
                s.Game1.SignedOutEventHandler(null, new SignedOutEventArgs(s.Get<SignedInGamer>("gamer")));
                // The sign-out handler is called directly with the playing gamer; it pauses play,
                // clears the gamer and prints the Anonymous notice.
                Assert.True(s.Get<bool>("isPaused"));
                Assert.Null(s.Get<SignedInGamer>("gamer"));
                Assert.Contains("High scores will be saved as Anonymous", console.ToString());

                // The storage folder goes away while playing.
                s.Press(Keys.B);
                // B clears the pause set by the sign-out, so the loss of storage below is what
                // pauses play again.
                Assert.False(s.Get<bool>("isPaused"));
                // Deleting the whole folder must null the storage device within one second and
                // pause play.
                Directory.Delete(GameSession.StorageFolder, true);
                s.Until(() => s.Get<Microsoft.Xna.Framework.Storage.StorageDevice>("storageDevice") == null, 1);
                Assert.True(s.Get<bool>("isPaused"));
                Assert.Contains("The storage device is inaccessible", console.ToString());

                // It comes back: the device is chosen again and the scores loaded again.
                s.Set("highScores", new List<HighScore>());
                // The list was emptied first, so five rows afterwards prove a fresh load. With the
                // file deleted, that load gives the built-in table and writes the file again.
                Directory.CreateDirectory(GameSession.StorageFolder);
                s.Until(() => s.Get<Microsoft.Xna.Framework.Storage.StorageDevice>("storageDevice") != null, 1);
                Assert.Equal(5, s.Get<List<HighScore>>("highScores").Count);
                Assert.True(File.Exists(ScoreFile));
            });
        }

        [Fact]
        public void LosingFocusPausesPlayAndMusicAndRegainingItResumesTheMusic()
        {
            GameSession.Play(s =>
            {
                s.Join();
                s.TakeClient();
                Assert.Equal(MediaState.Playing, MediaPlayer.State);
                // Losing focus takes one frame to pause the round and the music. Regaining it
                // resumes the music at once.
                s.Focus(false);
                s.Frames(1);
                Assert.True(s.Get<bool>("isPaused"));
                Assert.Equal(MediaState.Paused, MediaPlayer.State);
                s.Focus(true);
                Assert.Equal(MediaState.Playing, MediaPlayer.State);
            });
        }
    }
}
