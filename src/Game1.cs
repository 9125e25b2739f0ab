/*
 * Runs the whole game loop for a 2D bomb and monster game drawn through a 3D map. Update reads
 * input, advances the menu, the current game phase, the map, its game master, objects and effects,
 * then applies queued adds and removes, runs collisions and handles pause, trial, game-over and
 * demo timing. Objects and effects are never added to or removed from the live lists directly:
 * AddObject, RemoveObject, AddEffect and RemoveEffect queue changes that UpdateObjectsLists
 * applies once per updated frame. Phase switches are also queued and take effect in
 * CheckGamePhaseSwitch near the end of Update. Draw renders the map and sprites in layered passes,
 * then the HUD, editor, phase and menu on top.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;

using Explosive.Effects;
using Explosive.Backdrops;
using Explosive.Monsters;

using Effect = Explosive.Effects.Effect;

namespace Explosive
{
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        public const float SoundMinDelay = 0.05f;    // delay between playing the same sound again
        const string ScoreTableFile = "scores.txt";
        public PlayerIndex ControllerIndex;          // controller that started the game

        /// <summary>
        /// Seconds the game-over screen waits before returning to the title; ContinueGame and
        /// ResetCounters reset GameOverTime to it.
        /// </summary>
        public const float MaxGameOverTime = 10.0f;

        public Boolean RecordingDemo = false;

        public Boolean ReplayingDemo = false;

        public Demo currentDemo = null;

        private Boolean _gameOver = false;
        public Boolean GameOver = false;

        /// <summary>
        /// Counts down from MaxGameOverTime only outside trial mode; once it reaches zero or below,
        /// the game fades back to the title phase.
        /// </summary>
        public float GameOverTime;

        private PatternsManager _patterns;
        public PatternsManager Patterns
        {
            get { return _patterns; }
        }

        public BasicEffect basicEffect;

        /// <summary>
        /// Pending changes to gameObjects, kept apart so objects can be added or removed while the
        /// live list is being iterated; UpdateObjectsLists applies them.
        /// </summary>
        private List<GameObject> objectsToRemove = new List<GameObject>();
        private List<GameObject> objectsToAdd = new List<GameObject>();
        /// <summary>
        /// Objects with Back sprite priority wait here and are later inserted at the front of
        /// gameObjects, so they are drawn before the others.
        /// </summary>
        private List<GameObject> objectsToAddBack = new List<GameObject>();
        private List<Effect> effectsToAdd = new List<Effect>();
        private List<Effect> effectsToRemove = new List<Effect>();
        /// <summary>
        /// Maps a cue name to the soundTimer value when it last played; CheckSound uses it to drop
        /// repeats that come too soon.
        /// </summary>
        private Dictionary<string, float> soundTimes = new Dictionary<string, float>();

        public ScoreTable scoreTable;   // score table
        public int UnlockedTier = 1;	// 1 - default... it changes when you reach new bosses

        private bool musicOn = true;             // game music on/off

        public Song GameSong;
        public Song BossSong;

        private List<GameObject> gameObjects = new List<GameObject>();      // list of all game objects
        private List<Monster> monsterObjects = new List<Monster>();         // list of all monster objects
        private List<Effect> gameEffects = new List<Effect>();              // list of all effects

        /// <summary>
        /// Set by ResetMap and handled later in Update, after collisions, so the map is rebuilt
        /// outside the object and collision loops.
        /// </summary>
        private Boolean requestMapReset = false;
        private FadeEffect fade = null;

        public Boolean TrialLimitReached = false;

        public Boolean editorActive = false;

        private Boolean slomoMode = false;
        /// <summary>
        /// Frame countdown for slow motion; while slomoMode is on, the world updates only when it
        /// reaches zero.
        /// </summary>
        private int slomoCount = 0;

        public Boolean PauseMode = false, UserPause = false, GameActivePause = false;      // indicate pause mode
        public Boolean LockObjects = false;     // freezes game for stopping on the goal

        /// <summary>
        /// gamePhase is the active phase; newGamePhase holds a requested phase until
        /// CheckGamePhaseSwitch swaps it in.
        /// </summary>
        private GamePhase gamePhase = null, newGamePhase = null;
        private Menu currentMenu = null;
        
        // in-game hud methods
        public BonusManager bonusManager;
        public BasicHud basicHud;

        /// <summary>
        /// True while the game-over flow is trying to open the marketplace; UpdateBuyToContinue
        /// retries each frame until it succeeds or gives up.
        /// </summary>
        Boolean buyingToContinue = false;
        /// <summary>
        /// Counts sign-in prompts shown during one buy attempt; after one prompt, a second
        /// privilege failure ends the attempt.
        /// </summary>
        int buyingToContinueIteration = 0;
        /// <summary>
        /// Remembers that a game over happened in trial mode, so once the full game is bought the
        /// next game-over frame continues play without waiting for a button.
        /// </summary>
        Boolean wasTrialMode = false;

        public Boolean PleaseSignInMessage = false;

        public MapEditorPoly mapEditorPoly = null;

        public float soundTimer;        // playing sounds based on this timer

        public bool Escape = false;

        #region XNA stuff
        public GraphicsDeviceManager graphics;
        ContentManager content;
        private Player player;

        private SpriteBatch ForegroundBatch;
        public SoundBank soundBank;
        AudioEngine audioEngine;
        WaveBank waveBank;

        Song currentSong = null;
        #endregion

        int fpsFramesDrawn = 0;
        int fpsCount = 0;
        float fpsTime = 0;

        public Texture2D RedMarker, YellowMarker, GreenMarker;
        public Texture2D ButtonATexture, ButtonBTexture, ButtonXTexture, ButtonYTexture;

        /// <summary>
        /// Next value handed out by GetFreshID.
        /// </summary>
        int idCount = 0;

        Map3D map;

        public MapManager mapManager;

        #region Misc
        public GamePadState lastGamePadState, curGamePadState;

        public Player Player
        {
            get { return player; }
        }
        #endregion

        #region Game UI Methods

        /// <summary>
        /// The graphics manager must be built in the constructor, before Initialize runs. The title
        /// phase is only queued here; it is entered by CheckGamePhaseSwitch at the end of the first
        /// Update.
        /// </summary>
        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);

            content = new ContentManager(Services);
            Components.Add(new GamerServicesComponent(this));

            basicHud = new BasicHud(this);
            bonusManager = new BonusManager(this);
            mapManager = new MapManager(this);

            SetGamePhase(new TitlePhase(this));
        }

        // stores score and time
        public void RegisterScore(Player p)
        {
            // The level string when the run began is kept beside the level reached; both go into
            // the score entry.
            string before = p.startingLevel;
            string after = mapManager.GetLevelString();
            // Escaping the final boss level replaces the reached level with a win label, and a run
            // started at "1-1" gets "WINNEST!!!" rather than "WIN!".
            if (after == "5-Boss")
            {
                if (Escape)
                {
                    if (before == "1-1")
                        after = "WINNEST!!!";
                    else
                        after = "WIN!";
                }
            }

            // Falls back to the name "Player" when no profile is signed in on the controller that
            // started the game.
            var gamer = Gamer.SignedInGamers[ControllerIndex];
            string who = "Player";
            if (gamer != null)
                who = gamer.Gamertag;

            // Entries are stamped with the date only, so scores from one day carry no time of day.
            scoreTable.CheckEntry(new ScoreTable.Entry(who, p.Score, before, after, DateTime.Now.Date));

            // GetStorageDevice returns null until the storage selector started in Update has
            // completed.
            scoreTable.SaveToFile(GetStorageDevice());
        }

        /// <summary>
        /// Creates the audio engine, wave bank, sound bank, shared BasicEffect and HUD before
        /// base.Initialize, which in XNA goes on to call LoadContent. Any failure is written to the
        /// console and rethrown, so startup stops.
        /// </summary>
        protected override void Initialize()
        {
            try
            {
                Video.Initialize(graphics);

                // The sound bank is loaded after the engine and wave bank that it plays through.
                audioEngine = new AudioEngine("Content\\Audio\\audio.xgs");
                waveBank = new WaveBank(audioEngine, "Content\\Audio\\Wave Bank.xwb");
                soundBank = new SoundBank(audioEngine, "Content\\Audio\\Sound Bank.xsb");

                basicEffect = new BasicEffect(graphics.GraphicsDevice);
                basicEffect.DiffuseColor = new Vector3(1.0f, 1.0f, 1.0f);

                Hud.Init(GraphicsDevice);
            }
            catch (Exception exc)
            {
                System.Console.WriteLine(exc);
                throw;
            }

            base.Initialize();

        }

        /// <summary>
        /// Loads the static resources of each object type, the HUD and effect textures, the pattern
        /// set and both songs. Game music starts looping, and then the map manager moves to the
        /// first level.
        /// </summary>
        protected override void LoadContent()
        {
            ForegroundBatch = new SpriteBatch(graphics.GraphicsDevice);

            content.RootDirectory = "Content";

            MapEditorPoly.Load(content);

            Player.Load(content);

            BasicExplosion.Load(content);

            Bomb.Load(content);
            BlueBomb.Load(content);
            RedBomb.Load(content);
            GreenBomb.Load(content);
            PurpleBomb.Load(content);
            BigBomb.Load(content);
            BigBombGenerator.Load(content);
            BonusObject.Load(content);
            BonusGem.Load(content);
            BonusFruit.Load(content);
            BonusPoints.Load(content);
            ComboNotifier.Load(content);
            BlueGemGhostEffect.Load(content);
            SpecialGem.Load(content);
            LevelExit.Load(content);
            LevelTarget.Load(content);
            LevelGoal.Load(content);
            CheckPoint.Load(content);
            HiddenBonus.Load(content);
            Crate.Load(content);

            //Bosses 
            GameBoss5.Load(content);

            IntroCartoon.Load(content);
            OuttroCartoon.Load(content);
            HelpCartoon.Load(content);

            TitlePhase.Load(content);
            BasicHud.Load(content);

            //Load basic hud stuff
            GreenMarker = content.Load<Texture2D>("Images/Hud/GreenMarker1");
            YellowMarker = content.Load<Texture2D>("Images/Hud/YellowMarker1");
            RedMarker = content.Load<Texture2D>("Images/Hud/RedMarker1");

            ButtonATexture = content.Load<Texture2D>("Images/Hud/Button_A");
            ButtonBTexture = content.Load<Texture2D>("Images/Hud/Button_B");

            Explosive.Monsters.StaticLoader.Load(content);
            Explosive.Backdrops.StaticLoader.Load(content);

            BonusMinigame.Load(content);
            RandomBonus.Load(content);
            Hud.Load(content);
            LastOffer.Load(content);

            Explosive.Effects.StaticLoader.Load(content);

            // Built only after content loading, since StartGame takes map patterns from it.
            _patterns = new PatternsManager(content);

            GameSong = content.Load<Song>("Audio\\musicsite.example-three-drops");
            BossSong = content.Load<Song>("Audio\\musicsite.example-bookofthemonkey");
            PlaySong(GameSong);
            MediaPlayer.IsRepeating = true;

            // Called last so all textures, patterns and sounds are in place before any level is
            // set up.
            mapManager.NextLevel();
        }

        // this method allows you to switch between normal levels and bosses
        public IGameMaster NewGameMaster(string id)
        {
            // Tests are ordered substring matches on the level id, so the first match wins; for
            // example "boss_3x" gives GameBoss3, while "bonus_bb_rnd" gives PlaceBigBombGame with
            // its random flag set.
            if (id.Contains("boss_1"))
                return new GameBoss1(this);
            else if (id.Contains("boss_2"))
                return new GameBoss2(this);
            else if (id.Contains("boss_3"))
                return new GameBoss3(this);
            else if (id.Contains("boss_4"))
                return new GameBoss4(this);
            else if (id.Contains("boss_5"))
                return new GameBoss5(this);
            else if (id.Contains("bonus_"))
            {
                // A bonus id that has neither "_bomb" nor "_bb" in it throws; any id that matches
                // no boss, bonus or rally prefix falls back to GameSweep.
                if (id.Contains("_bomb"))
                    return new PlaceBombGame(this);
                else if (id.Contains("_bb"))
                {
                    return new PlaceBigBombGame(this, id.Contains("_rnd"));
                }
                else
                    throw new InvalidOperationException("Unknown bonus game.");
            }
            else if (id.Contains("rally_"))
                return new GameRally(this);
            else
                return new GameSweep(this);
        }

        /// <summary>
        /// Only sets a flag; the restart happens in Update after collisions, reusing the current
        /// player and the cached level.
        /// </summary>
        public void ResetMap()
        {
            requestMapReset = true;
        }

        /// <summary>
        /// Empties the live object, effect and monster lists and drops the map; the pending add and
        /// remove lists are not touched.
        /// </summary>
        public void ClearAllObjects()
        {
            gameObjects.Clear();
            gameEffects.Clear();
            monsterObjects.Clear();
            map = null;
        }

        /// <summary>
        /// Builds a level. It clears the scene, starts a closed fade, lets the map manager pick the
        /// actual file, creates the map and a default pattern, loads the geometry, then places the
        /// player and builds the editor. An empty file name gives a single flat 100 by 0.5 strip,
        /// loadFromCache reads from the map manager's cache, and an uncached name with
        /// loadFromCache set throws.
        /// </summary>
        public void StartGame(string mapFile, Player newPlayer, bool loadFromCache)
        {
            ClearAllObjects();
            Escape = false;

            // A closed fade of 0.5 seconds; Update advances it with real time even while paused.
            fade = new FadeEffect(this, FadeEffect.State.Closed, 0.5f);

            // The map manager may return a different file name than the one passed in; everything
            // below uses the returned name.
            mapFile = mapManager.StartCycle(mapFile);
            map = new Map3D(this);

            // A default pattern is chosen only if the new map has none: a random bonus pattern for
            // "bonus_" files, otherwise the next level pattern in sequence.
            if (map.defaultPattern == null)
            {

                if (mapFile.Contains("bonus_"))
                    map.defaultPattern = Patterns.GetRandomBonusPattern().texture;
                else
                    map.defaultPattern = Patterns.GetNextLevelPattern().texture;
            }

            if (mapFile.Length == 0)
            {
                map.AddElement(new Element(map, 0,
                    new Vector2[] {
                    new Vector2(0f, 0.5f),
                    new Vector2(100f, 0.5f),
                    new Vector2(100f, 0f),
                    new Vector2(0f, 0f) },
                    Patterns.GetNextPattern().texture));


            }
            else if (!loadFromCache)
            {
                // Without loadFromCache, any non-empty name is read from disk.
                map.LoadFromFile(mapFile);
            }
            else if (mapManager.CachedLevels.ContainsKey(mapFile))
            {
                // Cached levels are keyed by the file name returned from StartCycle.
                map.LoadFromCache(mapFile, mapManager.CachedLevels[mapFile]);
            }
            else
            {
                throw new InvalidOperationException("Invalid map file name.");
            }


            // A new player is made on the starting controller. A reused one keeps its state but is
            // stopped and turned toward direction 1, which is the case for map resets and level
            // changes.
            if (newPlayer == null)
                player = new Player(this, ControllerIndex);
            else
            {
                player = newPlayer;
                player.Velocity = Vector2.Zero;
                player.SetDirection(1);
            }

            player.OnNewMap();
            player.Centre = map.playerDefaultPosition;
            // The player goes to the front of gameObjects, so it is updated first and drawn
            // beneath later sprites in its pass. It is not added through AddObject.
            gameObjects.Insert(0, player);

            //Conjuring MapEditorPoly at runtime, since it loads all the map elements.
            mapEditorPoly = new MapEditorPoly(this, map);

            // No sound is played during demo replay.
            if (!ReplayingDemo)
                PlaySound("fadein");

            TrialLimitReached = false;

        }

        /// <summary>
        /// Continues after game over by restarting the current map with a new player. Names ending
        /// in ".lvl" are loaded from disk and any other name from the cache; for example
        /// "level3.lvl" is read from the file.
        /// </summary>
        void ContinueGame()
        {
            GameOver = false;
            GameOverTime = MaxGameOverTime;

            StartGame(mapManager.currentMapFile, null, !mapManager.currentMapFile.EndsWith(".lvl"));
        }

        protected override void UnloadContent()
        {
            content.Unload();

            // unload player explicitly, since it won't be AddObject'd
            if (player != null)
                player.Unload();
        }
        #endregion

        #region Game Phase Methods

        /// <summary>
        /// Applies a queued phase change: the old phase gets OnExit, then the new one gets OnEnter.
        /// Only the last phase requested before this runs is entered.
        /// </summary>
        void CheckGamePhaseSwitch()
        {
            if (newGamePhase != null)
            {
                if (gamePhase != null)
                    gamePhase.OnExit();
                gamePhase = newGamePhase;
                gamePhase.OnEnter();
                newGamePhase = null;
            }
        }

        /// <summary>
        /// Only queues the phase; the switch happens at the end of an Update that is not paused.
        /// </summary>
        public void SetGamePhase(GamePhase p)
        {
            newGamePhase = p;
        }

        public Menu CurrentMenu
        {
            get { return currentMenu; }
            // Clearing the menu also runs the player's post-menu input reset.
            set
            {
                currentMenu = value;
                if (currentMenu == null)
                    ResetInput();
            }
        }

        public int FpsCount
        {
            get { return fpsCount; }
        }

        void ResetInput()
        {
            if (player != null)
                player.PostMenuInputReset();
        }

        /// <summary>
        /// Runs each game-over frame while buyingToContinue is set, and does nothing while the
        /// Guide is on screen. A successful marketplace call ends the attempt. The first
        /// GamerPrivilegeException shows a sign-in prompt, and a later one ends the attempt and
        /// raises PleaseSignInMessage.
        /// </summary>
        void UpdateBuyToContinue()
        {
            if (Guide.IsVisible == false)
            {
                try
                {
                    // Only reached when no exception is thrown, so buyingToContinue stays set if
                    // the call fails.
                    Guide.ShowMarketplace(ControllerIndex);
                    buyingToContinue = false;
                }
                catch (GamerPrivilegeException)
                {
                    if (buyingToContinueIteration > 0)
                    {
                        buyingToContinue = false;
                        PleaseSignInMessage = true;
                    }
                    else
                        try
                        {
                            buyingToContinueIteration++;
                            // If the sign-in prompt itself throws, the buy attempt is dropped
                            // without the sign-in message.
                            Guide.ShowSignIn(1, true);
                        }
                        catch (Exception) { buyingToContinue = false; }
                }
            }
        }

        Object stateobj = null;
        IAsyncResult result;
        StorageDevice _storageDevice = null;

        /// <summary>
        /// One frame of game logic. Order: one-time score table load, timers and fade, menu and
        /// phase updates, pause and trial handling (which can return early), editor and slow
        /// motion, world update, pending list changes, collisions, map reset, HUD, demo tick, input
        /// snapshot, game-over controls, phase switch, then audio.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            //Load the score table from the disk once...
            if ((scoreTable == null) && (currentMenu != null) && (Guide.IsVisible == false))
            {
                // scoreTable is set at once, so the storage selector is opened a single time;
                // InitStorageDevice fills the table when the player picks a device.
                scoreTable = new ScoreTable(this);

                _storageDevice = null;
                stateobj = "GetDevice";
                StorageDevice.BeginShowSelector(InitStorageDevice, stateobj);


            }

            // Real frame time; soundTimer and the fade use this value before any demo override
            // below.
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

            soundTimer += dt;
            if (fade != null)
                fade.Update(dt);

            // Recording or replay uses a fixed 1/60 s step (about 0.0167), so a replayed demo
            // advances the world exactly as when it was recorded.
            if (RecordingDemo || ReplayingDemo)
                dt = (1000.0f / 60.0f) / 1000.0f;

            // The menu and the phase still update while the game is paused, since the pause check
            // comes later.
            if (currentMenu != null)
                currentMenu.Update(dt);

            if (gamePhase != null)
                gamePhase.Update(dt);

            if (KeyPressedOnce(Keys.P))
            {
                // P toggles a pause only in PlayPhase, outside the editor and game over. A pause
                // set elsewhere has UserPause false, so P cannot lift it, while a user pause can
                // be toggled off.
                if (!editorActive)
                    if (!PauseMode || UserPause)
                        if (gamePhase is PlayPhase)
                            if (!GameOver)
                            {
                                PauseMode = !PauseMode;
                                UserPause = PauseMode;
                            }
            }

            if (KeyPressedOnce(Keys.M))
                MusicOn = !MusicOn;

            // While the trial limit is up, the game is held paused. It resumes as soon as the game
            // is no longer in trial mode, for example after a purchase.
            if (TrialLimitReached)
            {
                PauseMode = true;
                if (!Guide.IsTrialMode)
                {
                    PauseMode = false;
                    TrialLimitReached = false;
                }
                else
                {
                    GamePadState gamepadState = GamePad.GetState(ControllerIndex);
                    if (gamepadState.IsButtonDown(Buttons.A))
                    {
                        // Without a signed-in profile the marketplace refuses, so sign-in is shown.
                        try { Guide.ShowMarketplace(ControllerIndex); }
                        catch (GamerPrivilegeException) { Guide.ShowSignIn(1, true); }
                    }
                    gamepadState = GamePad.GetState(ControllerIndex);
                    // The state is read again because the A branch may have opened the Guide.
                    if (gamepadState.IsButtonDown(Buttons.B))
                    {
                        ResetInput();
                        PauseMode = false;
                        TrialLimitReached = false;

                        // B gives up on buying: the level count goes back to 1 and the screen
                        // fades open before switching to the title phase.
                        mapManager.LevelCount = 1;
                        fade = new FadeEffect(this, FadeEffect.State.Open, 0.5f);
                        fade.OnDone = delegate { SetGamePhase(new TitlePhase(this)); };
                    }
                }
            }

            // Paused, inactive or Guide-covered frames stop here. Key and pad snapshots are still
            // refreshed, so a key held through the pause is not seen as a new press afterward.
            // Phase switches, audio engine updates and game-over handling are also skipped on
            // these frames.
            if ((PauseMode) || (IsActive == false) || (Guide.IsVisible == true))
            {
                lastKeyState = Keyboard.GetState();
                lastGamePadState = GamePad.GetState(ControllerIndex);
                base.Update(gameTime);
                return;
            }

            //Testing for Slomon...
            if (KeyPressedOnce(Keys.Q))
                slomoMode = !slomoMode;

            if (KeyPressedOnce(Keys.E) && gamePhase is PlayPhase && mapEditorPoly != null)
            {
                editorActive = !editorActive;
                if (editorActive)
                    mapEditorPoly.BeginEdit();
                else
                    mapEditorPoly.EndEdit();
            }

            bool noUpdate = false;

            // The world updates one frame in ten. For example, with slomoCount at 0 it drops to
            // -1, resets to 10 and this frame updates; the next nine frames (9 down to 1) are
            // skipped.
            if (slomoMode)
            {
                slomoCount--;
                if (slomoCount <= 0)
                    slomoCount = 10;
                else
                    noUpdate = true;
            }

            // While editing, only the editor and the map update; objects, the game master and
            // effects are frozen.
            if ((mapEditorPoly != null) && (editorActive))
            {
                mapEditorPoly.Update(dt);
                Map.Update(dt);

                noUpdate = true;

            }

            // Pending list changes, collisions and camera matrices are still applied on frames
            // whose world update was skipped by slow motion or the editor.
            if (map != null)
            {
                if (!noUpdate)
                {
                    Map.Update(dt);
                    map.gameMaster.Update(dt);

                    // LockObjects freezes objects only; the map, game master and effects keep
                    // running.
                    if (!LockObjects)
                    {
                        foreach (GameObject p in gameObjects) p.Update(dt);
                    }

                    #region fps update

                    // FPS is measured only on frames that update the world, and it uses dt, which
                    // is fixed during demos.
                    fpsTime += dt;
                    if (fpsTime >= 1.0f)
                    {
                        // Frames drawn divided by elapsed update time; for example, 58 frames over
                        // 1.02 s gives 56.
                        fpsCount = (int)(fpsFramesDrawn / fpsTime);
                        fpsTime = 0;
                        fpsFramesDrawn = 0;
                    }

                    #endregion



                    foreach (Effect e in gameEffects)
                        e.Update(dt);
                }

                // The shared BasicEffect is given the map's current camera each frame.
                basicEffect.World = map.worldMatrix;
                basicEffect.View = map.viewMatrix;
                basicEffect.Projection = map.projectionMatrix;

                // Queued changes are applied only after every foreach over the live lists above
                // has finished, since a List cannot change while it is being enumerated.
                UpdateObjectsLists();

                // Collisions see the list after this frame's adds and removes.
                CheckCollisions(dt);

                // StartGame runs only here, outside every object loop, because it rebuilds the
                // object lists.
                if (requestMapReset)
                {
                    requestMapReset = false;
                    StartGame(mapManager.currentMapFile, player, true);
                }

                // Maps whose file name contains "rot_" rotate each frame, including frames skipped
                // by slow motion.
                if (mapManager.currentMapFile.Contains("rot_"))
                    Map.TestRotateMap(dt);
            }

            basicHud.Update(dt);

            // A demo advances one tick per unpaused Update.
            if (ReplayingDemo)
                currentDemo.NextTick();

            // The snapshots are taken before the game-over checks below. Those checks read the
            // live button state rather than edges, so holding A keeps triggering a continue.
            lastKeyState = Keyboard.GetState();
            lastGamePadState = GamePad.GetState(ControllerIndex);

            #region (Game Over controls)

            // In trial mode, A starts a buy attempt and B ends the game-over wait at once. Outside
            // trial mode, the timer counts down, A (or the comma key) or a just-finished trial
            // purchase continues the game, and B (or the period key) ends the wait.
            if (GameOver)
            {
                if (Guide.IsTrialMode)
                {
                    wasTrialMode = true;
                    // While a buy attempt runs, the A and B buttons are not checked.
                    if (buyingToContinue)
                    {
                        UpdateBuyToContinue();
                    }
                    else
                    {
                        GamePadState gamepadState = GamePad.GetState(ControllerIndex);
                        // Starting a buy attempt clears the sign-in message and the prompt count.
                        if (gamepadState.IsButtonDown(Buttons.A))
                        {
                            buyingToContinue = true;
                            buyingToContinueIteration = 0;
                            PleaseSignInMessage = false;
                        }

                        gamepadState = GamePad.GetState(ControllerIndex);
                        // Setting the time to zero sends the game to the title below, in this same
                        // frame.
                        if (gamepadState.IsButtonDown(Buttons.B))
                        {
                            ResetInput();
                            GameOverTime = 0;
                        }
                    }
                }
                else
                {
                    GameOverTime -= dt;
                    // ContinueGame resets GameOver and GameOverTime, so the title fade below does
                    // not start on a continue.
                    if ((GamePad.GetState(ControllerIndex).IsButtonDown(Buttons.A)) || (Keyboard.GetState().IsKeyDown(KeyboardAButton)) || (wasTrialMode))
                    {
                        wasTrialMode = false;
                        ResetInput();
                        ContinueGame();
                    }
                    if ((GamePad.GetState(ControllerIndex).IsButtonDown(Buttons.B)) || (Keyboard.GetState().IsKeyDown(KeyboardBButton)))
                    {
                        ResetInput();
                        GameOverTime = 0;
                    }
                }

                // The fade opens over 0.5 s, and the title phase is queued only when the fade
                // reports done.
                if (GameOverTime <= 0)
                {
                    GameOver = false;
                    fade = new FadeEffect(this, FadeEffect.State.Open, 0.5f);
                    fade.OnDone = delegate { SetGamePhase(new TitlePhase(this)); };
                }
            }

            #endregion

            // Phase changes requested anywhere in this frame take effect here, after all updates.
            CheckGamePhaseSwitch();

            // XACT requires AudioEngine.Update once per frame; it is skipped on paused frames.
            audioEngine.Update();
            base.Update(gameTime);
        }

        /// <summary>
        /// Keyboard keys that stand in for gamepad A and B during game over: comma for A, period
        /// for B.
        /// </summary>
        public Keys KeyboardAButton
        {
            get
            { return Keys.OemComma; }
        }

        public Keys KeyboardBButton
        {
            get
            { return Keys.OemPeriod; }
        }

        // switches on next level
        public void NextLevel()
        {
            // Finishing a boss raises the unlocked tier to one above the digit right after
            // "boss_"; for example "boss_3..." unlocks tier 4. int.Parse throws if that character
            // is not a digit.
            if (mapManager.currentMapFile.StartsWith("boss_"))
                SetUnlockedTier(int.Parse(mapManager.currentMapFile.Substring(5, 1)) + 1);
            mapManager.NextLevel();
        }

        public bool IsBossLevel
        {
            get { return mapManager.IsBossLevel; }
        }

        /// <summary>
        /// Every active object that both requests collisions and triggers them is tested against
        /// every other triggering object, so each pair can be seen twice, once from each side. Work
        /// grows with the square of the object count.
        /// </summary>
        private void CheckCollisions(float dt)
        {

            ///////////////////////////////////////////////////////////////////
            // This is sort of a cheap hack, but it works and impliments a
            // desired functionality.
            ///////////////////////////////////////////////////////////////////
            GameObject invul = null;
            // An invulnerable player is skipped as the second object, so nothing registers hitting
            // it. It can still collide with others as the first object.
            if (Player.IsInvulnerable())
                invul = Player;


            // for each game object
            foreach (GameObject p1 in ActiveObjects)
            {
                //  requests collisions
                if (p1.RequestOnCollision == false || p1.TriggersCollisions == false)
                    continue;

                // and has potential to collide
                foreach (GameObject p2 in ActiveObjects)
                {
                    // has potential to collide and some other conditions are true ()
                    if (p2.TriggersCollisions &&
                        p1 != p2 && p2 != invul &&
                        p1.CollidingWith(p2))
                    {
                        // Only p1 is told; p2 hears of the contact when the loop reaches it as p1,
                        // if it requests collisions.
                        p1.OnCollision(p2);
                    }
                }
            }
        }

        /// <summary>
        /// If the object is still waiting to be added, the add is simply cancelled; otherwise its
        /// removal is queued. OnRemoveFromScene runs in every case, before the live list changes.
        /// </summary>
        public void RemoveObject(GameObject p)
        {
            if (objectsToAdd.Contains(p))
                objectsToAdd.Remove(p);
            else if (objectsToAddBack.Contains(p))
                objectsToAddBack.Remove(p);
            else
                objectsToRemove.Add(p);

            p.OnRemoveFromScene();
        }

        /// <summary>
        /// Back-priority objects go to a separate queue that is later inserted at the front of
        /// gameObjects. OnAddToScene runs immediately, although the object is only updated and
        /// drawn from the next list update.
        /// </summary>
        public void AddObject(GameObject p)
        {
            if (p.SpritePriority == GameObject.SpritePriorityType.Back)
                objectsToAddBack.Add(p);
            else
                objectsToAdd.Add(p);
            p.OnAddToScene();
        }

        public void AddEffect(Effect e)
        {
            effectsToAdd.Add(e);
        }

        /// <summary>
        /// An effect still waiting to be added is dropped silently. Only effects that were already
        /// live get OnRemove, when the removal is applied.
        /// </summary>
        public void RemoveEffect(Effect e)
        {
            if (effectsToAdd.Contains(e))
                effectsToAdd.Remove(e);
            else
                effectsToRemove.Add(e);
        }

        /// <summary>
        /// Applies queued changes in a fixed order: removals first, then normal adds at the end of
        /// the list, then back adds at the front, then effect removals, then effect adds. Monsters
        /// are mirrored into monsterObjects.
        /// </summary>
        public void UpdateObjectsLists()
        {
            if (objectsToRemove.Count > 0)
            {
                foreach (GameObject p in objectsToRemove)
                {
                    gameObjects.Remove(p);

                    if (p is Monster)
                        monsterObjects.Remove(p as Monster);
                }
                objectsToRemove.Clear();
            }

            if (objectsToAdd.Count > 0)
            {
                foreach (GameObject p in objectsToAdd)
                {
                    gameObjects.Add(p);
                    if (p is Monster)
                        monsterObjects.Add(p as Monster);
                }
                objectsToAdd.Clear();
            }

            if (objectsToAddBack.Count > 0)
            {
                foreach (GameObject p in objectsToAddBack)
                {
                    // Each back object is put at index 0, so a batch ends up reversed; if A then B
                    // are queued, B comes before A.
                    gameObjects.Insert(0, p);
                    if (p is Monster)
                        monsterObjects.Add(p as Monster);
                }
                objectsToAddBack.Clear();
            }

            if (effectsToRemove.Count > 0)
            {
                foreach (Effect e in effectsToRemove)
                {
                    // OnRemove runs before the effect leaves the list.
                    e.OnRemove();
                    gameEffects.Remove(e);
                }
                effectsToRemove.Clear();
            }

            if (effectsToAdd.Count > 0)
            {
                foreach (Effect e in effectsToAdd)
                {
                    gameEffects.Add(e);
                }
                effectsToAdd.Clear();
            }
        }

        /// <summary>
        /// Returns 0, 1, 2 and so on; the count is never reset, not even by StartGame.
        /// </summary>
        public int GetFreshID()
        {
            return idCount++;
        }

        /// <summary>
        /// Draws in layers: map back, then non-bonus sprites, bonus sprites and AfterSprites
        /// effects in one batch; then map front, then after-scene sprites and AfterScene effects;
        /// then a HUD batch with health markers and the fade. In editor mode only the map and the
        /// editor overlay are drawn. The phase and the menu are drawn last, over everything.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            #region Disable/Enable editor

            if (!editorActive)
            {
                #region Standard Update

                try
                {
                    // The map draws its back layer itself, outside the sprite batch.
                    if (map != null)
                        map.Draw_Back(graphics, ForegroundBatch);

                    ForegroundBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                    foreach (GameObject p in gameObjects)
                        if (!p.DrawAfterScene)
                            if (p.SpritePriority != GameObject.SpritePriorityType.Bonus)
                                p.Draw(ForegroundBatch);

                    //Ensure Ghost Drawing works....
                    foreach (GameObject p in gameObjects)
                        if (!p.DrawAfterScene)
                            if (p.SpritePriority == GameObject.SpritePriorityType.Bonus)
                                p.Draw(ForegroundBatch);

                    // With deferred sorting, sprites appear in call order, so bonus sprites cover
                    // the other sprites and these effects cover all sprites.
                    foreach (Effect e in gameEffects)
                        if (e.Layer == Effect.DrawLayer.AfterSprites)
                            e.Draw(graphics, ForegroundBatch);
                    ForegroundBatch.End();

                    // The map's front layer goes between the two sprite passes, so only
                    // DrawAfterScene objects appear over it.
                    if (map != null)
                        map.Draw_Front(graphics, ForegroundBatch);

                    ForegroundBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                    foreach (GameObject p in gameObjects)
                        if (p.DrawAfterScene)
                            p.Draw(ForegroundBatch);

                    foreach (Effect e in gameEffects)
                        if (e.Layer == Effect.DrawLayer.AfterScene)
                            e.Draw(graphics, ForegroundBatch);
                    ForegroundBatch.End();

                    // This batch uses default states (alpha blending), unlike the NonPremultiplied
                    // blend of the sprite passes.
                    ForegroundBatch.Begin();
                    if (gamePhase != null && gamePhase.ShowBasicHud)
                        basicHud.Draw(ForegroundBatch);
                    if (map != null)
                        map.gameMaster.DrawHud(graphics, ForegroundBatch);
                    if (gamePhase != null)
                        gamePhase.DrawHud(graphics, ForegroundBatch);

                    foreach (GameObject p in gameObjects)
                    {
                        if (p is Monster)
                        {
                            Monster p1 = p as Monster;
                            if (p1.Dying == false)
                            {
                                // Health markers show only for 2-health monsters, or 3-health ones
                                // hurt by basic bombs, and only while health is above 1. Health 3
                                // uses GreenMarker, and health 2 uses YellowMarker.
                                if (p1.MaxHealth == 2 || (p1.MaxHealth == 3 && p1.BasicBombDamage == true))
                                {
                                    if (p1.Health > 1)
                                    {
                                        Texture2D tex = GreenMarker;
                                        if (p1.Health == 2)
                                            tex = YellowMarker;
                                        else if (p1.Health == 1)
                                            tex = RedMarker;
                                        // The marker is placed just above the monster, at its
                                        // radius plus 0.1 from its centre, and drawn at scale 1.
                                        map.DrawSprite(ForegroundBatch, tex, p.Centre + new Vector2(0, p1.Radius + 0.1f), new Rectangle(0, 0, tex.Width, tex.Height), Color.White, 0.0f, 1.0f);
                                    }
                                }
                            }
                        }
                    }

                    if ((fade != null) && (!fade.Done))
                        fade.Draw(ForegroundBatch);

                    ForegroundBatch.End();


                }
                catch (Exception exc)
                {
                    // The batch may have been left begun; a fresh one lets the next frames draw.
                    System.Console.WriteLine(exc);
                    ForegroundBatch.Dispose();
                    ForegroundBatch = new SpriteBatch(graphics.GraphicsDevice);
                }

                #endregion
            }
            else
            {
                if (map != null)
                {
                    map.Draw_Back(graphics, ForegroundBatch);

                    map.Draw_Front(graphics, ForegroundBatch);
                }
            }

            // The editor overlay is drawn in its own batch, whether or not the game view was
            // drawn.
            if ((mapEditorPoly != null) && (editorActive))
            {
                ForegroundBatch.Begin();
                mapEditorPoly.Draw(ForegroundBatch);
                ForegroundBatch.End();
            }

            #endregion

            // Counted on every Draw call; the update loop turns this count into FpsCount.
            fpsFramesDrawn++;

            // Phase and menu drawing run after base layers in both editor and game views.
            if (gamePhase != null)
                gamePhase.Draw(graphics, ForegroundBatch);

            if (currentMenu != null)
                currentMenu.Draw(ForegroundBatch);

            base.Draw(gameTime);
        }
        #endregion

        #region Sound & Music Methods

        /// <summary>
        /// A cue may play if it has never played or more than SoundMinDelay has passed. For
        /// example, last played at 3.00 with the timer now at 3.04 gives 0.04, which is not above
        /// 0.05, so it is dropped.
        /// </summary>
        bool CheckSound(string name)
        {
            return (!soundTimes.ContainsKey(name) || (soundTimer - soundTimes[name] > SoundMinDelay));
        }

        void UpdateSoundTime(string name, float time)
        {
            soundTimes[name] = time;
        }

        /// <summary>
        /// Returns true only if the cue was found and not throttled; a throttled repeat is not
        /// queued for later.
        /// </summary>
        public bool PlaySound(string name)
        {
            Cue c = soundBank.GetCue(name);
            if (c != null)
            {
                if (CheckSound(name))
                {
                    c.Play();
                    UpdateSoundTime(name, soundTimer);
                    return true;
                }
                else
                    return false; //didn't play duplicated sound
            }
            else return false;
        }
        #endregion

        public Map3D Map
        {
            get { return map; }
            set { map = value; }
        }

        #region Game Objects
        public List<GameObject> ActiveObjects
        {
            get { return gameObjects; }
        }

        public List<Effect> ActiveEffects
        {
            get { return gameEffects; }
        }

        public List<Monster> ActiveMonsters
        {
            get { return monsterObjects; }
        }
        #endregion

        /// <summary>
        /// The tier only ever rises; replaying an earlier boss cannot lower it.
        /// </summary>
        private void SetUnlockedTier(int i)
        {
            if (UnlockedTier < i)
                UnlockedTier = i;
        }

        #region Music
        /// <summary>
        /// The song is remembered even with music off, so turning music on later plays it. With
        /// music on, MediaPlayer.Play is called even when the same song is already current.
        /// </summary>
        public void PlaySong(Song s)
        {
            if (currentSong != s)
            {
                currentSong = s;
            }
            if (MusicOn)
                MediaPlayer.Play(currentSong);
        }

        public void StopSong()
        {
            MediaPlayer.Stop();
        }

        public Song CurrentSong
        {
            get { return currentSong; }
        }

        /// <summary>
        /// Turning music on calls PlaySong with the current song; turning it off stops the media
        /// player.
        /// </summary>
        public bool MusicOn
        {
            get { return musicOn; }
            set {
                musicOn = value; 
                if (musicOn) PlaySong(currentSong);
                else 
                    MediaPlayer.Stop();
            }
        }
        #endregion

        private KeyboardState lastKeyState = Keyboard.GetState();

        #region Controls

        /// <summary>
        /// True only on the frame a key goes down. lastKeyState is refreshed once per Update, so
        /// every call within a frame agrees.
        /// </summary>
        public bool KeyPressedOnce(Keys k)
        {
            return Keyboard.GetState().IsKeyDown(k) && lastKeyState.IsKeyUp(k);
        }

        /// <summary>
        /// The gamepad edge check works the same way, against lastGamePadState from the controller
        /// that started the game.
        /// </summary>
        public bool ButtonPressedOnce(Buttons b)
        {
            return GamePad.GetState(ControllerIndex).IsButtonDown(b) &&
            lastGamePadState.IsButtonUp(b);
        }
        #endregion

        #region test methods

        /// <summary>
        /// Resets the map manager counters and clears game-over state, with the timer back to its
        /// full length.
        /// </summary>
        public void ResetCounters()
        {
            mapManager.ResetCounters();
            GameOver = false;
            GameOverTime = MaxGameOverTime;
        }
        #endregion

        #region Storage

        /// <summary>
        /// Callback for the selector opened in Update. A null or disconnected device leaves the
        /// score table as constructed, and GetStorageDevice then returns that value.
        /// </summary>
        private void InitStorageDevice(IAsyncResult result)
        {
            _storageDevice = StorageDevice.EndShowSelector(result);
            if (_storageDevice != null && _storageDevice.IsConnected)
            {
                scoreTable.LoadFromFile(_storageDevice);
            }
        }

        public StorageDevice GetStorageDevice()
        {
            return _storageDevice;
        }
        #endregion
    }
}
