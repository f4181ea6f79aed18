/*
 * Runs one playable level. The constructor reads the level's XML file into a grid size, four tile
 * layers, up to four background layers, a sprite list and a start point, picks the world's music,
 * builds the touch buttons and then calls Reset to place the player. Each frame, Update holds play
 * during a loading delay, advances player, camera, sprites and effects, and then runs either the
 * restart fade or, once Finish sets LevelEnding, the timed completion screen. Draw renders the
 * world inside the camera window and DrawHUD overlays timer, fades, completion and pause screens.
 * SaveStats pushes attempts and play time into the game's totals on every Paused assignment and on
 * Finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Xml;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;
using System.IO;
namespace Hyperbolic
{
    /// <summary>
    /// One instance covers one level from loading to completion. It is replaced by a new Level when
    /// the player resumes to the next level from the completion screen.
    /// </summary>
    public class Level
    {
        public Camera Camera { get; set; }
        /// <summary>
        /// Names the .lvl file to load and is the key into game.LevelInfos. It is also compared
        /// with "intro01" for the control hints and with "space03" for the game-finished screen.
        /// </summary>
        string levelID;
        public string LevelID
        {
            get { return levelID; }
        }
        /// <summary>
        /// sizeX and sizeY are the grid size in tiles, read from size_x and size_y. Every
        /// ForegroundLayer grid is built with them, and both GetCollision and the tile loop in Draw
        /// stay inside them.
        /// </summary>
        public int sizeX;
        public int sizeY;
        string levelName;
        Vector2 levelNameSize;
        int levelNumber;
        /// <summary>
        /// The parsed document stays here after LoadLevel so that LoadSprites can rebuild the
        /// sprites from it on every Reset without reading the file again.
        /// </summary>
        XmlDocument doc;
        public string Shader { get; set; }
        public Player player;
        Color backgroundColor;
        public Color BackgroundColor
        {
            get { return backgroundColor; }
            set { backgroundColor = value; }
        }
        /// <summary>
        /// There are always four background layers. Only those whose background node has children
        /// get a Texture, and Draw skips any layer whose Texture is null.
        /// </summary>
        BackgroundLayer[] backgroundLayers;
        public BackgroundLayer[] BackgroundLayers
        {
            get { return backgroundLayers; }
            set { backgroundLayers = value; }
        }
        /// <summary>
        /// Four tile grids indexed [x, y]. GetCollision searches them from 0 to 3, while Draw
        /// paints them from 0 to 3, so layer 3 ends up drawn on top.
        /// </summary>
        ForegroundLayer[] foregroundLayers;
        public ForegroundLayer[] ForegroundLayers
        {
            get { return foregroundLayers; }
            set { foregroundLayers = value; }
        }
        List<Sprite> sprites;
        public List<Sprite> Sprites
        {
            get { return sprites; }
            set { sprites = value; }
        }
        List<GFXEffect> gfxEffects;
        public List<GFXEffect> GFXEffects
        {
            get { return gfxEffects; }
            set { gfxEffects = value; }
        }
        List<ParticleEffect> particleEffects;
        public List<ParticleEffect> ParticleEffects
        {
            get { return particleEffects; }
            set { particleEffects = value; }
        }
        /// <summary>
        /// Five flags, created once per Level. Reset does not change them.
        /// </summary>
        public bool[] ScantCoinsCollected { get; set; }
        /// <summary>
        /// The start point is in tile coordinates, taken from the first path node. Reset converts
        /// it to pixels.
        /// </summary>
        Point startEntryPoint;
        Point midEntryPoint;
        public Random Random { get; set; }
        /// <summary>
        /// Pixel positions of the sprite nodes, appended by LoadSprites.
        /// </summary>
        List<Vector2> spritePositions;
        public Texture2D blendingTexture;
        /// <summary>
        /// One opacity value is shared by every full-screen overlay. It is 1 at creation for the
        /// black loading fade, 0.7 after Cancel for the red restart flash, and it is raised towards
        /// 0.9 on the completion screen. Update lowers or raises it each frame depending on which
        /// phase is active.
        /// </summary>
        float alphaBlendingValue = 0;
        public SpriteFont fontHUD;
        Vector2 timerPosition;
        float timerScale;
        float medalScale;
        public TimeSpan EndTime { get; set; }
        Texture2D levelCompletedTexture;
        float controlHelpAlpha;
        float controlHelpTimer;
        bool controlHelpRun;
        bool controlHelpJump;
        /// <summary>
        /// Milliseconds of the current run, shown by DrawHUD. It only advances after loading and
        /// while the level is not ending. Reset adds it to totalLevelTime before zeroing it.
        /// </summary>
        float levelTimer = 0;
        FallingHUDObject medalHudObject;
        List<ParticleEffect> levelEndingEffects;
        /// <summary>
        /// attempts counts Reset calls, starting at 1 from the constructor. savedAttempts and
        /// totalLevelTime record what SaveStats has not yet added to the game's totals.
        /// </summary>
        int attempts;
        int savedAttempts;
        float totalLevelTime;
        float blendingSize;
        /// <summary>
        /// Milliseconds since the level was created. Below 1500 the whole update is skipped, and
        /// below 2500 DrawHUD shows the black title overlay while it fades out.
        /// </summary>
        float levelLoadingTimer = 0;
        public bool levelRestarting = false;
        /// <summary>
        /// Counts up after Cancel. Once it passes 500 ms, Update calls Reset.
        /// </summary>
        float levelRestartingTimer = 0;
        public bool LevelEnding { get; set; }
        /// <summary>
        /// Seconds since Finish. It drives the staged completion screen in Update and DrawHUD.
        /// </summary>
        float levelEndingTimer = 0;
        /// <summary>
        /// The level to open from the completion screen, or "NAN" when there is none. The resume
        /// button only builds a new Level when game.LevelInfos contains this key.
        /// </summary>
        string nextLevelID;
        AnimatedFont levelCompletedAnimatedFont;
        public AnimatedFont powerupAnimatedFont;

        public MenuButton buttonLeft;
        public MenuButton buttonRight;
        public MenuButton buttonJump;
        public MenuButton buttonPause;
        bool paused = false;
        /// <summary>
        /// Every assignment, even one that repeats the current value, calls SaveStats. Pausing
        /// therefore also writes the savegame.
        /// </summary>
        public bool Paused
        {
            get { return paused; }
            set { paused = value; SaveStats(); }
        }
        Texture2D pauseScreenTexture;
        public MenuButton buttonPauseResume;
        public MenuButton buttonPauseQuit;
        public MenuButton buttonPauseRetry;
        MenuButton buttonCompletedResume;
        MenuButton buttonCompletedRetry;
        MenuButton buttonCompletedQuit;
        public bool NPCDialog { get; set; }
        /// <summary>
        /// playMusic is true only when LoadLevel loaded a song different from game.currentSongName.
        /// The constructor starts playback only in that case.
        /// </summary>
        AudioEngine audioEngine;
        public SoundBank SoundBank { get; private set; }
        WaveBank waveBank;
        Song music;
        bool playMusic;

        public HyperbolicGame game;
        /// <summary>
        /// The order matters here. Camera and the sprite list must exist before LoadLevel, because
        /// LoadLevel sets Camera.ScrollingSpeed and LoadSprites clears the list. Reset must come
        /// last, because it needs startEntryPoint from LoadLevel. Reset also counts the first
        /// attempt, so a fresh level shows "Attempt 1".
        /// </summary>
        public Level(string id, Player player, HyperbolicGame game)
        {
            this.levelID = id;
            this.game = game;
            // A blank texture that is stretched over the whole screen and tinted for the black,
            // red and completion overlays.
            blendingTexture = game.Content.Load<Texture2D>("Textures/UI/blank_texture");

            fontHUD = game.Content.Load<SpriteFont>("hud_font_texture");

            Camera = new Camera(this);
            sprites = new List<Sprite>();
            spritePositions = new List<Vector2>();
            ScantCoinsCollected = new bool[5];
            gfxEffects = new List<GFXEffect>();
            particleEffects = new List<ParticleEffect>();
            levelEndingEffects = new List<ParticleEffect>();
            Random = new Random();

            this.player = player;
            // The player is linked back to this level before any sprite is constructed with it in
            // LoadSprites.
            player.Level = this;

            levelLoadingTimer = 0;
            // Starting at 1 means the level opens fully black. Update only begins lowering this
            // value once the first 1500 ms have passed.
            alphaBlendingValue = 1;
            timerPosition = new Vector2(20, 20);

            LoadLevel();

            // When the world's song is already the current one, nothing is played here, so the
            // track keeps running across levels of the same world.
            if (playMusic)
            {
                MediaPlayer.IsRepeating = true;
                MediaPlayer.Play(music);
            }

            // Menu Buttons
            buttonLeft = new MenuButton(game.Content.Load<Texture2D>("Textures/UI/button_left"), 0, 570, 150, 150);
            // Left and right sit side by side at the bottom left, jump at the bottom right and
            // pause at the top right. The coordinates are the ones Update compares touches
            // against, after dividing touch positions by HyperbolicGame.Relation.
            buttonRight = new MenuButton(game.Content.Load<Texture2D>("Textures/UI/button_right"), 155, 570, 150, 150);
            buttonJump = new MenuButton(game.Content.Load<Texture2D>("Textures/UI/button_jump"), 1100, 550, 150, 150);
            buttonPause = new MenuButton(game.Content.Load<Texture2D>("Textures/UI/button_pause"), 1200, 15, 60, 60);

            // The pause-screen buttons are public and are drawn by DrawHUD while Paused. Update in
            // this class does not read touches on them.
            pauseScreenTexture = game.Content.Load<Texture2D>("Textures/UI/pause_screen");
            buttonPauseResume = new MenuButton(game.Content.Load<Texture2D>("Textures/UI/button_resume"), 200, 300, 250, 250);
            buttonPauseRetry = new MenuButton(game.Content.Load<Texture2D>("Textures/UI/button_retry"), 500, 300, 250, 250);
            buttonPauseQuit = new MenuButton(game.Content.Load<Texture2D>("Textures/UI/button_exit"), 800, 300, 250, 250);

            // The completion-screen buttons sit inside the panel drawn at 240,100. DrawHUD reveals
            // them one after another once Finish has run.
            levelCompletedTexture = game.Content.Load<Texture2D>("Textures/UI/level_completed_screen");
                buttonCompletedResume = new MenuButton(game.Content.Load<Texture2D>("Textures/UI/button_resume"), 400, 470, 150, 150);
                buttonCompletedRetry = new MenuButton(game.Content.Load<Texture2D>("Textures/UI/button_retry"), 570, 470, 150, 150);
                buttonCompletedQuit = new MenuButton(game.Content.Load<Texture2D>("Textures/UI/button_exit"), 740, 470, 150, 150);


            Reset();
        }

        /// <summary>
        /// Reads Content/Levels/&lt;levelID&gt;.lvl. For example, the id intro01 opens
        /// Content/Levels/intro01.lvl. The stream is closed only at the end, after the path nodes
        /// have been read.
        /// </summary>
        private void LoadLevel()
        {
            doc = new XmlDocument();
            Stream stream = TitleContainer.OpenStream("Content/Levels/" + levelID + ".lvl");
            doc.Load(stream);

            // size_x and size_y are required. A missing tag makes the [0] index return null, and
            // reading InnerText from it throws.
            sizeX = int.Parse(doc.GetElementsByTagName("size_x")[0].InnerText);
            sizeY = int.Parse(doc.GetElementsByTagName("size_y")[0].InnerText);

            // World indices 0 to 3 each map to one song name, which is used below as the asset
            // name under Audio/BGM.
            string musicName = "";
            if (game.CurrentWorldIndex == 0)
            {
                musicName = "Violet";
            }
            else if (game.CurrentWorldIndex == 1)
            {
                musicName = "Energize";
            }
            else if (game.CurrentWorldIndex == 2)
            {
                musicName = "Last Stand";
            }
            else if (game.CurrentWorldIndex == 3)
            {
                musicName = "Supernova";
            }
            // Comparing with game.currentSongName avoids reloading and restarting the track when
            // the next level is in the same world.
            if (game.currentSongName != musicName)
            {
                music = game.Content.Load<Song>("Audio/BGM/" + musicName);
                playMusic = true;
                game.currentSongName = musicName;
            }
            else
            {
                playMusic = false;
            }

            // The shader tag is optional. When it is absent or empty, Shader keeps its previous
            // value, which is null for a new Level.
            XmlNodeList nodeList = doc.GetElementsByTagName("shader");
            if (nodeList.Count > 0 && nodeList[0].InnerText.Length > 0)
            {
                Shader = nodeList[0].InnerText;
            }

            backgroundLayers = new BackgroundLayer[4];
            backgroundLayers[0] = new BackgroundLayer();
            backgroundLayers[1] = new BackgroundLayer();
            backgroundLayers[2] = new BackgroundLayer();
            backgroundLayers[3] = new BackgroundLayer();

            // All four tile grids get the full level size even when a layer holds only a few
            // objects.
            foregroundLayers = new ForegroundLayer[4];
            foregroundLayers[0] = new ForegroundLayer(sizeX, sizeY);
            foregroundLayers[1] = new ForegroundLayer(sizeX, sizeY);
            foregroundLayers[2] = new ForegroundLayer(sizeX, sizeY);
            foregroundLayers[3] = new ForegroundLayer(sizeX, sizeY);

            // LevelInfos must contain this id. The name is measured once here so that DrawHUD can
            // centre it on screen.
            levelName = game.LevelInfos[levelID].Name;
            levelNameSize = game.fontText.MeasureString(levelName);
            levelNumber = game.LevelInfos[levelID].Number;

            // The scrolling speed defaults to 300 and is replaced when scroll_speed has text.
            Camera.ScrollingSpeed = 300f;
            XmlNodeList scrollNodeList = doc.GetElementsByTagName("scroll_speed");
            if (scrollNodeList.Count > 0 && scrollNodeList[0].InnerText.Length > 0)
            {
                Camera.ScrollingSpeed = float.Parse(scrollNodeList[0].InnerText);
            }
            // Any non-empty scroll_direction text turns on vertical scrolling. The text itself is
            // not read.
            scrollNodeList = doc.GetElementsByTagName("scroll_direction");
            if (scrollNodeList.Count > 0 && scrollNodeList[0].InnerText.Length > 0)
            {                
                Camera.VerticalScrolling = true;
            }

            // bgcolor is optional. Its r, g and b attributes are parsed as integers for Color's
            // integer constructor.
            nodeList = doc.GetElementsByTagName("bgcolor");
            if (nodeList.Count > 0)
            {
                XmlAttributeCollection attributes = nodeList[0].Attributes;
                backgroundColor = new Color(int.Parse(attributes["r"].InnerText), int.Parse(attributes["g"].InnerText), int.Parse(attributes["b"].InnerText));
            }
            nodeList = doc.GetElementsByTagName("background");

            // The i-th background node fills backgroundLayers[i]. A node without children leaves
            // that layer without a texture, so Draw skips it.
            for (int i = 0; i < nodeList.Count; i++)
            {
                if (nodeList[i].HasChildNodes)
                {
                    XmlNodeList childNodeList = nodeList[i].ChildNodes;
                    // The children are read by position, not by name: texture, offset X, offset Y,
                    // repeat X, repeat Y, scrolling, autoscroll and scroll speed. Reordering them
                    // in the file would feed the wrong values.
                    backgroundLayers[i].Texture = game.Content.Load<Texture2D>("Textures/Backgrounds/" + childNodeList[0].InnerText);
                    backgroundLayers[i].OffsetX = int.Parse(childNodeList[1].InnerText);
                    backgroundLayers[i].OffsetY = int.Parse(childNodeList[2].InnerText);
                    backgroundLayers[i].RepeatX = bool.Parse(childNodeList[3].InnerText);
                    backgroundLayers[i].RepeatY = bool.Parse(childNodeList[4].InnerText);
                    backgroundLayers[i].Scrolling = bool.Parse(childNodeList[5].InnerText);
                    backgroundLayers[i].AutoScroll = bool.Parse(childNodeList[6].InnerText);
                    backgroundLayers[i].ScrollingSpeed = float.Parse(childNodeList[7].InnerText);
                }
            }

            // Exactly four layer nodes are read, and the j-th one fills foregroundLayers[j].
            // Children other than obj and aobj are ignored.
            nodeList = doc.GetElementsByTagName("layer");
            for (int j = 0; j < 4; j++)
            {
                XmlNode layerNodeIter = nodeList[j];
                XmlNodeList layerNodeList = layerNodeIter.ChildNodes;
                foreach (XmlNode infoNode in layerNodeList)
                {
                    if (infoNode.Name == "obj")
                    {
                        XmlAttributeCollection attributes = infoNode.Attributes;

                        int t = int.Parse(attributes["t"].Value);
                        int o = int.Parse(attributes["o"].Value);
                        int x = int.Parse(attributes["x"].Value);
                        int y = int.Parse(attributes["y"].Value);
                        // x and y are grid cells, so they must fall inside sizeX by sizeY. The
                        // optional ts attribute defaults to 0.
                        int ts = (attributes["ts"] != null) ? int.Parse(attributes["ts"].Value) : 0;
                        foregroundLayers[j].objects[x, y] = new GameObject(t, o, ts);
                    }
                    else if (infoNode.Name == "aobj")
                    {
                        XmlAttributeCollection attributes = infoNode.Attributes;

                        // An aobj node's first child holds a semicolon list of integers, so
                        // "3;4;5" becomes {3, 4, 5}. An empty text splits to a single empty
                        // string, and int.Parse throws on it. The second child is read the same
                        // way.
                        XmlNode tilesNode = infoNode.ChildNodes[0];
                        string[] tiles_array_string = tilesNode.InnerText.Split(';');
                        int[] tiles = new int[tiles_array_string.Length];
                        for (int i = 0; i < tiles_array_string.Length; i++)
                        {
                            tiles[i] = int.Parse(tiles_array_string[i]);
                        }

                        XmlNode onTouchNode = infoNode.ChildNodes[1];
                        string[] onTouches_array_string = onTouchNode.InnerText.Split(';');
                        int[] onTouches = new int[onTouches_array_string.Length];
                        for (int i = 0; i < onTouches_array_string.Length; i++)
                        {
                            onTouches[i] = int.Parse(onTouches_array_string[i]);
                        }

                        int x = int.Parse(attributes["x"].Value);
                        int y = int.Parse(attributes["y"].Value);
                        int ts = (attributes["ts"] != null) ? int.Parse(attributes["ts"].Value) : 0;
                        foregroundLayers[j].objects[x, y] = new ActionObject(tiles, onTouches, ts);
                    }
                }
            }

            // Sprites are built after the tile layers have been filled.
            LoadSprites();

            {
                // The first path node is required and sets the start point. A second node, if
                // present, sets midEntryPoint.
                XmlNodeList pathNodes = doc.GetElementsByTagName("path");
                startEntryPoint = new Point(int.Parse(pathNodes[0].Attributes["xpos"].Value), int.Parse(pathNodes[0].Attributes["ypos"].Value));
                if (pathNodes.Count > 1)
                {
                    midEntryPoint = new Point(int.Parse(pathNodes[1].Attributes["xpos"].Value), int.Parse(pathNodes[1].Attributes["ypos"].Value));
                }
                stream.Close();
            }
        }

        /// <summary>
        /// Clears the sprite list and rebuilds it from the stored document. This is how every Reset
        /// brings back collected and destroyed sprites in their starting state.
        /// </summary>
        private void LoadSprites()
        {
            sprites.Clear();
            XmlNodeList spriteNodes = doc.GetElementsByTagName("sprite");

            foreach (XmlNode node in spriteNodes)
            {
                XmlAttributeCollection attributes = node.Attributes;
                // Sprite coordinates are tiles, converted to pixels here. With a tile size of 32,
                // x = 5 becomes 160.
                int x = int.Parse(attributes["x"].Value) * HyperbolicGame.Tilesize;
                int y = int.Parse(attributes["y"].Value) * HyperbolicGame.Tilesize;
                string type = attributes["t"].Value;

                Vector2 position = new Vector2(x, y);
                spritePositions.Add(position);
                // The t attribute picks the sprite class. An unknown type adds its position to
                // spritePositions but creates no sprite.
                switch (type)
                {
                    // Powerup and ScantCoin read their first child node as an integer, and that
                    // child is required.
                    case "Powerup":
                        int powerup = int.Parse(node.ChildNodes[0].InnerText);
                        sprites.Add(new Powerup(powerup, position, this));
                        break;
                    // movingDir and movingInterval are required. SelectSingleNode returns null
                    // when a child is missing, and reading InnerText from null throws.
                    case "MovingPlatform":
                        int movingDir = int.Parse(node.SelectSingleNode("movingDir").InnerText);
                        int movingInterval = int.Parse(node.SelectSingleNode("movingInterval").InnerText);
                        sprites.Add(new MovingPlatform(position, movingDir, movingInterval, game.Content.Load<Texture2D>("Textures/Sprites/falling_block"), 4, this));
                        break;
                    case "GoalPoint":
                        sprites.Add(new GoalPoint(position, this));
                        break;
                    case "Star":
                        sprites.Add(new Star(position, this));
                        break;
                    case "ScantCoin":
                        int coinIndex = int.Parse(node.ChildNodes[0].InnerText);
                        sprites.Add(new ScantCoin(position, coinIndex, this));
                        break;
                    case "FallingBlock":
                        sprites.Add(new FallingBlock(position, this));
                        break;
                    // DeathCircle's children are optional, with defaults of distance 4 and
                    // clockwise rotation.
                    case "DeathCircle":
                        int distance = 4;
                        bool antiClockWise = false;
                        XmlNode distanceNode = node.SelectSingleNode("distance");
                        XmlNode ccwNode = node.SelectSingleNode("ccw");
                        if (distanceNode != null)
                            distance = int.Parse(distanceNode.InnerText);
                        if (ccwNode != null)
                            antiClockWise = bool.Parse(ccwNode.InnerText);
                        sprites.Add(new DeathCircle(position, distance, antiClockWise, this));
                        break;
                    case "BounceBall":
                        sprites.Add(new BounceBall(position, this));
                        break;
                    // HorizontalBall defaults to speed 35 and direction 1 when those children are
                    // absent.
                    case "HorizontalBall":
                        int hSpeed = 35;
                        int hDirection = 1;
                        XmlNode speedNode = node.SelectSingleNode("speed");
                        XmlNode directionNode = node.SelectSingleNode("direction");
                        if (speedNode != null)
                            hSpeed = int.Parse(speedNode.InnerText);
                        if (directionNode != null)
                            hDirection = int.Parse(directionNode.InnerText);
                        sprites.Add(new HorizontalBall(position, hSpeed, hDirection, this));
                        break;
                    // FireBlast defaults to a delay of 0, upright placement and a fire interval of
                    // 500 when those children are absent.
                    case "FireBlast":
                        int timeDelay = 0;
                        bool upsideDown = false;
                        int fireInterval = 500;
                        XmlNode timeDelayNode = node.SelectSingleNode("delay");
                        XmlNode upsideDownNode = node.SelectSingleNode("upsideDown");
                        XmlNode fireIntervalNode = node.SelectSingleNode("fireInterval");
                        if (timeDelayNode != null)
                            timeDelay = int.Parse(timeDelayNode.InnerText);
                        if (upsideDownNode != null)
                            upsideDown = bool.Parse(upsideDownNode.InnerText);
                        if (fireIntervalNode != null)
                            fireInterval = int.Parse(fireIntervalNode.InnerText);
                        sprites.Add(new FireBlast(position, timeDelay, upsideDown, fireInterval, this));
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Prefixes "Textures/", so "UI/medal_gold" loads Textures/UI/medal_gold.
        /// </summary>
        public Texture2D LoadTexture(string name)
        {
            return game.Content.Load<Texture2D>("Textures/" + name);
        }

        /// <summary>
        /// Restarts the run without reloading the file: player, camera, sprites, timer and attempt
        /// count. It is called by the constructor and by Update once the restart fade has finished.
        /// </summary>
        public void Reset()
        {
            // The player starts 100 pixels above the top of the start tile. With a start of (2,
            // 10) and a tile size of 32, the result is (64, 220).
            Vector2 entryPoint = new Vector2(startEntryPoint.X * HyperbolicGame.Tilesize
                , startEntryPoint.Y * HyperbolicGame.Tilesize - 100);

            player.Init();
            // Position is assigned after Init, so the entry point is the last value set here.
            player.Position = entryPoint;

            this.Camera.Reset();
            LoadSprites();

            // The finished run's time is moved into totalLevelTime for the next SaveStats before
            // the timer restarts at zero.
            totalLevelTime += levelTimer;
            levelTimer = 0;

            attempts++;
            
        }

        /// <summary>
        /// Starts the red restart overlay at 0.7 opacity. Update then fades it and calls Reset
        /// about 500 ms later.
        /// </summary>
        public void Cancel()
        {
            levelRestarting = true;
            alphaBlendingValue = 0.7f;
        }

        public void Retry()
        {
            // Presetting the timer to 500 means the first Update that reaches the restart check
            // pushes it past 500 and resets at once, without the half-second delay that Cancel
            // alone gives.
            levelRestartingTimer = 500;
            Cancel();
        }

        /// <summary>
        /// Ends the run: records the time and best time, saves, picks the next level and sets up
        /// the completion screen that Update and DrawHUD then play out over levelEndingTimer.
        /// </summary>
        public void Finish()
        {

            // The counter goes 0, 1, 2, and on the finish that finds it at 2 an interstitial ad is
            // shown and the counter returns to 0. Starting from 0, that is the third finish.
            if (game.AdFrequencyCount == 2)
            {
                game.ShowInterstitialAd();
                game.AdFrequencyCount = 0;
            }
            else
            {
                game.AdFrequencyCount += 1;
            }

            // Clearing the sprites stops all sprite updates and drawing during the completion
            // screen. A retry restores them through Reset.
            sprites.Clear();
            EndTime = TimeSpan.FromMilliseconds(levelTimer);
            LevelEnding = true;
            levelEndingTimer = 0;
            player.Controllable = false;

            game.PlaySound("level_finished", 1f);

            LevelInfo levelInfo = game.LevelInfos[levelID];

            levelInfo.Finished = true;
            // A BestTime of zero means no time has been stored yet. For example, a stored 42 s is
            // replaced by a new 40 s but kept against a new 45 s.
            if (levelInfo.BestTime == TimeSpan.Zero || EndTime < levelInfo.BestTime)
                levelInfo.BestTime = EndTime;
            // The current run's time is added here because Reset, which normally adds it, is not
            // called when a level is finished. A retry from the completion screen zeroes
            // levelTimer before Reset runs.
            totalLevelTime += levelTimer;
            SaveStats();
            // The last level switches the game to the finished screen. The next-level steps below
            // still run.
            if (levelID == "space03")
            {
                Paused = true;
                MediaPlayer.Pause();
                game.GameState = HyperbolicGame.State.GameFinishedScreen;
                game.GameFinishedScreen.Init();
            }

            // The next level is found in this order. In world 3 there is never one. Otherwise it
            // is the following id in the world's list. At the end of a world it is the first level
            // of the next world, which also advances CurrentWorldIndex. With ten levels, finishing
            // index 9 gives 10, which is not below 10, so the first level of the next world is
            // chosen.
            List<string> levelIDs = game.LevelIDList[game.CurrentWorldIndex];
            int nextLevelIndex = levelIDs.IndexOf(levelID) + 1;
            if (game.CurrentWorldIndex == 3)
            {
                nextLevelID = "NAN";
            }
            else if (nextLevelIndex < levelIDs.Count)
            {
                nextLevelID = levelIDs[nextLevelIndex];
            }
            else if (game.CurrentWorldIndex + 1 < game.WorldInfos.Count)
            {
                game.CurrentWorldIndex += 1;
                game.LevelSelectionMenu.Init(game.CurrentWorldIndex);
                levelIDs = game.LevelIDList[game.CurrentWorldIndex];
                nextLevelID = levelIDs[0];
            }
            else
            {
                nextLevelID = "NAN";
            }
            // The next level id is stored before UpdateSavegame, so the savegame points at it.
            game.CurrentLevelID = nextLevelID;
            game.UpdateSavegame();

            // The animated title is created anew on each finish and is updated by Update only
            // while LevelEnding is set.
            levelCompletedAnimatedFont = new AnimatedFont(fontHUD, "LEVEL COMPLETED",
                Color.White, new Vector2(1000, 1000), new Vector2(250, 100), 2f, 0, this);

            string medalTextureName = "";
            // Medal values 1 to 3 map to bronze, silver and gold texture names under Textures/UI.
            switch (levelInfo.AchievedMedal)
            {
                case 1: medalTextureName = "medal_bronze"; break;
                case 2: medalTextureName = "medal_silver"; break;
                case 3: medalTextureName = "medal_gold"; break;
                default: break;
            }
            // The medal starts 1200 pixels above the screen. Update begins moving it only after
            // one second of the completion screen.
            medalHudObject = new FallingHUDObject(new Vector2(360, -1200), 180, LoadTexture("UI/" + medalTextureName), 250, 250, this);
            levelEndingEffects.Add(new ParticleExplosion(new Vector2(485, 305), this));
        }

        private void SaveStats()
        {
            // Only what was added since the last save goes into the totals.
            game.TotalAttemps += attempts - savedAttempts;
            // For example, with attempts 5 and savedAttempts 3, the totals gain 2. Zeroing
            // totalLevelTime keeps the same time from being added twice.
            game.TotalPlayTime += TimeSpan.FromMilliseconds(totalLevelTime);
            savedAttempts = attempts;
            totalLevelTime = 0;
            game.UpdateSavegame();
        }

        /// <summary>
        /// Takes tile coordinates, not pixels, and returns a Blocks value for that cell.
        /// </summary>
        public int GetCollision(int xpos, int ypos)
        {
            GameObject cell;
            // Columns left or right of the map report SOLID, unlike rows outside the map, which
            // report EMPTY or FALL.
            if (xpos < 0 || xpos >= sizeX)
            {
                return Blocks.SOLID;
            }
            // Anything above the top of the map reports EMPTY, the same value as an empty cell, so
            // the player can jump above row 0 without being stopped.
            if (ypos < 0)
            {
                return Blocks.EMPTY;
            }
            else if (ypos >= sizeY)
            {
                // Rows below the grid are empty for the first three (ypos - sizeY of 0 to 2) and a
                // fatal fall from the fourth on. With sizeY = 12, ypos 12..14 returns EMPTY and
                // ypos 15 sets isFallingIntoDeath and returns FALL.
                if (ypos - sizeY > 2)
                {
                    player.isFallingIntoDeath = true;
                    return Blocks.FALL;
                }
                else
                {
                    return Blocks.EMPTY;
                }
            }

            // Layers are searched front to back from 0 to 3. An empty cell, or a cell whose
            // OnTouch is EMPTY, falls through to the next layer, so the first cell with any other
            // OnTouch value decides. Layer 3 is returned even when its OnTouch is EMPTY, and a cell
            // empty in all four layers reports EMPTY.
            cell = foregroundLayers[0].objects[xpos, ypos];
            if (cell == null || cell.OnTouch == Blocks.EMPTY)
            {
                cell = foregroundLayers[1].objects[xpos, ypos];
                if (cell == null || cell.OnTouch == Blocks.EMPTY)
                {
                    cell = foregroundLayers[2].objects[xpos, ypos];
                    if (cell == null || cell.OnTouch == Blocks.EMPTY)
                    {
                        cell = foregroundLayers[3].objects[xpos, ypos];
                        if (cell == null)
                        {
                            return Blocks.EMPTY;
                        }
                    }
                }
            }
            return cell.OnTouch;
        }

        /// <summary>
        /// Order of each frame: pause check, loading hold, player, then either the completion
        /// screen or the camera, sprites, effects, loading fade, restart fade and intro hints.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed && !Paused)
            {
                Paused = true;
            }

            // While paused, every timer and update stops, including levelTimer and the fades.
            if (Paused)
                return;

            float msElapsed = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            float secondsElapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // For the first 1500 ms nothing but this timer moves, and the black title overlay
            // stays at full opacity.
            if (levelLoadingTimer < 1500)
            {
                levelLoadingTimer += msElapsed;
                return;
            }

            // The player is updated even during the completion screen, which returns before the
            // camera and sprites are updated.
            player.Update(gameTime);

            if (LevelEnding)
            {
                levelEndingTimer += secondsElapsed;
                levelCompletedAnimatedFont.Update(gameTime);
                // The completion screen follows a timeline: the medal falls after 1 s, explosion
                // effects run after 1.5 s, the buttons respond after 2 s, and the overlay darkens
                // after 3 s until it reaches at least 0.9.
                if (levelEndingTimer > 1)
                {
                    medalHudObject.Update(gameTime);
                }
                if (levelEndingTimer > 1.5f)
                {
                    // Removing by index while walking forward skips the element after each removed
                    // one until the next frame. The same pattern is used for the effect lists below.
                    for (int i = 0; i < levelEndingEffects.Count; i++)
                    {
                        ParticleEffect effect = levelEndingEffects[i];
                        effect.Update(gameTime);
                        if (effect.IsDead)
                            levelEndingEffects.Remove(effect);
                    }
                }
                if (levelEndingTimer > 2) //allows the player to interact instead of pressing by accident resume button
                {
                    TouchCollection touches = TouchPanel.GetState();
                    foreach (TouchLocation touch in touches)
                    {
                        Vector2 touchLocation = new Vector2(touch.Position.X / HyperbolicGame.Relation.X, touch.Position.Y / HyperbolicGame.Relation.Y);
                        // Touches are scaled into the buttons' coordinate space before hit
                        // testing. Resume either builds the next Level with the same player or,
                        // when nextLevelID is "NAN" or unknown, returns to level selection with
                        // the menu song.
                        if (buttonCompletedResume.Contains(touchLocation))
                        {
                            if (game.LevelInfos.ContainsKey(nextLevelID))
                                game.Level = new Level(nextLevelID, player, game);
                            else
                            {
                                MediaPlayer.Play(game.menuSong);
                                game.currentSongName = "Menu Melancholy";
                                game.LevelSelectionMenu.Reload();
                                game.GameState = HyperbolicGame.State.LevelSelection;
                            }
                        }
                        // levelTimer is zeroed before Retry, so the Reset that follows adds
                        // nothing more to totalLevelTime, because Finish has already counted this
                        // run.
                        if (buttonCompletedRetry.Contains(touchLocation))
                        {
                            LevelEnding = false;
                            levelTimer = 0;
                            Retry();
                        }
                        if (buttonCompletedQuit.Contains(touchLocation))
                        {
                            MediaPlayer.Play(game.menuSong);
                            game.currentSongName = "Menu Melancholy";
                            game.LevelSelectionMenu.Reload();
                            game.GameState = HyperbolicGame.State.LevelSelection;
                        }
                    }
                }
                if (levelEndingTimer > 3 && alphaBlendingValue < 0.9f)
                {
                    alphaBlendingValue += secondsElapsed;
                }
                return;
            }
            else
            {
                // levelTimer only advances during normal play, so the completion screen does not
                // add to the run time.
                levelTimer += msElapsed;
            }


            Camera.Update(gameTime);

            // Standing is cleared before the sprite pass, so it stays false this frame unless
            // something set during the frame turns it back on.
            player.Standing = false;

            // Each unordered pair of sprites is tested once, with j always after i. Both sprites
            // receive the same collision side. A sprite collected this frame still takes part in
            // its collisions before it is removed.
            for (int i = 0; i < sprites.Count; i++)
            {
                Sprite sprite = sprites[i];
                sprite.Update(gameTime);
                for (int j = i + 1; j < sprites.Count; j++)
                {
                    Sprite otherSprite = sprites[j];
                    int collisionSide = sprite.Collides(otherSprite.Rect);
                    if (collisionSide != Collision.NONE)
                    {
                        sprite.OnSpriteCollision(collisionSide, otherSprite);
                        otherSprite.OnSpriteCollision(collisionSide, sprite);
                    }
                }
                // Removing a collected sprite and stepping i back by one keeps the following
                // sprite from being skipped.
                if (sprite is ICollectable)
                {
                    ICollectable collectable = (ICollectable)sprite;
                    if (collectable.Collected)
                    {
                        sprites.Remove(sprite);
                        i--;
                    }
                }
            }
            if (powerupAnimatedFont != null)
            {
                powerupAnimatedFont.Update(gameTime);
            }


            for (int i = 0; i < gfxEffects.Count; i++)
            {
                GFXEffect effect = gfxEffects[i];
                effect.Update(gameTime);
                if (effect.Done)
                    gfxEffects.Remove(effect);
            }

            for (int i = 0; i < particleEffects.Count; i++)
            {
                ParticleEffect effect = particleEffects[i];
                effect.Update(gameTime);
                if (effect.IsDead)
                    particleEffects.Remove(effect);
            }

            // Between 1500 and 2500 ms, play runs while the black overlay fades. Starting from 1
            // and losing elapsed seconds each frame, it reaches about 0 after that one second.
            if (levelLoadingTimer < 2500)
            {
                levelLoadingTimer += msElapsed;
                alphaBlendingValue -= secondsElapsed;
            }


            // After Cancel, the overlay drops from 0.7 by elapsed seconds over the 500 ms wait, so
            // it is near 0.2 when Reset runs.
            if (levelRestarting)
            {
                levelRestartingTimer += msElapsed;
                alphaBlendingValue -= secondsElapsed;

                if (levelRestartingTimer > 500)
                {
                    levelRestarting = false;
                    levelRestartingTimer = 0;
                    Reset();
                }
            }

            // On the intro level, the run hint appears after 1 s if the player has not run, and
            // the jump hint after 3 s if the player has not jumped. Both show only while the
            // player is left of x 768. The alpha follows sin(levelTimer / 100), a pulse of about
            // 628 ms.
            if (levelID == "intro01")
            {
                controlHelpRun = levelTimer > 1000 && !player.hasRun;
                controlHelpJump = levelTimer > 3000 && !player.hasJumped;

                if (player.Position.X < 768)
                {
                    if (controlHelpRun || controlHelpJump)
                        controlHelpAlpha = (float)Math.Sin(levelTimer / 100);
                    else
                        controlHelpAlpha = 0;
                }
                else
                    controlHelpAlpha = 0;
            }
        }

        /// <summary>
        /// Draws, back to front: background layers, tile layers 0 to 3, on-screen sprites, graphics
        /// effects, particle effects, then the player on top.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            // A positive camera X is treated as 0. Otherwise the camera's absolute position in
            // pixels gives the first visible tile column and row.
            int xPos = (int)Math.Abs(Camera.Position.X);
            int yPos = (int)Math.Abs(Camera.Position.Y);
            if (Camera.Position.X > 0)
            {
                xPos = 0;
            }
            int cameraTilePosX = xPos / HyperbolicGame.DrawingTilesize;
            int cameraTilePosY = yPos / HyperbolicGame.DrawingTilesize;

            foreach (BackgroundLayer layer in backgroundLayers)
            {
                int backgroundRowCount, backgroundColCount;

                if (layer.Texture != null)
                {
                    // Despite its name, backgroundRowCount is the number of copies across the
                    // screen width, plus two spare. For example, a 1280 width and a 512-wide
                    // texture give 2 + 2 = 4 copies, added to the number of texture widths already
                    // scrolled past.
                    backgroundRowCount = HyperbolicGame.Width / layer.Texture.Width + 2;
                    backgroundColCount = HyperbolicGame.Height / layer.Texture.Height + 1;

                    // Each copy is placed from xPos, the camera's X, plus the layer's offset, so
                    // copies start at the left edge of the view.
                    int scrollPosition = xPos / layer.Texture.Width;
                    if (layer.RepeatX)
                    {
                        for (int i = 0; i < scrollPosition + backgroundRowCount; i++)
                            spriteBatch.Draw(layer.Texture, new Vector2(xPos + layer.OffsetX + i * layer.Texture.Width, yPos + layer.OffsetY), Color.White);
                    }
                    else
                        spriteBatch.Draw(layer.Texture, new Vector2(xPos + layer.OffsetX, yPos + layer.OffsetY), Color.White);
                    // Vertical repeats start at i = 1 because the row at i = 0 has already been
                    // drawn above. They add rows below up to the screen height.
                    if (layer.RepeatY)
                    {

                        if (layer.RepeatX)
                        {
                            for (int j = 0; j < scrollPosition + backgroundRowCount; j++)
                            {
                                for (int i = 1; i < backgroundColCount; i++)
                                {
                                    spriteBatch.Draw(layer.Texture, new Vector2(xPos + layer.OffsetX + j * layer.Texture.Width, yPos + layer.OffsetY + i * layer.Texture.Height), Color.White);
                                }
                            }
                        }
                        else
                        {
                            for (int i = 1; i < backgroundColCount; i++)
                            {
                                spriteBatch.Draw(layer.Texture, new Vector2(xPos + layer.OffsetX, yPos + layer.OffsetY + i * layer.Texture.Height), Color.White);
                            }
                        }
                    }
                }
            }

            for (int k = 0; k < 4; k++)
            {
                // Only tiles inside the camera window, plus two spare in each direction, are
                // drawn.
                for (int i = cameraTilePosX; i < sizeX && i < cameraTilePosX + HyperbolicGame.Width / HyperbolicGame.DrawingTilesize + 2; i++)
                    for (int j = cameraTilePosY; j < sizeY && j < cameraTilePosY + HyperbolicGame.Height / HyperbolicGame.DrawingTilesize + 2; j++)
                    {
                        GameObject cell = foregroundLayers[k].objects[i, j];

                        if (cell != null)
                        {
                            // The tile index is read left to right, top to bottom across the
                            // tileset. A 256-wide tileset with 32-pixel tiles has 8 columns, so
                            // tile 19 is column 3, row 2, giving a source at (96, 64). The
                            // destination is scaled to DrawingTilesize.
                            Texture2D tileset = game.TilesetTextures[cell.TilesetIndex];
                            spriteBatch.Draw(tileset, new Rectangle(i * HyperbolicGame.DrawingTilesize, j * HyperbolicGame.DrawingTilesize, HyperbolicGame.DrawingTilesize, HyperbolicGame.DrawingTilesize),
                                new Rectangle(cell.Tile % (tileset.Width / HyperbolicGame.Tilesize) * HyperbolicGame.Tilesize, cell.Tile / (tileset.Width / HyperbolicGame.Tilesize) * HyperbolicGame.Tilesize, HyperbolicGame.Tilesize, HyperbolicGame.Tilesize), Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0f);
                        }
                    }
            }

            // Only sprites reporting isOnScreen for the camera's tile position are drawn. Effects
            // are drawn without that check.
            foreach (Sprite sprite in sprites)
                if (sprite.isOnScreen(cameraTilePosX, cameraTilePosY))
                    sprite.Draw(spriteBatch);
            foreach (GFXEffect effect in gfxEffects)
                effect.Draw(spriteBatch);
            foreach (ParticleEffect effect in particleEffects)
                effect.Draw(spriteBatch);
            player.Draw(spriteBatch);
        }

        /// <summary>
        /// Draws screen-space overlays in order: timer, attempt count, powerup text, loading title,
        /// restart flash, completion screen, and the pause screen last so it covers everything.
        /// </summary>
        public void DrawHUD(SpriteBatch spriteBatch)
        {
            // The timer uses mm:ss.ff, so 83450 ms shows as 01:23.45.
            FontHelper.DrawStringWithOutline(spriteBatch, game.fontText, TimeSpan.FromMilliseconds(levelTimer).ToString(@"mm\:ss\.ff"), timerPosition, Color.Black, Color.LightBlue, 0f, Vector2.Zero, 1f, SpriteEffects.None, 4);
            FontHelper.DrawStringWithOutline(spriteBatch, game.fontText, "Attempt " + attempts, new Vector2(timerPosition.X, timerPosition.Y + 40), Color.Black, Color.LightBlue, 0f, Vector2.Zero, 0.6f, SpriteEffects.None, 4);
            if (powerupAnimatedFont != null)
            {
                powerupAnimatedFont.Draw(spriteBatch);
            }
            // The title overlay shows the level name centred and a "world-level" label. World
            // index 1 with level number 4 reads "2-4". Both fade with alphaBlendingValue.
            if (levelLoadingTimer < 2500)
            {
                spriteBatch.Draw(blendingTexture, new Rectangle(0, 0, HyperbolicGame.Width, HyperbolicGame.Height), Color.Black * alphaBlendingValue);


                spriteBatch.DrawString(game.fontText, levelName,
                (new Vector2(HyperbolicGame.Width, HyperbolicGame.Height) - levelNameSize) / 2,
                Color.White * alphaBlendingValue);
                spriteBatch.DrawString(game.fontText, (game.CurrentWorldIndex + 1) + "-" + levelNumber,
                    new Vector2(HyperbolicGame.Width / 2 - 25, HyperbolicGame.Height / 2 - levelNameSize.Y),
                    Color.White * alphaBlendingValue, 0f, Vector2.Zero, 0.65f, SpriteEffects.None, 1f);
            }
            // The red flash is drawn only while the restart timer runs, so any opacity left over
            // after Reset does not show.
            if (levelRestarting)
            {
                spriteBatch.Draw(blendingTexture, new Rectangle(0, 0, HyperbolicGame.Width, HyperbolicGame.Height), Color.DarkRed * alphaBlendingValue);
            }

            // The completion panel reveals its parts in stages: time at 0.5 s, attempts at 1 s,
            // and resume, retry and quit at 1.5, 1.75 and 2 s. Update only accepts button touches
            // after 2 s.
            if (LevelEnding)
            {

                spriteBatch.Draw(blendingTexture, new Rectangle(0, 0, HyperbolicGame.Width, HyperbolicGame.Height), Color.Black * alphaBlendingValue);
                spriteBatch.Draw(levelCompletedTexture, new Rectangle(240, 100, 800, 550), Color.White);
                levelCompletedAnimatedFont.Draw(spriteBatch);
                medalHudObject.Draw(spriteBatch);

                foreach (ParticleEffect effect in levelEndingEffects)
                    effect.Draw(spriteBatch);

                // The time shown is levelTimer, which stops advancing while LevelEnding is set, so
                // it equals the EndTime stored in Finish.
                if (levelEndingTimer > 0.5f)
                    spriteBatch.DrawString(game.fontNumbers, TimeSpan.FromMilliseconds(levelTimer).ToString(@"mm\:ss\.ff"), new Vector2(730, 290), Color.Black);
                if (levelEndingTimer > 1)
                {
                    spriteBatch.DrawString(game.fontNumbers, attempts.ToString(), new Vector2(730, 355), Color.Black);
                }
                if (levelEndingTimer > 1.5f)
                {
                    buttonCompletedResume.Draw(spriteBatch);
                }
                if (levelEndingTimer > 1.75f)
                {
                    buttonCompletedRetry.Draw(spriteBatch);
                }
                if (levelEndingTimer > 2f)
                {
                    buttonCompletedQuit.Draw(spriteBatch);
                }
            }

            if (Paused)
            {
                spriteBatch.Draw(pauseScreenTexture, new Rectangle(100, 100, 1000, 500), Color.White);
                buttonPauseResume.Draw(spriteBatch);
                buttonPauseQuit.Draw(spriteBatch);
                buttonPauseRetry.Draw(spriteBatch);
            }
        }

        /// <summary>
        /// Draws the four touch buttons at half opacity. On the intro level, highlighted copies are
        /// drawn over them using the pulsing alpha from Update.
        /// </summary>
        public void DrawButtons(SpriteBatch spriteBatch)
        {
            buttonLeft.Draw(spriteBatch, (Color.White * 0.5f));
            buttonRight.Draw(spriteBatch, (Color.White * 0.5f));
            buttonJump.Draw(spriteBatch, (Color.White * 0.5f));
            buttonPause.Draw(spriteBatch, (Color.White * 0.5f));

            if (levelID == "intro01")
            {
                if (controlHelpRun)
                {
                    buttonLeft.Draw(spriteBatch, Color.LightBlue * controlHelpAlpha);
                    buttonRight.Draw(spriteBatch, Color.LightBlue * controlHelpAlpha);
                }
                if (controlHelpJump)
                {
                    buttonJump.Draw(spriteBatch, Color.LightBlue * controlHelpAlpha);
                }
            }
        }

        /// <summary>
        /// Same half-opacity buttons, drawn with a scaling relation. This overload draws no intro
        /// hints.
        /// </summary>
        public void DrawButtons(SpriteBatch spriteBatch, Vector2 relation) //draws buttons with resolution independency
        {
            buttonLeft.Draw(spriteBatch, (Color.White * 0.5f), relation);
            buttonRight.Draw(spriteBatch, (Color.White * 0.5f), relation);
            buttonJump.Draw(spriteBatch, (Color.White * 0.5f), relation);
            buttonPause.Draw(spriteBatch, (Color.White * 0.5f), relation);
        }
    }
}
