using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Globalization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using CootieLibrary;

namespace CootieBug
{
    public class Game1 : Microsoft.Xna.Framework.Game
    {        
        public const int START_STATE    = 0;
        public const int MENU_STATE     = 1;
        public const int INTRO_STATE    = 2;
        public const int CONTRACT_STATE = 3;
        public const int CUSTOMER_STATE = 4;
        public const int SCORE_STATE    = 5;
        public const int PORTRAIT_STATE = 6;
        public const int VICTORY_STATE  = 7;
        public const int QUIT_STATE     = 8;
        public const int SETTINGS_STATE = 9;
        public const int HELP_STATE     = 10;
        public const int HIGHSCORE_STATE = 11;

        public const int buttonSize = 36;        

        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;

        PlayerIndex? controllingPlayer;

        SignedInGamer gamer;
        GamerProfile gamerProfile;
        Texture2D gamerPicture;

        InputState input;
        GamePadState currentGamePadState;
        GamePadState lastGamePadState;
        KeyboardState currentKeyboardState;
        KeyboardState lastKeyboardState;

        StorageDevice storageDevice;
        bool isLoadingData = false;
        bool isSavingData = false;
        List<HighScore> highScores;            

        /// <summary>
        /// Textures stored in content pipeline
        /// </summary>
        Texture2D startTexture;
        Texture2D menuTexture;
        Texture2D introTexture;
        Texture2D victoryTexture;
        Texture2D quitTexture;
        Texture2D settingsTexture;
        Texture2D helpTexture;   
        Texture2D highscoreTexture;
        Texture2D buttonATexture;
        Texture2D buttonBTexture;
        Texture2D buttonXTexture;
        Texture2D buttonYTexture;

        SpriteFont bannerFont;
        SpriteFont labelFont;

        Song[] songs;
        int songIndex = 0;

        SoundEffect squishSound;
        SoundEffect thumpSound;

        /// <summary>
        /// Critical game variables
        /// </summary>
        Customer[] customers;
        Customer customer;   
        List<Cootie> cooties;
        Boundary[] bounds;
        Polygon[] zones;
        List<Vector2> bruises;

        Camera2d camera;
        Reticule reticule;
        Qtip qtip;

        float movementSpeed;
        float attackSpeedMult;   
        BlendState BlendState_Subtractive;

        /// <summary>
        /// Menu interface storage
        /// </summary>
        Menu menu;
        Settings settings;

        Banner banner;
        Income income;
        Bonus bonus;
        Counter counter;

        /// <summary>
        /// Miscellaneous variables storage
        /// </summary>
        int state;
        List<int> stateStack;
        int level;
        int hits;
        int misses;
        double accuracy;
        public string debugText = "";

        Vector2 position;
        float zoom;
        float timer;
        bool isAttacking;
        bool isPaused;
        bool showBanner;
        bool showButton;
        bool addedFee;
        bool addedSpeedBonus;
        bool addedAccuracyBonus;

        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            // All layout fractions below are taken from this 1280×720 back buffer's viewport.
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            graphics.ApplyChanges();

            Content.RootDirectory = "Content";
            Components.Add(new GamerServicesComponent(this));

            input = new InputState();            
            camera = new Camera2d();
            reticule = new Reticule();
            qtip = new Qtip(reticule);
            menu = new Menu(this);
            settings = new Settings(this);
            banner = new Banner();
            income = new Income();
            bonus = new Bonus();
            counter = new Counter();
        }        

        protected override void Initialize()
        {
            SignedInGamer.SignedIn += new EventHandler<SignedInEventArgs>(SignedInEventHandler);
            SignedInGamer.SignedOut += new EventHandler<SignedOutEventArgs>(SignedOutEventHandler);
            StorageDevice.DeviceChanged += new EventHandler<EventArgs>(DeviceChangedEventHandler);
            MediaPlayer.MediaStateChanged += new EventHandler<EventArgs>(MediaStateChangedEventHandler);

            Rectangle titleSafeArea = GraphicsDevice.Viewport.TitleSafeArea;
            banner.Position = new Vector2(GraphicsDevice.Viewport.Width * 0.5f, GraphicsDevice.Viewport.Height * 0.5f);
            income.Position = new Vector2(GraphicsDevice.Viewport.Width * 0.25f, titleSafeArea.Bottom);
            bonus.Position = new Vector2(GraphicsDevice.Viewport.Width * 0.65f, titleSafeArea.Bottom);
            counter.Position = new Vector2(GraphicsDevice.Viewport.Width * 0.65f, titleSafeArea.Top);

            camera.Position = new Vector2(1000, 1000);
            camera.Zoom = 1.5f;
            reticule.Position = new Vector2(1000, 1000);

            // Loaded before reset, which is safe because level is still 0 and nothing is unloaded.
            this.customers = Content.Load<Customer[]>("customer_data");

            reset();
            
            base.Initialize();
        }


        /// <summary>
        /// Returns the game to the initial state,
        /// used on Initialize and when game restarts
        /// </summary>
        protected void reset()
        {
            if (level > 0)
            {
                customers[level - 1].UnloadContent();
            }

            this.customer = null;
            this.cooties = null;
            this.bounds = null;
            this.zones = null;

            // Clearing the player returns the START_STATE logic to waiting for any controller's
            // Start press.
            this.controllingPlayer = null;
            this.gamer = null;
            this.gamerPicture = null;
            this.gamerProfile = null;

            this.storageDevice = null;
            this.highScores = new List<HighScore>();

            this.stateStack = new List<int>();
            this.state = START_STATE;
            this.level = 0;
            this.hits = 0;
            this.misses = 0;
            this.accuracy = 1.0;
            this.income.Value = 0;
           
            this.position = Vector2.Zero;
            this.zoom = 1.0f;
            this.timer = 0;
            this.movementSpeed = 6f;
            this.attackSpeedMult = 1f;
            this.isAttacking = false;
            // The game starts paused; gameplay runs only after CONTRACT_STATE sets this false.
            this.isPaused = true;
            this.showBanner = false;
            this.showButton = false;
            // Set true so the score timeline adds nothing until a level completion clears them.
            this.addedFee = true;
            this.addedSpeedBonus = true;
            this.addedAccuracyBonus = true;
        }

        /// <summary>
        /// Event-driven question to show message box to player,
        /// allows player to respond with an on-screen button
        /// (based on controller used to start the game)
        /// </summary>
        /// <param name="text">message to be shown</param>
        public void ShowMessageBox(string text)
        {
            // The Guide can open between the check and the call, so the exception is still caught.
            if (!Guide.IsVisible)
            {
                try
                {
                    String title = "Information";
                    List<String> buttons = new List<String>();
                    buttons.Add("OK");

                    // The callback only completes the async call; the button pressed is not used.
                    Guide.BeginShowMessageBox(title, text, buttons, 0, MessageBoxIcon.Alert, delegate(IAsyncResult r)
                    {
                        Guide.EndShowMessageBox(r);
                    }, null);
                }
                catch (GuideAlreadyVisibleException e)
                {
                    Console.WriteLine("GuideAlreadyVisibleException: " + e.StackTrace);
                }
            }
        }

        /// <summary>
        /// Event-driven callback to handle when a user
        /// signs in to system.  Sets controller and
        /// gamer tag depending on who is signed in.
        /// </summary>
        public void SignedInEventHandler(object sender, SignedInEventArgs a)
        {
            // Reacts only when the gamer at the controlling pad's index differs from the current
            // one. reset clears controllingPlayer, so the index is restored right after.
            if (controllingPlayer != null)
            {
                PlayerIndex playerIndex = (PlayerIndex)controllingPlayer;

                if (!object.Equals(SignedInGamer.SignedInGamers[playerIndex], gamer))
                {
                    reset();

                    controllingPlayer = playerIndex;
                    gamer = SignedInGamer.SignedInGamers[playerIndex];

                    if (gamer != null)
                    {
                        gamer.BeginGetProfile(delegate(IAsyncResult result)
                        {
                            gamerProfile = gamer.EndGetProfile(result);

                            // convert gamer picture to Texture2D so that it
                            // can be drawn to screen using spriteBatch
                            gamerPicture = Texture2D.FromStream(GraphicsDevice, gamerProfile.GetGamerPicture());

                        }, null);
                    }
                }
            }
        }

        /// <summary>
        /// Event-driven callback to handle when a user
        /// signs out of system.  If the given user is the
        /// one who is playing, display a warning to player.
        /// </summary>
        public void SignedOutEventHandler(object sender, SignedOutEventArgs a)
        {
            // A sign-out by anyone other than the current player is ignored.
            if (a.Gamer.Equals(gamer))
            {
                gamer = null;
                gamerPicture = null;
                gamerProfile = null;

                isPaused = true;

                if (!Guide.IsVisible)
                {
                    try
                    {
                        String title = "Warning";
                        String text = "The player has signed-out.\nHigh scores will be saved as Anonymous.\nClick OK to continue...";
                        List<String> buttons = new List<String>();
                        buttons.Add("OK");

                        Guide.BeginShowMessageBox(title, text, buttons, 0, MessageBoxIcon.Alert, delegate(IAsyncResult result)
                        {
                            Guide.EndShowMessageBox(result);
                        }, null);
                    }
                    catch (GuideAlreadyVisibleException e)
                    {
                        Console.WriteLine("GuideAlreadyVisibleException: " + e.StackTrace);
                    }
                }
            }
        }

        /// <summary>
        /// Event-driven callback to handle when the
        /// background music every time it comes to an end.
        /// </summary>
        public void MediaStateChangedEventHandler(object sender, EventArgs e)
        {
            if (MediaPlayer.State == MediaState.Stopped)
            {
                PlayMusic();
            }
        }

        /// <summary>
        /// Event-driven callback to handle when the
        /// storage device is either connected or disconnected.
        /// Sets storage device and pull high scores, else
        /// nullifies data and set flags to show message box.
        /// </summary>
        public void DeviceChangedEventHandler(object sender, EventArgs a)
        {
            // A device that was in use and is now gone is dropped. With no device at all, the
            // selector is shown again and the scores are reloaded.
            if (storageDevice != null && !storageDevice.IsConnected)
            {
                storageDevice = null;

                isPaused = true;

                if (!Guide.IsVisible)
                {
                    try
                    {
                        String title = "Storage Device Error";
                        String text = "The storage device is inaccessible.\nHigh scores will not be saved.\nClick OK to continue...";
                        List<String> buttons = new List<String>();
                        buttons.Add("OK");

                        Guide.BeginShowMessageBox(title, text, buttons, 0, MessageBoxIcon.Alert, delegate(IAsyncResult result)
                        {
                            Guide.EndShowMessageBox(result);
                        }, null);
                    }
                    catch (GuideAlreadyVisibleException e)
                    {
                        Console.WriteLine("GuideAlreadyVisibleException: " + e.StackTrace);
                    }
                }
            }
            else if (storageDevice == null)
            {
                if (!Guide.IsVisible)
                {
                    try
                    {
                        StorageDevice.BeginShowSelector(delegate(IAsyncResult result)
                        {
                            storageDevice = StorageDevice.EndShowSelector(result);

                            // Load data if storage device is connected
                            LoadData();

                        }, null);
                    }
                    catch (GuideAlreadyVisibleException e)
                    {
                        Console.WriteLine("GuideAlreadyVisibleException: " + e.StackTrace);
                    }
                }
            }
        }

        /// <summary>
        /// Resume the background music now that it has come back into focus.
        /// </summary>
        protected override void OnActivated(object sender, EventArgs args)
        {
            MediaPlayer.Resume();
            base.OnActivated(sender, args);
        }

        /// <summary>
        /// Pause background
        /// </summary>
        protected override void OnDeactivated(object sender, EventArgs args)
        {
            MediaPlayer.Pause();
            base.OnDeactivated(sender, args);
        }

        protected override void OnExiting(object sender, ExitingEventArgs args)
        {
            base.OnExiting(sender, args);
        }

        /// <summary>
        /// Stream from the container and loads the high scores from the xml file 
        /// </summary>
        public void LoadData()
        {
            // The flag stops a second load from starting while one is still pending.
            if (storageDevice != null && storageDevice.IsConnected && !isLoadingData)
            {
                isLoadingData = true;

                storageDevice.BeginOpenContainer("GameData", delegate(IAsyncResult openResult)
                {
                    using (StorageContainer container = storageDevice.EndOpenContainer(openResult))
                    {
                        // Configure
                        XmlReaderSettings settings = new XmlReaderSettings();
                        // Fragment conformance lets the file be read without an XML declaration,
                        // matching what SaveData writes.
                        settings.ConformanceLevel = ConformanceLevel.Fragment;
                        settings.IgnoreWhitespace = true;
                        // The reader closes the file stream it is given when it is disposed.
                        settings.CloseInput = true;

                        // Stream the "file" (container) and read it
                        using (XmlReader reader = XmlReader.Create(container.OpenFile("HighScoreData.xml", FileMode.OpenOrCreate), settings))
                        {
                            try
                            {
                                highScores = new List<HighScore>();

                                reader.Read();
                                reader.ReadStartElement("List");
                                while (reader.IsStartElement())
                                {
                                    reader.ReadStartElement("HighScore");

                                    reader.ReadStartElement("Gamertag");
                                    string gamertag = reader.ReadContentAsString();
                                    reader.ReadEndElement();
                                    
                                    reader.ReadStartElement("Score");
                                    int score = reader.ReadContentAsInt();
                                    reader.ReadEndElement();

                                    reader.ReadStartElement("Level");
                                    int level = reader.ReadContentAsInt();
                                    reader.ReadEndElement();

                                    reader.ReadEndElement();

                                    highScores.Add(new HighScore(gamertag, score, level));
                                }
                                reader.ReadEndElement();

                                reader.Close();
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine("An exception was thrown while reading the XML file.");
                                Console.WriteLine(e.Message);
                            }

                            // Whenever nothing was read, whether from an empty file, a read error
                            // or an empty list, the five default scores are used instead.
                            if ((highScores == null) || (highScores.Count == 0))
                            {
                                highScores = new List<HighScore>();

                                highScores.Add(new HighScore("TigerBlood", 500, 5));
                                highScores.Add(new HighScore("HeavyMetal", 400, 4));
                                highScores.Add(new HighScore("SmellyOgre", 300, 3));
                                highScores.Add(new HighScore("FuzzyPeach", 200, 2));
                                highScores.Add(new HighScore("SquirmVerm", 100, 1));
                            }

                            isLoadingData = false;
                        }
                    }
                }, null);
            }
        }

        /// <summary>
        /// Stream to the container and save the high scores to the xml file 
        /// </summary>
        public void SaveData()
        {
            // The flag stops overlapping saves. CreateFile replaces any existing file, so the
            // whole list is rewritten each time.
            if (storageDevice != null && storageDevice.IsConnected && !isSavingData)
            {
                isSavingData = true;

                storageDevice.BeginOpenContainer("GameData", delegate(IAsyncResult openResult)
                {
                    // Open storage container to get file handle
                    using (StorageContainer container = storageDevice.EndOpenContainer(openResult))
                    {
                        // Configure
                        XmlWriterSettings settings = new XmlWriterSettings();
                        settings.ConformanceLevel = ConformanceLevel.Fragment;
                        settings.Indent = true;
                        settings.OmitXmlDeclaration = true;
                        // The writer closes the file stream it is given when it is disposed.
                        settings.CloseOutput = true;

                        // Create a new xml with the given filename and wrap the writer around the stream
                        using (XmlWriter writer = XmlWriter.Create(container.CreateFile("HighScoreData.xml"), settings))
                        {
                            try
                            {
                                writer.WriteStartElement("List");

                                foreach (HighScore score in highScores)
                                {
                                    writer.WriteStartElement("HighScore");

                                    writer.WriteStartElement("Gamertag");
                                    writer.WriteString(score.Gamertag);
                                    writer.WriteEndElement();

                                    writer.WriteStartElement("Score");
                                    writer.WriteString(score.Score.ToString("D"));
                                    writer.WriteEndElement();

                                    writer.WriteStartElement("Level");
                                    writer.WriteString(score.Level.ToString("D"));
                                    writer.WriteEndElement();

                                    writer.WriteEndElement();
                                }
                                writer.WriteEndElement();

                                writer.Close();
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine("An exception was thrown while writing the XML file.");
                                Console.WriteLine(e.Message);
                            }

                            isSavingData = false;
                        }
                    }
                }, null);
            }
        }

        private void PlayMusic()
        {
            // Advances before playing, so the first call plays songs[1], and the index wraps to 0
            // after the last song.
            songIndex++;
            if (songIndex >= songs.Length) songIndex = 0;

            try
            {
                // With repeat off, each song ends with a Stopped state change.
                // MediaStateChangedEventHandler uses that to move to the next song.
                MediaPlayer.IsRepeating = false;
                MediaPlayer.Play(songs[songIndex]);
            }
            catch
            {
            }
        }
        
        public void AdjustMusicVolume(float volume)
        {
            MediaPlayer.Volume = volume;
        }

        public void AdjustEffectsVolume(float volume)
        {
            SoundEffect.MasterVolume = volume;
        }

        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);

            // Load textures                        
            startTexture = Content.Load<Texture2D>("start");
            menuTexture = Content.Load<Texture2D>("menu");
            introTexture = Content.Load<Texture2D>("intro");
            victoryTexture = Content.Load<Texture2D>("victory");
            quitTexture = Content.Load<Texture2D>("quit");
            settingsTexture = Content.Load<Texture2D>("menu");
            helpTexture = Content.Load<Texture2D>("help");
            highscoreTexture = Content.Load<Texture2D>("high_scores");
            buttonATexture = Content.Load<Texture2D>("xboxControllerButtonA");
            buttonBTexture = Content.Load<Texture2D>("xboxControllerButtonB");
            buttonXTexture = Content.Load<Texture2D>("xboxControllerButtonX");
            buttonYTexture = Content.Load<Texture2D>("xboxControllerButtonY");            

            songs = new Song[5];
            songs[0] = Content.Load<Song>("Audio\\playlist6");            
            songs[1] = Content.Load<Song>("Audio\\playlist4");            
            songs[2] = Content.Load<Song>("Audio\\playlist2");            
            songs[3] = Content.Load<Song>("Audio\\playlist7");            
            songs[4] = Content.Load<Song>("Audio\\playlist5");
            PlayMusic();

            // Load fonts
            bannerFont = Content.Load<SpriteFont>("BannerFont");
            labelFont = Content.Load<SpriteFont>("LabelFont");

            // Load Customer and its constituent Weapon
            reticule.LoadContent(Content);
            qtip.LoadContent(Content);

            // Special blend to fil cootieShadows layer
            BlendState_Subtractive = new BlendState();
            // ReverseSubtract takes the source times its alpha away from the destination, so the
            // shadow darkens what is under it.
            BlendState_Subtractive.ColorSourceBlend = Blend.SourceAlpha;
            BlendState_Subtractive.AlphaSourceBlend = Blend.SourceAlpha;
            BlendState_Subtractive.ColorDestinationBlend = Blend.One;
            BlendState_Subtractive.AlphaDestinationBlend = Blend.One;
            BlendState_Subtractive.ColorBlendFunction = BlendFunction.ReverseSubtract;
            // Load GUI components
            menu.LoadContent(Content);
            settings.LoadContent(Content);
            banner.LoadContent(Content);
            income.LoadContent(Content);
            bonus.LoadContent(Content);
            counter.LoadContent(Content);

            // Load sound effects
            squishSound = Content.Load<SoundEffect>("squish");
            thumpSound = Content.Load<SoundEffect>("thump");
        }

        protected override void UnloadContent()
        {
        }
         
        protected override void Update(GameTime gameTime)
        {            
            input.Update();

            // Save the previous state of key presses
            lastGamePadState = currentGamePadState;
            lastKeyboardState = currentKeyboardState;

            // Read the current state of the keyboard and gamepad and store it.
            if (controllingPlayer != null)
            {
                PlayerIndex playerIndex = (PlayerIndex)controllingPlayer;
                currentGamePadState = GamePad.GetState(playerIndex);
                // A pad that drops out pauses the game and ends the frame here, before the
                // keyboard state is read.
                if (!currentGamePadState.IsConnected)
                {
                    isPaused = true;
                    base.Update(gameTime);
                    return;
                }
            }
            currentKeyboardState = Keyboard.GetState();
            
            // Keep track of elapsed time
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            timer += elapsed;

            // Update based on the game's current state;
            // some states explicitly check for user input, others call
            // methods that do the same, either is fine
            switch (state)
            {
                case START_STATE:
                    if (controllingPlayer == null)
                    {
                        // Look for any controller "Start" to join game
                        for (int i = (int)PlayerIndex.One; i <= (int)PlayerIndex.Four; i++)
                        {
                            PlayerIndex playerIndex = (PlayerIndex)i;
                            if (GamePad.GetState(playerIndex).Buttons.Start == ButtonState.Pressed)
                            {
                                controllingPlayer = playerIndex;
                                gamer = SignedInGamer.SignedInGamers[playerIndex];
                                if (gamer != null)
                                {
                                    gamer.BeginGetProfile(delegate(IAsyncResult result)
                                    {
                                        gamerProfile = gamer.EndGetProfile(result);

                                        // convert gamer picture to Texture2D so that it
                                        // can be drawn to screen using spriteBatch
                                        gamerPicture = Texture2D.FromStream(GraphicsDevice, gamerProfile.GetGamerPicture());

                                    }, null);
                                }

                                if (gamer == null)
                                {
                                    if (!Guide.IsVisible)
                                    {
                                        // prompt sign-in
                                        try
                                        {
                                            Guide.ShowSignIn(1, false);
                                        }
                                        catch (GuideAlreadyVisibleException e)
                                        {
                                            Console.WriteLine("GuideAlreadyVisibleException: " + e.StackTrace);
                                        }
                                    }
                                }
                            }
                        }
                    }                    
                
                    if (controllingPlayer != null)
                    {
                        if (storageDevice == null)
                        {
                            if (!Guide.IsVisible)
                            {
                                try
                                {
                                    StorageDevice.BeginShowSelector(delegate(IAsyncResult result)
                                    {
                                        storageDevice = StorageDevice.EndShowSelector(result);
                                        LoadData();

                                    }, null);
                                }
                                catch (GuideAlreadyVisibleException e)
                                {
                                    Console.WriteLine("GuideAlreadyVisibleException: " + e.StackTrace);
                                }
                            }
                        }
                    }
                    
                    // The menu is reached only once both a player and a storage device are set.
                    if (controllingPlayer != null && storageDevice != null)
                    {
                        SwitchState(MENU_STATE);                        
                    }
                    
                    base.Update(gameTime);
                    return;

                case MENU_STATE:
                    this.menu.HandleInput(gameTime, input, controllingPlayer);                    
                    base.Update(gameTime);
                    return;

                case INTRO_STATE:
                    if (IsNewButtonPress(Buttons.A) ||
                        IsNewKeyPress(Keys.A))
                    {
                        AdvanceLevel();
                        SwitchState(CONTRACT_STATE);
                    }
                    base.Update(gameTime);
                    return;


                case CONTRACT_STATE:
                    if (IsNewButtonPress(Buttons.A) ||
                        IsNewKeyPress(Keys.A))
                    {
                        SwitchState(CUSTOMER_STATE);
                        isPaused = false;
                    }
                    // CONTRACT, CUSTOMER and SCORE break instead of returning, so they reach the
                    // gameplay update below. While paused, that update only calls base.Update.
                    break;

                case CUSTOMER_STATE:
                    // Level complete
                    if (cooties.Count == 0)
                    {
                        SwitchState(SCORE_STATE);
                        // These flags were left true by reset and by the previous score screen.
                        // Clearing them here lets each of the three payouts below be added exactly
                        // once during the score timeline.
                        addedFee = false;
                        addedSpeedBonus = false;
                        addedAccuracyBonus = false;

                        // Accuracy is the share of jabs that landed. For example, 8 hits and 2
                        // misses give 0.8. Hits and misses are zeroed by AdvanceLevel, so only
                        // this client's jabs count.
                        accuracy = (1.0 * hits) / (hits + misses);                        

                        base.Update(gameTime);
                        return;
                    }
                    
                    // Pause controls
                    if (isPaused)
                    {
                        showBanner = true;
                        banner.Text = "Paused";
                        banner.Position = new Vector2(GraphicsDevice.Viewport.Width * 0.5f, GraphicsDevice.Viewport.Height * 0.5f);

                        // Resume
                        if (IsNewButtonPress(Buttons.B) ||
                            IsNewKeyPress(Keys.B))
                        {
                            isPaused = false;
                            showBanner = false;

                            base.Update(gameTime);
                            return;
                        }
                        
                        // Quit
                        if (IsNewButtonPress(Buttons.Y) ||
                            IsNewKeyPress(Keys.Y))
                        {
                            SwitchState(MENU_STATE);

                            base.Update(gameTime);
                            return;
                        }
                    }
                    else
                    {
                        // Pause
                        if (IsNewButtonPress(Buttons.B) ||
                            IsNewKeyPress(Keys.B))
                        {
                            isPaused = true;
                            showBanner = true;
                                                        
                            base.Update(gameTime);
                            return;
                        }
                    }
                    break;

                case SCORE_STATE:
                    // Score timeline measured from SwitchState, which zeroes the timer: the fee is
                    // shown from 0 to 2 s and added from 2 to 2.5 s. The speed bonus is shown up
                    // to 4 s and added up to 4.5 s. The accuracy bonus is shown up to 6 s and
                    // added up to 6.5 s, then the portrait starts. A frame longer than a
                    // half-second window would skip that payout.
                    if (timer < 2.0f)
                    {
                        banner.Text = "Level Complete!\n";
                        banner.Text += "Adding Base Fee:  $" + customer.Fee;

                    }                    
                    else if (timer < 2.5f)
                    {
                        if (!addedFee)
                        {
                            income.Value += customer.Fee;
                            addedFee = true;
                        }                        
                    }
                    else if (timer < 4.0f)
                    {
                        banner.Text = "Level Complete!\n";
                        banner.Text += "Adding Speed Bonus:  $" + bonus.Value;
                    }                    
                    else if (timer < 4.5f)
                    {
                        if (!addedSpeedBonus)
                        {
                            income.Value += bonus.Value;
                            addedSpeedBonus = true;
                            // Zeroed after being banked so the on-screen bonus no longer shows the
                            // amount just added.
                            bonus.Value = 0;
                        }                        
                    }
                    else if (timer < 6.0f)
                    {
                        // The accuracy bonus scales the base fee. For example, accuracy 0.8 on a
                        // $250 fee gives $200. It is recomputed when added below, so the shown and
                        // added amounts match.
                        int addedBonus = (int)Math.Round(accuracy * customer.Fee);
                        banner.Text = "Level Complete!\n";
                        banner.Text += "Adding Accuracy Bonus: $" + addedBonus;
                    }                    
                    else if (timer < 6.5f)
                    {
                        if (!addedAccuracyBonus)
                        {
                            int addedBonus = (int)Math.Round(accuracy * customer.Fee);
                            income.Value += addedBonus;
                            addedAccuracyBonus = true;
                        }                                                                        
                    }
                    else
                    {
                        SwitchState(PORTRAIT_STATE);
                    }
                    break;

                case PORTRAIT_STATE:
                    float totalTime = 5.0f;

                    // Zoom out portrait
                    if (timer <= totalTime)
                    {   
                        Rectangle portraitBounds = customer.GetBounds();
                        
                        // The zoom runs linearly from 1 at t=0 to the value that fits the
                        // portrait's height into the viewport at t=5 s. For example, a 1440-high
                        // portrait on a 720 viewport gives scale 0.5, a step of 0.1 per second,
                        // and zoom 0.75 at 2.5 s.
                        float scale = (1.0f * GraphicsDevice.Viewport.Height / portraitBounds.Height);
                        float derivative = (1.0f - scale) / totalTime;
                        zoom = 1.0f - derivative * timer;

                        Point boundsPoint = portraitBounds.Center;
                        Vector2 cameraPosition = camera.Position;

                        // Moves linearly from the camera's resting position to the portrait
                        // centre. camera.Position itself is not changed in Update, so the start
                        // point stays fixed for the whole 5 s.
                        float movementX = (boundsPoint.X - cameraPosition.X) * timer / totalTime;
                        float movementY = (boundsPoint.Y - cameraPosition.Y) * timer / totalTime;

                        position = new Vector2(cameraPosition.X + movementX, cameraPosition.Y + movementY);
                    }
                    else
                    {
                        // In trial mode, past the eighth client and for a gamer allowed to
                        // purchase, the marketplace is shown and the game does not advance.
                        if (level > 7 &&                            
                            Guide.IsTrialMode &&
                            gamer != null && 
                            gamer.Privileges.AllowPurchaseContent)
                        {
                            if (!Guide.IsVisible)
                            {
                                try
                                {
                                    PlayerIndex playerIndex = (PlayerIndex)controllingPlayer;
                                    Guide.ShowMarketplace(playerIndex);
                                }
                                catch (GuideAlreadyVisibleException e)
                                {
                                    Console.WriteLine("GuideAlreadyVisibleException: " + e.StackTrace);
                                }
                            }
                        }
                        else
                        {
                            showButton = true;
                            if (IsNewButtonPress(Buttons.A) ||
                                IsNewKeyPress(Keys.A))
                            {
                                // level is 1-based, so level equal to the array length means the
                                // last client is done.
                                if (level == customers.Length)
                                {
                                    SwitchState(VICTORY_STATE);
                                }
                                else
                                {
                                    AdvanceLevel();
                                    SwitchState(CONTRACT_STATE);
                                }
                            }
                        }
                    }
                    base.Update(gameTime);
                    return;

                // User can decide to end game, and will follow through here
                case VICTORY_STATE:
                    if (IsNewButtonPress(Buttons.A) ||
                        IsNewKeyPress(Keys.A))
                    {
                        SwitchState(QUIT_STATE);
                    }
                    base.Update(gameTime);
                    return;

                case QUIT_STATE:
                    if (timer > 4.0f)
                    {
                        this.Exit();
                    }
                    base.Update(gameTime);
                    return;

                case SETTINGS_STATE:
                    settings.HandleInput(gameTime, input, controllingPlayer);

                    if (IsNewButtonPress(Buttons.B) ||
                        IsNewKeyPress(Keys.B))
                    {
                        ReverseState();
                    }
                    base.Update(gameTime);
                    return;

                case HELP_STATE:
                    if (IsNewButtonPress(Buttons.B) ||
                        IsNewKeyPress(Keys.B))
                    {
                        ReverseState();
                    }
                    base.Update(gameTime);
                    return;

                case HIGHSCORE_STATE:
                    if (IsNewButtonPress(Buttons.B) ||
                        IsNewKeyPress(Keys.B))
                    {
                        ReverseState();
                    }
                    base.Update(gameTime);
                    return;

                default:
                    Console.WriteLine("ERROR: state is not set!");
                    break;
            }

            // Pause if loosing focus, losing storage/signed-in
            if (Guide.IsVisible ||
                !IsActive)
            {
                isPaused = true;                
            }

            // Update based on whether game is paused
            if (isPaused)
            {
                base.Update(gameTime);
            }
            else
            {                
                // Update logic of each weapon
                if (!isAttacking)
                {
                    ProcessInput();
                }
                else
                {
                    MoveWeapon(gameTime);
                }
                    
                // The perimeter is checked both before and after the cooties move, so the weapon
                // step and the cootie step each start from positions inside the boundary.
                CheckPerimeter(gameTime);

                // Update logic of each cootie
                UpdateCooties(gameTime);

                CheckPerimeter(gameTime);
                CheckCollisions(gameTime);
                bonus.Update(gameTime);

                base.Update(gameTime);
            }
        }

        /// <summary>
        /// Update logic of each cootie and discards dead ones
        /// </summary>
        /// <param name="gameTime"></param>
        private void UpdateCooties(GameTime gameTime)
        {            
            // Discard dead cooties
            for (int i = cooties.Count - 1; i >= 0; i--)
            {
                if (cooties[i].Dead)
                {                    
                    cooties.Remove(cooties[i]);                    
                    counter.Value = cooties.Count;
                }
            }

            foreach (Cootie cootie in cooties)
            {
                // Update individual cootie logic
                cootie.Travel(gameTime);
                cootie.Jitter();
                cootie.Update(gameTime);
            }
        }

        private void CheckPerimeter(GameTime gameTime)
        {
            foreach (Cootie cootie in cooties)
            {
                // A cootie outside the perimeter is marked dead and removed on the next
                // UpdateCooties pass.
                if (!customer.Perimeter.Contains(cootie.Position))
                {
                    Console.WriteLine("WARNING: Cootie is on the loose! " + cootie);
                    cootie.Dead = true;
                }
                else
                {

                    Vector2 beginPt;
                    Vector2 endPt = customer.Perimeter.Points[0];
                    // Runs i from 1 through Length inclusive, and the modulo on the next line
                    // wraps the last index back to 0. With four points this tests segments 0-1,
                    // 1-2, 2-3 and 3-0, so the closing edge of the perimeter is checked too.
                    for (int i = 1; i <= customer.Perimeter.Points.Length; i++)
                    {
                        beginPt = endPt;
                        endPt = customer.Perimeter.Points[i % customer.Perimeter.Points.Length];

                        if (IsProjectedOnSegment(cootie.Position, beginPt, endPt))
                        {
                            Rectangle bounds = cootie.GetBounds();
                            float distance = GetDistanceToSegment(cootie.Position, beginPt, endPt);
                            // Reverse velocity vector of cootie; a crushed cootie has none to be
                            // pushed off with, so it stays where it is.

                            if (Math.Abs(distance) < (bounds.Height * 0.5f) && cootie.Health > 0)
                            {
                                Vector2 normal = GetNormalForSegment(beginPt, endPt);
                                cootie.Velocity = Vector2.Reflect(cootie.Velocity, normal);
                                // Undo instance of "overlap"
                                while (Math.Abs(distance) < (bounds.Height * 0.5f))
                                {
                                    cootie.Position += cootie.Velocity * (float)gameTime.ElapsedGameTime.TotalSeconds;
                                    distance = GetDistanceToSegment(cootie.Position, beginPt, endPt);
                                }
                            }                                 
                        }                        
                    }                    
                }      
            }            
        }

        /// <summary>
        /// Circular collision detection between cooties
        /// </summary>
        /// <param name="gameTime"></param>
        private void CheckCollisions(GameTime gameTime)
        {
            for (int i = 0; i < cooties.Count; i++)
            {
                Rectangle bounds = cooties[i].GetBounds();

                for (int j = i + 1; j < cooties.Count; j++)
                {
                    // Calculate the difference in position
                    Vector2 difference = cooties[i].Position - cooties[j].Position;

                    // Check if collide
                    // NOTE:  currently uses "rectangle" collision since Viewport is not scaled to full screen,
                    // when scaled, and AA collision detection using width should be changed to Height (since same)
                    if (Math.Abs(difference.Length()) < (bounds.Width * 0.75f) ||
                        Math.Abs(difference.Length()) < (bounds.Height * 0.75f))
                    {
                        // Reverse velocity vector of each colliding cootie

                        difference = Vector2.Normalize(difference);

                        // Each cootie reflects off the line between centres. The second call uses
                        // the opposite normal. Stepping both one frame apart reduces the overlap.
                        cooties[i].Velocity = Vector2.Reflect(cooties[i].Velocity, difference);
                        cooties[j].Velocity = Vector2.Reflect(cooties[j].Velocity, Vector2.Negate(difference));
                        
                        // Undo instance of "overlap"
                        cooties[i].Position += cooties[i].Velocity * (float)gameTime.ElapsedGameTime.TotalSeconds;
                        cooties[j].Position += cooties[j].Velocity * (float)gameTime.ElapsedGameTime.TotalSeconds;
                    }
                }
            }
        }

        /// <summary>
        /// Check current state of weapon, else sets weapon to "attack" state if
        /// not already attacking
        /// </summary>
        private void Attack()
        {
            // Avoid "attack"-ception
            if (isAttacking)
                return;

            // Avoid mid-position attacks
            if (!qtip.IsReady())
                return;

            // Enable attack states
            isAttacking = true;
            qtip.Attack();
        }

        /// <summary>
        /// Move weapon between ready state, "attacking" cootie,
        /// or "recoil back" ready position;
        /// also takes player input into account, rumbles controller
        /// when collides with cootie
        /// </summary>
        /// <param name="gameTime"></param>
        private void MoveWeapon(GameTime gameTime)
        {
            // No attack, no move weapon!
            if (!isAttacking)
                return;
           
            /*** Begin attack!!! ***/
            // Calculate x- and y- coordinates of difference between qtip tip
            // and target, and between the qtip shadow and target
            Vector2 difference = Vector2.Zero;
            Vector2 shadowDifference = Vector2.Zero;

            // Attack!  Stab, delay, then recoil...
            if (qtip.IsAttacking())
            {
                difference = reticule.Position - qtip.Position;
                shadowDifference = reticule.Position - qtip.ShadowPosition;

                // If near-by enough, assume hit...
                if ((difference.Length() <= 5.0f) ||
                    (difference.X > 0 && difference.Y > 0))
                {                    
                    CheckHit(gameTime);

                    // Move to just a bit outside the boundary
                    qtip.Position = reticule.Position + Vector2.One;
                    qtip.Recoil();
                    return;
                }
            }
            
            // Recoiling from attack!  Draw back, return...
            if (qtip.IsRecoiling())
            {
                difference = qtip.Position - reticule.Position;
                shadowDifference = qtip.ShadowPosition - reticule.Position;

                // Reset if back in original position
                if (difference.Length() >= Qtip.READY_POSITION.Length())
                {
                    isAttacking = false;
                    qtip.Ready();
                    return;
                }
            }

            // Get direction by using normalization of the two vectors
            difference = Vector2.Normalize(difference);

            // Then, scale off the velocity of the weapon
            difference *= qtip.Velocity;
            difference *= attackSpeedMult;

            // Update qtip position
            qtip.Position += difference * (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Update qtip shadow position
            shadowDifference = Vector2.Normalize(shadowDifference);
            shadowDifference *= qtip.ShadowVelocity;            
            qtip.ShadowPosition += shadowDifference * (float)gameTime.ElapsedGameTime.TotalSeconds;            
        }

        /// <summary>
        /// Calculate hit based on proximity of weapon and target,
        /// also determines if a cootie was killed (which is then discarded)
        /// </summary>
        private void CheckHit(GameTime gameTime)
        {
            // Loop through all cooties to see if any have been killed
            foreach (Cootie cootie in cooties)
            {                
                Rectangle cootieBounds = cootie.GetBounds();
                Vector2 difference = cootie.Position - reticule.Position;

                // First level cootie spot hit!                
                if (Math.Abs(difference.Length()) < (cootieBounds.Width * 0.4f) ||
                    Math.Abs(difference.Length()) < (cootieBounds.Height * 0.4f))
                {
                    if (cootie.Health > 0)
                    {
                        cootie.Damage(100);
                        squishSound.Play();
                        hits++;
                    }

                    // Returns on the first cootie in list order whose ring contains the jab. If
                    // that cootie has no health left, the jab counts as neither a hit nor a miss.
                    return;
                }

                // Second level cootie spot hit!
                if (Math.Abs(difference.Length()) < (cootieBounds.Width * 0.6f) ||
                    Math.Abs(difference.Length()) < (cootieBounds.Height * 0.6f))
                {
                    if (cootie.Health > 0)
                    {
                        cootie.Damage(50);
                        squishSound.Play();                        
                        hits++;
                    }

                    return;
                }

                // Third level cootie spot hit!
                if (Math.Abs(difference.Length()) < (cootieBounds.Width * 0.8f) ||
                    Math.Abs(difference.Length()) < (cootieBounds.Height * 0.8f))
                {
                    if (cootie.Health > 0)
                    {
                        cootie.Damage(25);
                        squishSound.Play();                        
                        hits++;
                    }

                    return;
                }
            }
            // If not hit any cootie
            thumpSound.Play();
            misses++;
            
            // Bruise patient if the miss landed on an unbruised area
            if (IsBruising(reticule.Position))
            {
                bruises.Add(reticule.Position);
            }
        }

        #region State Implementation
        /// <summary>
        /// Move weapon and reticule based on keypad / mouse input
        /// </summary>
        private void ProcessInput()
        {
            // Get the position on the screen of the player
            Matrix viewMatrix = camera.GetTransformationMatrix(GraphicsDevice);
            Vector2 transformedPosition = Vector2.Transform(reticule.Position, viewMatrix);

            if (currentKeyboardState.IsKeyDown(Keys.A))
            {
                camera.MoveX(-movementSpeed);
            }
            if (currentKeyboardState.IsKeyDown(Keys.D))
            {
                camera.MoveX(movementSpeed);
            }
            if (currentKeyboardState.IsKeyDown(Keys.W))
            {
                camera.MoveY(-movementSpeed);
            }
            if (currentKeyboardState.IsKeyDown(Keys.S))
            {
                camera.MoveY(movementSpeed);
            }

            camera.MoveX(currentGamePadState.ThumbSticks.Right.X * movementSpeed);
            // Thumbstick Y is positive upward while world Y grows downward, hence the negated
            // speed.
            camera.MoveY(currentGamePadState.ThumbSticks.Right.Y * -movementSpeed);

            // Now update the reticules position if camera is moving
            // Get the matrix from the camera (allows us to adjust viewport based
            // on where the player is
            Matrix invertMatrix = Matrix.Invert(camera.GetTransformationMatrix(GraphicsDevice));
            // When only the camera moves, this keeps the reticule at the same screen spot by
            // mapping its old screen position back through the new inverse view matrix.
            if (IsCameraMoving() && !IsReticuleMoving())
            {
                Vector2 transformed = Vector2.Transform(transformedPosition, invertMatrix);
                reticule.Position = transformed;
            }

            if (currentKeyboardState.IsKeyDown(Keys.Left))
            {
                reticule.MoveX(-movementSpeed);
            }
            if (currentKeyboardState.IsKeyDown(Keys.Right))
            {
                reticule.MoveX(movementSpeed);
            }
            if (currentKeyboardState.IsKeyDown(Keys.Up))
            {
                reticule.MoveY(-movementSpeed);
            }
            if (currentKeyboardState.IsKeyDown(Keys.Down))
            {
                reticule.MoveY(movementSpeed);
            }

            reticule.MoveX(currentGamePadState.ThumbSticks.Left.X * movementSpeed);
            reticule.MoveY(currentGamePadState.ThumbSticks.Left.Y * -movementSpeed);
            
            // Now correct for screen position adjustments
            viewMatrix = camera.GetTransformationMatrix(GraphicsDevice);
            transformedPosition = Vector2.Transform(reticule.Position, viewMatrix);

            // Keeps the reticule between 20% and 80% of the viewport on each axis, which is 256 to
            // 1024 across a 1280-wide view. Pushing against an edge scrolls the camera instead,
            // using the same input that moved the reticule.
            if (transformedPosition.X < GraphicsDevice.Viewport.Width * 0.2f)
            {
                transformedPosition.X = GraphicsDevice.Viewport.Width * 0.2f;
                if (currentKeyboardState.IsKeyDown(Keys.Left))
                    camera.MoveX(-movementSpeed);
                else if (currentGamePadState.ThumbSticks.Left.Length() > 0)
                    camera.MoveX(currentGamePadState.ThumbSticks.Left.X * movementSpeed);
            }

            if (transformedPosition.X > GraphicsDevice.Viewport.Width * 0.8f)
            {
                transformedPosition.X = GraphicsDevice.Viewport.Width * 0.8f;
                if (currentKeyboardState.IsKeyDown(Keys.Right))
                    camera.MoveX(movementSpeed);
                else if (currentGamePadState.ThumbSticks.Left.Length() > 0)
                    camera.MoveX(currentGamePadState.ThumbSticks.Left.X * movementSpeed);
            }

            if (transformedPosition.Y < GraphicsDevice.Viewport.Height * 0.2f)
            {
                transformedPosition.Y = GraphicsDevice.Viewport.Height * 0.2f;
                if (currentKeyboardState.IsKeyDown(Keys.Up))
                    camera.MoveY(-movementSpeed);
                else if (currentGamePadState.ThumbSticks.Left.Length() > 0)
                    camera.MoveY(currentGamePadState.ThumbSticks.Left.Y * -movementSpeed);
            }

            if (transformedPosition.Y > GraphicsDevice.Viewport.Height * 0.8f)
            {
                transformedPosition.Y = GraphicsDevice.Viewport.Height * 0.8f;
                if (currentKeyboardState.IsKeyDown(Keys.Down))
                    camera.MoveY(movementSpeed);
                else if (currentGamePadState.ThumbSticks.Left.Length() > 0)
                    camera.MoveY(currentGamePadState.ThumbSticks.Left.Y * -movementSpeed);
            }

            invertMatrix = Matrix.Invert(camera.GetTransformationMatrix(GraphicsDevice));
            reticule.Position = Vector2.Transform(transformedPosition, invertMatrix);

            // Check for attack input
            if (currentKeyboardState.IsKeyDown(Keys.Space) ||
                currentGamePadState.Triggers.Right > 0.8f)
            {                
                // Attack refuses to start while a jab is running or the swab is not ready.
                if (!isAttacking)
                    Attack();
            }            
        }

        /// <summary>
        /// Determines if player has pressed a specific button,
        /// must have a valid/active controller
        /// </summary>
        /// <param name="button"></param>
        /// <returns></returns>
        public bool IsNewButtonPress(Buttons button)
        {
            // Pad presses count only for the controlling player's pad. The keyboard works with any
            // pad or none.
            if (controllingPlayer != null && currentGamePadState.IsConnected)
            {
                return (currentGamePadState.IsButtonDown(button) &&
                    lastGamePadState.IsButtonUp(button));
            }
            else
                return false;
        }

        /// <summary>
        /// Determines if player has pressed a specific keyboard key,
        /// also used for "fallback" controls if no active controller
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool IsNewKeyPress(Keys key)
        {
            if (currentKeyboardState.IsKeyDown(key) &&
                    lastKeyboardState.IsKeyUp(key))
                return true;
            else
                return false;
        }
        
        /// <summary>
        /// Determines if camera is moving given state of
        /// keyboard or controller
        /// </summary>
        /// <returns></returns>
        public bool IsCameraMoving()
        {
            if (currentKeyboardState.IsKeyDown(Keys.A) ||
                currentKeyboardState.IsKeyDown(Keys.D) ||
                currentKeyboardState.IsKeyDown(Keys.W) ||
                currentKeyboardState.IsKeyDown(Keys.S))
                return true;
            else if (currentGamePadState.ThumbSticks.Right.Length() > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Determines if reticule is moving given state of
        /// keyboard or controller
        /// </summary>
        /// <returns></returns>
        public bool IsReticuleMoving()
        {
            if (currentKeyboardState.IsKeyDown(Keys.Left) ||
                currentKeyboardState.IsKeyDown(Keys.Right) ||
                currentKeyboardState.IsKeyDown(Keys.Up) ||
                currentKeyboardState.IsKeyDown(Keys.Down))
                return true;
            else if (currentGamePadState.ThumbSticks.Left.Length() > 0)
                return true;
            else
                return false;
        }
        #endregion

        #region Accessors
        /// <summary>
        /// Returns current game state
        /// </summary>
        public int State
        {
            get { return state; }
        }

        /// <summary>
        /// Returns current level
        /// </summary>
        public int Level
        {
            get { return level; }
        }

        /// <summary>
        /// Resets state and timer, and performs various
        /// cleanup tasks based on new state (if necessary)
        /// </summary>
        /// <param name="newState"></param>
        public void SwitchState(int newState)
        {
            if (newState == INTRO_STATE ||
                newState == CONTRACT_STATE ||
                newState == CUSTOMER_STATE ||
                newState == SCORE_STATE ||
                newState == PORTRAIT_STATE ||
                newState == VICTORY_STATE)
            {
                // Gameplay states wipe the history so ReverseState from a later menu cannot step
                // back into a finished level or score screen.
                stateStack.Clear();
            }
            stateStack.Add(newState);

            state = newState;
            timer = 0;
            // Every state switch starts paused with the timer at zero. The timed states, score and
            // portrait, and the quit delay depend on that zeroed timer.
            isPaused = true;
            showBanner = false;
            showButton = false;

            switch (state)
            {
                // Reset all level based variables when returning
                // to the start screen
                case START_STATE:
                    level = 0;                    
                    hits = 0;
                    misses = 0;
                    accuracy = 1.0;
                    zoom = 1.0f;
                    break;
                case CONTRACT_STATE:
                    showBanner = true;
                    banner.Text = "This person has cooties!\n";                    
                    banner.Text += "Crush the cooties!\n";                    
                    banner.Text += "Base Fee:  $" + customer.Fee + "  Speed Bonus:  $" + customer.Bonus;
                    banner.Position = new Vector2(GraphicsDevice.Viewport.Width * 0.5f, GraphicsDevice.Viewport.Height * 0.4f);                    
                    break;
                case SCORE_STATE:
                    showBanner = true;                    
                    banner.Text = "Level Complete!";
                    banner.Position = new Vector2(GraphicsDevice.Viewport.Width * 0.5f, GraphicsDevice.Viewport.Height * 0.45f);
                    break;
                case VICTORY_STATE:
                    showBanner = true;

                    banner.Text = "You earned: " + income.Text + "\n";

                    string gamertag = "Anonymous";
                    if (gamer != null)
                    {
                        gamertag = gamer.Gamertag;
                    }
                    // Only a score that enters the top five is written to storage. Otherwise
                    // nothing is saved.
                    if (AddHighScore(new HighScore(gamertag, income.Value, level)))
                    {
                        banner.Text += "You achieved a new high score!";

                        // Save new high scores (if found)
                        SaveData();
                    }
                    banner.Position = new Vector2(GraphicsDevice.Viewport.Width * 0.5f, GraphicsDevice.Viewport.Height * 0.5f);
                    break;
            }
        }

        /// <summary>
        /// Switches state back to last stored state (if not empty),
        /// used to reverse state;
        /// does NOT have any "cleanup" associate with SwitchState(), be careful!
        /// </summary>
        public void ReverseState()
        {
            // Always keeps at least one entry, so the state is never taken from an empty stack.
            if (stateStack.Count > 1)
            {
                stateStack.RemoveAt(stateStack.Count - 1);
                state = stateStack[stateStack.Count - 1];
            }
        }

        /// <summary>
        /// Moves on to the next customer, copying its cooties, bounds
        /// and zones, centering the view on it and unloading the
        /// previous customer
        /// </summary>
        private void AdvanceLevel()
        {
            this.customer = null;            
            level++;

            // level is 1-based, so level n uses customers[n - 1].
            this.customer = customers[level - 1];
            this.customer.Initialize(this);            
            this.cooties = customer.GetCopyCooties();
            this.bounds = customer.Bounds;
            this.zones = customer.Zones;

            this.bonus.Value = customer.Bonus;
            this.counter.Value = cooties.Count;

            this.camera.Position = customer.CenterPoint;
            this.reticule.Position = customer.CenterPoint;
            this.bruises = new List<Vector2>();

            // From the second client on, each level adds 0.1 to movement speed and 0.01 to attack
            // speed. By level 5 that is 6.4 and 1.04. The customer just left, at index level - 2,
            // is unloaded.
            if (level > 1)
            {
                movementSpeed += 0.1f;
                attackSpeedMult += 0.01f;                
                customers[level - 2].UnloadContent();
            }

            hits = misses = 0;
            timer = 0;
            isPaused = true;
        }

        /// <summary>
        /// Returns angle between vectors as scalar in radians
        /// </summary>
        public double GetAngleBetween(Vector2 v1, Vector2 v2)
        {
            // Acos returns 0 to π, regardless of which side v2 lies.
            return Math.Acos(Vector2.Dot(v1, v2) / (v1.Length() * v2.Length()));
        }

        /// <summary>
        /// Returns angle between vectors as scalar in radians
        /// without needing to normalize
        /// </summary>
        public double GetAngleBetween2(Vector2 v1, Vector2 v2)
        {            
            // The plain difference of two Atan2 values is not wrapped, so the result lies between
            // -2π and 2π.
            return (Math.Atan2(v2.Y, v2.X) - Math.Atan2(v1.Y, v1.X));
        }

        /// <summary>
        /// Takes in 3 positions consisting of the position vector of a point,
        /// and two other vectors representing first and second coordinate of
        /// the line segment to be tested; if projection does not overlap line
        /// segment, then return false, else returns true
        /// </summary>
        /// <param name="p">position vector of given point</param>
        /// <param name="beginPt">beginning point of line segment to be tested</param>
        /// <param name="endPt">ending point of line segment to be tested</param>
        /// <returns></returns>
        public bool IsProjectedOnSegment(Vector2 p, Vector2 beginPt, Vector2 endPt)
        {
            Vector2 a = beginPt;
            Vector2 b = endPt;

            // Projection factor t = (p-a)·(b-a) / |b-a|². For a=(0,0), b=(10,0), p=(5,3): t = 0.5,
            // which lies on the segment.
            float len2 = Vector2.DistanceSquared(a, b);

            // Segment is a point, so return false
            if (len2 == 0.0f)
                return false;

            // Calculate projection fraction between lines
            float projectProportion = Vector2.Dot((p - a), (b - a)) / len2;

            // Before the 'start' of the segment?
            if (projectProportion < 0f)
                return false;

            // Beyond the 'end' of the segment?
            if (projectProportion > 1f)
                return false;

            // Projection does line overlap
            return true;
        }

        /// <summary>
        /// Takes in 3 positions consisting of the position vector of a point,
        /// and two other vectors representing first and second coordinate of
        /// the line segment to be tested; returns the vector distance between
        /// the given point and the point's projection onto the line segment
        /// </summary>
        /// <param name="p">position vector of given point</param>
        /// <param name="beginPt">beginning point of line segment to be tested</param>
        /// <param name="endPt">ending point of line segment to be tested</param>
        /// <returns></returns>
        public float GetDistanceToSegment(Vector2 p, Vector2 beginPt, Vector2 endPt)
        {
            Vector2 a = beginPt;
            Vector2 b = endPt;

            float len2 = Vector2.DistanceSquared(a, b);

            //  Segment is a point, so distance is the position of a or b
            if (len2 == 0.0f)
                return Vector2.Distance(p, a);

            // Calculate projection fraction between lines
            float projectProportion = Vector2.Dot((p - a), (b - a)) / len2;

            // Before the 'start' of the segment?
            if (projectProportion < 0f)
                return Vector2.Distance(p, a);

            // Beyond the 'end' of the segment?
            if (projectProportion > 1f)
                return Vector2.Distance(p, b);

            // Else, return distance between point and projection point
            Vector2 projectPt = a + projectProportion * (b - a);
            return Vector2.Distance(p, projectPt);
        }

        /// <summary>
        /// Takes in line segment as parameter, and returns the vector that
        /// is perpendicular to that given line, else returns zero vector
        /// </summary>
        /// <param name="beginPt">beginning point of line segment to be tested</param>
        /// <param name="endPt">ending point of line segment to be tested</param>
        /// <returns></returns>
        public Vector2 GetNormalForSegment(Vector2 beginPt, Vector2 endPt)
        {
            Vector2 diff = (endPt - beginPt);

            // Rotating the segment 90° about Z gives a perpendicular of unit length after
            // normalizing. (10,0) becomes (0,1).
            Matrix rot = Matrix.CreateRotationZ(MathHelper.PiOver2);

            // Rotate the normal
            Vector2 normal = Vector2.Transform(diff, rot);
            normal.Normalize();

            return normal;
        }

        /// <summary>
        /// Checks if current position of the reticule is on the customer's unbruised area
        /// </summary>
        /// <param name="p">Gamer's current position</param>
        /// <returns></returns>
        private bool IsBruising(Vector2 p)
        {
            // Check if reticle is over the part of the patient
            if (!customer.Perimeter.Contains(p))
                return false;

            // Check if reticle is over the part of the bruised part of the patient
            if (zones != null)
            {
                foreach (Polygon region in zones)
                {
                    if (region.Contains(p))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Adds a new high score to the list, removing the
        /// lowest score if list has already reached max of 5;
        /// sorts list as well
        /// </summary>
        /// <param name="score"></param>
        /// <returns></returns>
        public bool AddHighScore(HighScore score)
        {
            bool newHighScore = false;

            // Below five entries any score is accepted. Once full, the lowest is replaced only by
            // a strictly higher score, so a tie does not enter.
            if (highScores.Count < 5)
            {
                highScores.Add(score);
                newHighScore = true;
            }
            else
            {
                // Sort using compare class
                highScores.Sort(HighScore.SORT_ASC);

                if (score.Score > highScores[0].Score)
                {
                    highScores.RemoveAt(0);
                    highScores.Add(score);
                    newHighScore = true;
                }
            }

            // Sort using compare class
            highScores.Sort(HighScore.SORT_DSC);

            return newHighScore;
        }
        #endregion

        /// <summary>
        /// Begin drawing
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);
            
            switch (state)
            {
                case START_STATE:
                    spriteBatch.Begin();

                    // Draw start screen aka loading screen?
                    spriteBatch.Draw(startTexture, new Rectangle(0, 0,
                        GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height),
                        Color.White);
                    drawMessage("Press Start");
                    drawDebugMessage(); // Public for debugging...

                    spriteBatch.End();
                    base.Draw(gameTime);
                    return;

                case MENU_STATE:
                    spriteBatch.Begin();

                    // Draw menu screen
                    spriteBatch.Draw(menuTexture, new Rectangle(0, 0,
                        GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height),
                        Color.White);
                        
                    menu.Draw(spriteBatch);
                    drawDebugMessage(); // Public for debugging...

                    spriteBatch.End();
                    base.Draw(gameTime);
                    return;

                case INTRO_STATE:
                    spriteBatch.Begin();

                    // Draw introduction
                    spriteBatch.Draw(introTexture, new Rectangle(0, 0,
                        GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height),
                        Color.White);
                    drawButtonA("Continue");                    
                    drawDebugMessage(); // Public for debugging...
                    
                    spriteBatch.End();
                    base.Draw(gameTime);
                    return;

                case CONTRACT_STATE:
                    // Left blank here, continues to 
                    // draw customer screen below
                    break;

                case CUSTOMER_STATE:
                    // Left blank here, continues to 
                    // draw cooties screen below
                    break;

                case SCORE_STATE:                    
                    // Left blank here, continues to
                    // draw cooties screen below
                    break;
                    
                case PORTRAIT_STATE:
                    // Set zoom
                    float origZoom = camera.Zoom;
                    Vector2 origPosition = camera.Position;
                    camera.Zoom = zoom;
                    camera.Position = position;

                    // Stop bed...
                    spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, camera.GetTransformationMatrix(GraphicsDevice));

                    // Draw patient and bruises first
                    customer.Draw(spriteBatch);
                        
                    // Draw all bruises
                    foreach (Vector2 bruise in bruises)
                    {
                        Texture2D texture = customer.GetBruiseTexture();
                        // Halving the texture size with >> 1 centres the bruise on its point. A
                        // 32-pixel bruise at (100,100) is drawn from (84,84).
                        int xo = (int)(bruise.X - (texture.Width >> 1));
                        int yo = (int)(bruise.Y - (texture.Height >> 1));
                        Rectangle rect = new Rectangle(xo, yo, texture.Width, texture.Height);
                        spriteBatch.Draw(texture, rect, Color.White);                            
                    }

                    spriteBatch.End();

                    // Restore zoom
                    camera.Zoom = origZoom;
                    camera.Position = origPosition;
                    
                    // Move forward...
                    spriteBatch.Begin();

                    // Display data pertaining to level
                    if (showButton)
                    {
                        if (level == customers.Length)
                            drawButtonA("Continue");
                        else
                            drawButtonA("Next Client");                                        
                    }

                    income.Draw(spriteBatch);
                    bonus.Draw(spriteBatch);

                    spriteBatch.End();
                    base.Draw(gameTime);

                    return;

                case VICTORY_STATE:
                    spriteBatch.Begin();

                    spriteBatch.Draw(victoryTexture, new Rectangle(0, 0,
                        GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height),
                        Color.White);
                    banner.Draw(spriteBatch);
                    drawButtonA("Continue");

                    spriteBatch.End();
                    base.Draw(gameTime);
                    return;

                case QUIT_STATE:
                    spriteBatch.Begin();

                    spriteBatch.Draw(quitTexture, new Rectangle(0, 0,
                        GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height),
                        Color.White);

                    spriteBatch.End();
                    base.Draw(gameTime);
                    return;

                case SETTINGS_STATE:
                    spriteBatch.Begin();

                    spriteBatch.Draw(menuTexture, new Rectangle(0, 0,
                        GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height),
                        Color.White);

                    settings.Draw(spriteBatch);

                    drawButtonB("Return");

                    spriteBatch.End();
                    base.Draw(gameTime);
                    return;

                case HELP_STATE:
                    spriteBatch.Begin();

                    spriteBatch.Draw(helpTexture, new Rectangle(0, 0,
                        GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height),
                        Color.White);

                    drawButtonB("Return");

                    spriteBatch.End();
                    base.Draw(gameTime);
                    return;

                case HIGHSCORE_STATE:
                    spriteBatch.Begin();

                    spriteBatch.Draw(highscoreTexture, new Rectangle(0, 0,
                        GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height),
                        Color.White);

                    drawHighScores();
                    drawButtonB ("Return");                    
                    
                    spriteBatch.End();
                    base.Draw(gameTime);
                    return;
            }

            /*** CUSTOMER_STATE will continue bellow ***/

            // Begin coordinate system of game world, plus include transformation for scaling & positioning
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, camera.GetTransformationMatrix(GraphicsDevice));

            // Draw patient and bruises first
            customer.Draw(spriteBatch);
                        
            // Draw all bruises
            foreach (Vector2 bruise in bruises)
            {
                Texture2D texture = customer.GetBruiseTexture();
                int xo = (int)(bruise.X - (texture.Width >> 1));
                int yo = (int)(bruise.Y - (texture.Height >> 1));
                Rectangle rect = new Rectangle(xo, yo, texture.Width, texture.Height);
                spriteBatch.Draw(texture, rect, Color.White);                            
            }

            // Draw all cooties
            foreach (Cootie cootie in cooties)
            {
                cootie.Draw(spriteBatch);
            }
                                    
            // Draw rest of weapon, reticle
            qtip.Draw(spriteBatch);           
            reticule.Draw(spriteBatch);
                                            
            spriteBatch.End();

            // Draw cootie's "shadows"
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState_Subtractive);

            qtip.DrawShadow(spriteBatch);

            spriteBatch.End();

             // Begin optional game GUI (menu, etc)
            spriteBatch.Begin();

            if (showBanner)
                banner.Draw(spriteBatch);

            if (state == CONTRACT_STATE)
            {
                drawButtonA("Start");
            }
            else if (state == CUSTOMER_STATE)
            {
                if (isPaused)
                {
                    drawButtonY("Menu");
                    drawButtonB("Resume");
                }
            }

            income.Draw(spriteBatch);
            bonus.Draw(spriteBatch);
            counter.Draw(spriteBatch);

            drawDebugMessage(); // Public for debugging...

            spriteBatch.End();
            base.Draw(gameTime);
        }        

        /// <summary>
        /// Method to quickly display 'debug' string on upper-left area of screen
        /// </summary>
        private void drawDebugMessage()
        {
            Vector2 position = new Vector2(GraphicsDevice.Viewport.Width * 0.25f, GraphicsDevice.Viewport.Height * 0.25f);
            spriteBatch.DrawString(labelFont, debugText, position, Color.Black);
        }        

        /// <summary>
        /// Method to quicky draw any string with a shadow on the lower-right of screen,
        /// used to draw pause or gameover messages
        /// </summary>
        /// <param name="text">string to be drawn</param>
        private void drawMessage(string text)
        {
            Vector2 position = new Vector2(GraphicsDevice.Viewport.Width * 0.60f, GraphicsDevice.Viewport.Height * 0.75f);
            Vector2 shadowPosition = position + new Vector2(2, 2);

            spriteBatch.DrawString(bannerFont, text, shadowPosition, Color.Black);
            spriteBatch.DrawString(bannerFont, text, position, Color.AntiqueWhite);
        }

        /// <summary>
        /// Method to simulate 'A' button on lower-right corner of screen
        /// </summary>
        /// <param name="text">String to be drawn next to button</param>
        private void drawButtonA(string text)
        {
            Rectangle titleSafeArea = GraphicsDevice.Viewport.TitleSafeArea;
            Rectangle buttonA = new Rectangle((int)(GraphicsDevice.Viewport.Width * 0.6f), 
                titleSafeArea.Bottom - 72, buttonSize, buttonSize);
            // Centres the text on the 36-pixel button. Text 24 high sits 6 pixels below the
            // button's top, 7 pixels right of it.
            Vector2 position = new Vector2(buttonA.Right + 7, buttonA.Top +
                (buttonSize - (bannerFont.MeasureString(text)).Y) / 2);
            Vector2 shadowPosition = position + new Vector2(2, 2);

            spriteBatch.Draw(buttonATexture, buttonA, Color.White);
            spriteBatch.DrawString(bannerFont, text, shadowPosition, Color.Black);
            spriteBatch.DrawString(bannerFont, text, position, Color.AntiqueWhite);
        }

        /// <summary>
        /// Method to simulate 'B' button on lower-right corner of screen
        /// </summary>
        /// <param name="text">String to be drawn next to button</param>
        private void drawButtonB(string text)
        {
            Rectangle titleSafeArea = GraphicsDevice.Viewport.TitleSafeArea;
            Rectangle buttonB = new Rectangle((int)(GraphicsDevice.Viewport.Width * 0.6f),
                titleSafeArea.Bottom - 72, buttonSize, buttonSize);
            Vector2 position = new Vector2(buttonB.Right + 7, buttonB.Top +
                (buttonSize - (bannerFont.MeasureString(text)).Y) / 2);
            Vector2 shadowPosition = position + new Vector2(2, 2);            

            spriteBatch.Draw(buttonBTexture, buttonB, Color.White);
            spriteBatch.DrawString(bannerFont, text, shadowPosition, Color.Black);
            spriteBatch.DrawString(bannerFont, text, position, Color.AntiqueWhite);            
        }

        /// <summary>
        /// Method to simulate 'X' button on lower-left corner of screen
        /// </summary>
        /// <param name="text">String to be drawn next to button</param>
        private void drawButtonX(string text)
        {
            Rectangle titleSafeArea = GraphicsDevice.Viewport.TitleSafeArea;
            Rectangle buttonX = new Rectangle((int)(GraphicsDevice.Viewport.Width * 0.2f),
                titleSafeArea.Bottom - 72, buttonSize, buttonSize);
            Vector2 position = new Vector2(buttonX.Right + 7, buttonX.Top + 
                (buttonSize - (bannerFont.MeasureString(text)).Y) / 2);
            Vector2 shadowPosition = position + new Vector2(2, 2);            

            spriteBatch.Draw(buttonXTexture, buttonX, Color.White);
            spriteBatch.DrawString(bannerFont, text, shadowPosition, Color.Black);
            spriteBatch.DrawString(bannerFont, text, position, Color.AntiqueWhite);            
        }

        /// <summary>
        /// Method to simulate 'Y' button on lower-left corner of screen
        /// </summary>
        /// <param name="text">String to be drawn next to button</param>
        private void drawButtonY(string text)
        {
            Rectangle titleSafeArea = GraphicsDevice.Viewport.TitleSafeArea;
            Rectangle buttonY = new Rectangle((int)(GraphicsDevice.Viewport.Width * 0.2f),
                titleSafeArea.Bottom - 72, buttonSize, buttonSize);
            Vector2 position = new Vector2(buttonY.Right + 7, buttonY.Top +
                (buttonSize - (bannerFont.MeasureString(text)).Y) / 2);
            Vector2 shadowPosition = position + new Vector2(2, 2);

            spriteBatch.Draw(buttonYTexture, buttonY, Color.White);
            spriteBatch.DrawString(bannerFont, text, shadowPosition, Color.Black);
            spriteBatch.DrawString(bannerFont, text, position, Color.AntiqueWhite);
        }

        /// <summary>
        /// Method to display scores and respective gamertags when viewing high scores
        /// </summary>
        private void drawHighScores()
        {
            CultureInfo usa = new CultureInfo("en-US");         
            Vector2 position = Vector2.One;            

            // Find max gamertag width, score string, and level string
            float maxGamertag = 0;
            float maxScore = 0;
            float maxLevel = 0;
            float totalHeight = 0;
            foreach (HighScore score in highScores)
            {
                if (bannerFont.MeasureString(score.Gamertag).X > maxGamertag)
                    maxGamertag = bannerFont.MeasureString(score.Gamertag).X;
                if (bannerFont.MeasureString(score.Score.ToString("C0", usa)).X > maxScore)
                    maxScore = bannerFont.MeasureString(score.Score.ToString("C0", usa)).X;
                if (bannerFont.MeasureString(score.Level.ToString()).X > maxLevel)
                    maxLevel = bannerFont.MeasureString(score.Level.ToString()).X;

                totalHeight += bannerFont.MeasureString(score.Gamertag).Y;
            }

            // Find total width, position of columns, and optimal height
            float totalWidth = maxGamertag + 40 + maxScore + 40 + maxLevel;
            float startingX = (GraphicsDevice.Viewport.Width - totalWidth) * 0.5f;
            // The right edges that score and level strings align to.
            float scoreColumn = startingX + maxGamertag + 40 + maxScore;
            float levelColumn = scoreColumn + 40 + maxLevel;
            // The table is centred vertically by the summed line heights.
            float startingY = (GraphicsDevice.Viewport.Height - totalHeight) * 0.5f;            

            foreach (HighScore score in highScores)
            {
                // Draw gamertag left-aligned                
                position = new Vector2(startingX, startingY);
                spriteBatch.DrawString(bannerFont, score.Gamertag, position, Color.White);

                // Draw score
                position = new Vector2(scoreColumn - (bannerFont.MeasureString(score.Score.ToString("C0", usa)).X), startingY);
                spriteBatch.DrawString(bannerFont, score.Score.ToString("C0", usa), position, Color.White);

                // Draw level
                position = new Vector2(levelColumn - (bannerFont.MeasureString(score.Level.ToString()).X), startingY);
                spriteBatch.DrawString(bannerFont, score.Level.ToString(), position, Color.White);

                startingY += bannerFont.MeasureString(score.Gamertag).Y;
            }

        }
    }
}
