/*
 * Runs the game loop, switching among four screens (level, level selection, main menu, finished
 * screen) through GameState. LoadContent reads a semicolon-separated level list into per-world ID
 * lists and a shared LevelInfo dictionary. It then restores progress from a savegame in isolated
 * storage, or creates one with defaults. Update runs the active screen, handles pause-menu touches
 * and the Back button, and defers leaving a level through backToMenu until the next Update. Draw
 * renders each screen into a fixed 1280x720 render target and stretches it to the device; touch
 * input is divided by Relation to map back into that space.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.IsolatedStorage;
using System.Xml.Linq;


using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Audio;
using global::Android.Gms.Ads;


namespace Hyperbolic
{
	/// <summary>
	/// This is the main type for your game
	/// </summary>
	public class HyperbolicGame : Microsoft.Xna.Framework.Game
	{
		/// <summary>
		/// Actual viewport size in device pixels, filled in Initialize; the final blit in Draw
		/// stretches the render target to this rectangle.
		/// </summary>
		public static Point Resolution = new Point();
		
		/// <summary>
		/// Virtual design resolution: both render targets are created at this size, so screen
		/// content is drawn in these coordinates whatever the device is.
		/// </summary>
		public static int Width = 1280;
		public static int Height = 720;
				
		public static int Tilesize = 64;
		public static int DrawingTilesize = 64;
		
		/// <summary>
		/// Per-axis scale from virtual to device pixels. For example, a 1920x1080 viewport gives
		/// (1920/1280, 1080/720) = (1.5, 1.5).
		/// </summary>
		public static Vector2 Relation;
		
		public enum State
		{
			Level,
			LevelSelection,
			MainMenu,
			GameFinishedScreen
		}
		
		/// <summary>
		/// Set while handling input in a level and consumed at the start of the next Update, which
		/// reloads level selection, switches state and clears the flag.
		/// </summary>
		bool backToMenu = false;
		
		public State GameState
		{
			get;
			set;
		}
		
		Player player;
		
		public Player Player
		{
			get{return player;}
			set{player = value;}
		}
		
		Level level;
		
		public Level Level
		{
			get{return level;}
			set{level = value;}
		}
		
		MainMenu menu;
		
		public MainMenu Menu
		{
			get{return menu;}
			set{menu = value;}
		}
		
		public LevelSelectionMenu LevelSelectionMenu
		{
			get;
			set;
		}
		
		public GameFinishedScreen GameFinishedScreen
		{
			get;
			set;
		}
		
		/// <summary>
		/// Keyed by the level ID from level_list.txt. Savegame loading and UpdateSavegame read and
		/// change these same LevelInfo objects, so progress lives here between saves.
		/// </summary>
		Dictionary<string, LevelInfo> levelInfos;
		
		public Dictionary<string, LevelInfo> LevelInfos
		{
			get { return levelInfos;}
		}
		
		/// <summary>
		/// Holds one inner list per "#WORLD" section, with level IDs in file order; the outer index
		/// is the world index counted from 0.
		/// </summary>
		public List<List<string>> LevelIDList
		{
			get;
			set;
		}
		
		public string CurrentLevelID
		{
			get;
			set;
		}
		
		public List<WorldInfo> WorldInfos
		{
			get;
			set;
		}
		
		public int CurrentWorldIndex
		{
			get;
			set;
		}
		
		public SpriteFont fontText;	
		public SpriteFont fontNumbers;
		public SpriteFont fontNumbersBig;
		
		public Texture2D blankTexture;
		
		public int TotalAttemps
		{
			get;
			set;
		}
		
		public TimeSpan TotalPlayTime
		{
			get;
			set;
		}
		
		public List<Texture2D> TilesetTextures
		{
			get;
			set;
		}
		
		bool playMusic = false;
		
		public bool PlayMusic
		{
			get{return playMusic;}
			// Setting this also changes MediaPlayer.Volume at once: false mutes the current song
			// without stopping it, and true restores MusicVolume.
			set
			{
				playMusic = value;
				if(value == true)
				{
					MediaPlayer.Volume = MusicVolume;
				}
				else
				{
					MediaPlayer.Volume = 0.0f;
				}
			}
		}
		
		public bool PlaySFX
		{
			get;
			set;
		}
		
		public static float MusicVolume = 0.7f;
		
		public Dictionary<string, SoundEffect> SoundEffects
		{
			get;
			set;
		}
		
		public Song menuSong;
		
		public string currentSongName;
		
		GraphicsDeviceManager graphics;
		SpriteBatch spriteBatch;
		
		Effect shader;
		
		public int AdFrequencyCount
		{
			get;
			set;
		}
		
		RenderTarget2D renderTarget;
		RenderTarget2D renderTargetHUD;
		
		/// <summary>
		/// Requests fullscreen, landscape-left output with multisampling; the game starts on the
		/// main menu.
		/// </summary>
		public HyperbolicGame()
		{
			graphics = new GraphicsDeviceManager(this);
			graphics.PreferMultiSampling = true;
			graphics.IsFullScreen = true;
			
			graphics.SupportedOrientations = DisplayOrientation.LandscapeLeft;
			graphics.ApplyChanges();
			
			Content.RootDirectory = "Content";
			
			GameState = State.MainMenu;
		}

		/// <summary>
		/// Allows the game to perform any initialization it needs to before starting to run.
		/// This is where it can query for any required services and load any non-graphic
		/// related content.  Calling base.Initialize will enumerate through any components
		/// and initialize them as well.
		/// </summary>
		protected override void Initialize()
		{			
			// In XNA/MonoGame, base.Initialize also calls LoadContent, so the resolution values
			// below are set after content and menus have been created.
			base.Initialize();
			
			Resolution.X = this.GraphicsDevice.Viewport.Width;
			Resolution.Y = this.GraphicsDevice.Viewport.Height;
			
			Relation = new Vector2((float)Resolution.X / Width, (float)Resolution.Y / Height);
			
			// Matches the back buffer to the viewport, so the stretched render target fills the
			// screen exactly.
			graphics.PreferredBackBufferWidth = Resolution.X;
			graphics.PreferredBackBufferHeight = Resolution.Y;
			graphics.ApplyChanges();
			
			// Only free drags and taps are reported as gestures; raw touch state is read
			// separately in Update.
			TouchPanel.EnabledGestures = GestureType.FreeDrag | GestureType.Tap;
		}

		/// <summary>
		/// LoadContent will be called once per game and is the place to load
		/// all of your content.
		/// </summary>
		protected override void LoadContent()
		{	
			levelInfos = new Dictionary<string, LevelInfo>();
			LevelIDList = new List<List<string>>();
			{
				Stream file = TitleContainer.OpenStream("Content/Levels/level_list.txt");
				
				using(StreamReader reader = new StreamReader(file))
				{
					string line;
					
					// Starts at -1 so the first "#WORLD" header moves it to index 0. The file is
					// expected to open with a header, or LevelIDList[-1] throws.
					int currentWorld = -1;
					// Level numbers count from 1 and restart at each world.
					int levelCount = 1;
					
					while((line = reader.ReadLine()) != null)
					{
						//a new world has been found
						if(line.StartsWith("#WORLD"))
						{
							currentWorld++;
							levelCount = 1;
							LevelIDList.Add(new List<string>());
							
							//skip the "#WORLD X worldname" line
							line = reader.ReadLine();
						}
						
						// After a header, this is the line that follows it. Each level line is
						// "id;name;silverTime;goldTime", with times in TimeSpan.Parse format.
						string[] parts = line.Split(';');
						
						LevelIDList[currentWorld].Add(parts[0]);
						
						// For example, "a1;Start;00:00:45;00:00:30" as the third line of a world
						// gives Number 3, a 45 s silver time and a 30 s gold time. A repeated ID
						// throws from Dictionary.Add.
						levelInfos.Add(parts[0], new LevelInfo(){Name = parts[1], Number = levelCount, TimeForSilver = TimeSpan.Parse(parts[2]), TimeForGold = TimeSpan.Parse(parts[3])});
						
						levelCount++;
					}
				}
				
				file.Close();
			}
			
			{
				// Savegame layout, one value per line: current level ID, music flag, SFX flag,
				// total attempts, total play time, then "id;bestTime" for each finished level.
				IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication();
				
				if(storage.FileExists("savegame.dat"))
				{
					Stream file = storage.OpenFile("savegame.dat", FileMode.Open);
					
					using(StreamReader reader = new StreamReader(file))
					{			
						CurrentLevelID = reader.ReadLine();
						PlayMusic = bool.Parse(reader.ReadLine());
						PlaySFX = bool.Parse(reader.ReadLine());
						
						TotalAttemps = int.Parse(reader.ReadLine());
						TotalPlayTime = TimeSpan.Parse(reader.ReadLine());
						
						string line;
						
						// Level records end at end of file or at the first empty line.
						while((line=reader.ReadLine()) != null && line != "")
						{
							Console.WriteLine(line);
							
							string[] parts = line.Split(';');
							
							string name = parts[0];
							
							// IDs that are no longer in the level list are skipped, so loading
							// does not fail on them.
							if(levelInfos.ContainsKey(name))
							{
								LevelInfo info = levelInfos[name];
								
								info.Finished = true;
								info.BestTime = TimeSpan.Parse(parts[1]);
							}
						}
					}
					
					file.Close();
				}
				else
				{
					// On first run the file is created and written at once with defaults, so it
					// exists on the next launch. Attempts and play time keep their zero defaults.
					IsolatedStorageFileStream fileStream = storage.CreateFile("savegame.dat");
					
					CurrentLevelID = "intro01";
					
					PlayMusic = true;
					PlaySFX = true;
					
					// This overload disposes the writer and closes the stream itself.
					UpdateSavegame(fileStream);					
				}
				
				// Four worlds, listed in the same order as the tileset textures loaded below.
				WorldInfos = new List<WorldInfo>();
				WorldInfos.Add(new WorldInfo(){Number = 1, Name = "Downtown"});
				WorldInfos.Add(new WorldInfo(){Number = 2, Name = "Factory"});
				WorldInfos.Add(new WorldInfo(){Number = 3, Name = "Hell"});
				WorldInfos.Add(new WorldInfo(){Number = 4, Name = "Outer Space"});
				
				fontText = Content.Load<SpriteFont>("moire");
				fontNumbers = Content.Load<SpriteFont>("haettenschweiler");
				fontNumbersBig = Content.Load<SpriteFont>("haettenschweiler_big");
				
				blankTexture = Content.Load<Texture2D>("Textures/UI/blank_texture");
				
				SoundEffects = new Dictionary<string, SoundEffect>();
				
				// These keys are the names PlaySound accepts; any other name throws
				// KeyNotFoundException there.
				SoundEffects.Add("menu_bling", Content.Load<SoundEffect>("Audio/SFX/menu_bling"));
				SoundEffects.Add("menu_enter", Content.Load<SoundEffect>("Audio/SFX/menu_enter"));
				SoundEffects.Add("victory_fanfare", Content.Load<SoundEffect>("Audio/SFX/victory_fanfare"));
				SoundEffects.Add("player_jump", Content.Load<SoundEffect>("Audio/SFX/player_jump"));
				SoundEffects.Add("player_landing", Content.Load<SoundEffect>("Audio/SFX/player_landing"));
				SoundEffects.Add("level_finished", Content.Load<SoundEffect>("Audio/SFX/level_finished"));
				SoundEffects.Add("powerup_collected", Content.Load<SoundEffect>("Audio/SFX/powerup_collected"));
				SoundEffects.Add("player_death", Content.Load<SoundEffect>("Audio/SFX/player_death"));
				
				menuSong = Content.Load<Song>("Audio/BGM/Menu Melancholy");
				
				spriteBatch = new SpriteBatch(GraphicsDevice);
				
				Menu = new MainMenu(this);
				LevelSelectionMenu = new LevelSelectionMenu(this);
				GameFinishedScreen = new GameFinishedScreen(this);
				
				Player = new Player(Level, this);
				
				TilesetTextures = new List<Texture2D>();
				
				TilesetTextures.Add(Content.Load<Texture2D>("Textures/blocks"));
				TilesetTextures.Add(Content.Load<Texture2D>("Textures/factory"));
				TilesetTextures.Add(Content.Load<Texture2D>("Textures/hell"));
				TilesetTextures.Add(Content.Load<Texture2D>("Textures/space"));
				
				// Both targets use the virtual size, not the device size, so drawing code never
				// needs to know the real resolution.
				renderTarget = new RenderTarget2D(GraphicsDevice, Width, Height);
			
				renderTargetHUD = new RenderTarget2D(GraphicsDevice, Width, Height);
			}
			
		}

		/// <summary>
		/// UnloadContent will be called once per game and is the place to unload
		/// all content.
		/// </summary>
		protected override void UnloadContent()
		{
		}
		
		/// <summary>
		/// Writes the layout that LoadContent reads back. Booleans are written as True/False, which
		/// bool.Parse accepts, and only finished levels get a record, in dictionary order.
		/// Disposing the writer closes the stream.
		/// </summary>
		public void UpdateSavegame(FileStream fileStream)
		{
			using(StreamWriter writer = new StreamWriter(fileStream))
			{
				writer.WriteLine(CurrentLevelID);
				
				writer.WriteLine(PlayMusic);
				writer.WriteLine(PlaySFX);
				
				writer.WriteLine(TotalAttemps);
				writer.WriteLine(TotalPlayTime);
				
				foreach(KeyValuePair<string, LevelInfo> pair in levelInfos)
				{
					LevelInfo info = pair.Value;
					
					if(info.Finished)
					{
						writer.WriteLine(pair.Key + ";" + info.BestTime);
					}
				}
			}
			
			fileStream.Close();
		}
		
		/// <summary>
		/// FileMode.Create truncates any existing file, so each save replaces the whole file.
		/// </summary>
		public void UpdateSavegame()
		{
			IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication();
			FileStream fileStream = storage.OpenFile("savegame.dat", FileMode.Create);			
			UpdateSavegame(fileStream);
		}

		/// <summary>
		/// Does nothing when SFX is off. Pitch and pan are fixed at 0, and volume is passed through
		/// in the 0 to 1 range.
		/// </summary>
		public void PlaySound(string sfxName, float volume)
		{
			if(PlaySFX)
			{
				SoundEffects[sfxName].Play(volume, 0.0f, 0.0f);
			}
		}
		/// <summary>
		/// Builds a full-page ad and shows it only once the listener reports it loaded and IsLoaded
		/// is true. The listener is attached before CustomBuild starts the request, so the loaded
		/// event can reach it.
		/// </summary>
		public void ShowInterstitialAd()
		{
			InterstitialAd ad = AdWrapper.ConstructFullPageAdd(Activity, "YOUR_AD_UNIT_ID");
			
			MyAdListener adListener = new MyAdListener();
			
			adListener.AdLoaded += delegate{	
				if(ad.IsLoaded)
				{
					ad.Show();
				}
			};
			
			ad.AdListener = adListener;
			
			AdWrapper.CustomBuild(ad);
		}
		
		/// <summary>
		/// Allows the game to run logic such as updating the world,
		/// checking for collisions, gathering input, and playing audio.
		/// </summary>
		/// <param name="gameTime">Provides a snapshot of timing values.</param>
		protected override void Update(GameTime gameTime)
		{	
			// The flag checked below was set in an earlier frame, so the screen switch happens
			// here in Update and not during input handling or Draw.
			base.Update(gameTime);
			
			//this happens here because changes to the state can't happen in the draw method
			if(backToMenu)
			{
				LevelSelectionMenu.Reload();
				GameState = State.LevelSelection;
				
				backToMenu = false;
			}
			
			if(GameState == State.Level)
			{
				// The level updates before touches are read, so a pause set below takes effect
				// from the next frame's Level.Update.
				Level.Update(gameTime);
				
				TouchCollection touches = TouchPanel.GetState();
				
				foreach(TouchLocation location in touches)
				{
					// Converts device coordinates to virtual ones. For example, a touch at (960,
					// 540) with Relation (1.5, 1.5) becomes (640, 360).
					Vector2 position = new Vector2(location.Position.X / Relation.X, location.Position.Y / Relation.Y);
					
					if(Level.buttonPause.Contains(position))
					{
						Level.Paused = true;
					}
					
					// Every active touch is tested each frame, and a touch that pauses the level
					// is also checked against the pause-menu buttons in the same pass.
					if(Level.Paused)
					{
						if(Level.buttonPauseResume.Contains(position))
						{
							Level.Paused = false;
						}
						
						if(Level.buttonPauseRetry.Contains(position))
						{
							Level.Paused = false;
							Level.Retry();
						}
						
						// Quitting does not change state directly; it sets backToMenu and switches
						// to the menu song.
						if(Level.buttonPauseQuit.Contains(position))
						{
							Level.Paused = false;
							backToMenu = true;
							
							MediaPlayer.Play(menuSong);
							
							currentSongName = "Menu Melancholy";
						}
					}
				}
			}
			else if(GameState == State.LevelSelection)
			{
				LevelSelectionMenu.Update(gameTime);
			}
			else if(GameState == State.MainMenu)
			{
				Menu.Update(gameTime);
			}
			else if(GameState == State.GameFinishedScreen)
			{
				GameFinishedScreen.Update(gameTime);
			}
			
			// Back exits from the main menu and returns to it from level selection or the finished
			// screen. Inside a level it only acts while paused, taking the same path as the Quit
			// button; in an unpaused level it is ignored.
			if(GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
			{
				if(GameState == State.MainMenu)
				{
					Exit();
				}
				else if(GameState == State.LevelSelection)
				{
					GameState = State.MainMenu;
				}
				else if(GameState == State.GameFinishedScreen)
				{
					GameState = State.MainMenu;
				}
				else if(GameState == State.Level)
				{
					if(Level.Paused == true)
					{
						Level.Paused = false;
						backToMenu = true;
						
						MediaPlayer.Play(menuSong);
						
						currentSongName = "Menu Melancholy";
					}
				}
			}
		}
		
		/// <summary>
		/// This is called when the game should draw itself.
		/// </summary>
		/// <param name="gameTime">Provides a snapshot of timing values.</param>
		protected override void Draw(GameTime gameTime)
		{
			base.Draw(gameTime);			
			
			if(GameState == State.Level)
			{
				// Two passes: the world is drawn with the camera matrix, then the HUD without it,
				// both into the virtual-size target.
				GraphicsDevice.SetRenderTarget(renderTarget);
				GraphicsDevice.Clear(Level.BackgroundColor);
				spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, null, Level.Camera.GetMatrix());
				Level.Draw(spriteBatch);
				spriteBatch.End();

				spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, null);
				Level.DrawHUD(spriteBatch);
				
				
				// For "space02", buttons are left out of the target. They are drawn after the
				// flipped blit, scaled by Relation, so they stay upright and line up with touch
				// positions.
				if(Level.LevelID != "space02")
				{
					Level.DrawButtons(spriteBatch);
				}
				spriteBatch.End();

				
				GraphicsDevice.SetRenderTarget(null);
				
				spriteBatch.Begin(SpriteSortMode.Immediate, null, null, null, null, null);
				if(Level.LevelID == "space02")
				{
					// Stretches the target to the full device size while mirroring it vertically.
					spriteBatch.Draw(renderTarget, new Rectangle(0, 0, Resolution.X, Resolution.Y), null, Color.White, 0.0f, Vector2.Zero, SpriteEffects.FlipVertically, 1.0f);
				}
				else
				{
					spriteBatch.Draw(renderTarget, new Rectangle(0, 0, Resolution.X, Resolution.Y), Color.White);
					
				}
				
				if(Level.LevelID == "space02")
				{
					Level.DrawButtons(spriteBatch, Relation);
				}
				
				
				spriteBatch.End();
				
			}
			else if(GameState == State.LevelSelection)
			{
				// Same pattern as the other screens: draw at virtual size into renderTarget, then
				// stretch it to the back buffer.
				GraphicsDevice.SetRenderTarget(renderTarget);
				spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, null);				
				LevelSelectionMenu.Draw(spriteBatch);
				spriteBatch.End();

				GraphicsDevice.SetRenderTarget(null);
				
				spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null);
				spriteBatch.Draw(renderTarget, new Rectangle(0, 0, Resolution.X, Resolution.Y), Color.White);
				spriteBatch.End();
				
			}
			else if(GameState == State.MainMenu)
			{
				GraphicsDevice.SetRenderTarget(renderTarget);
				GraphicsDevice.Clear(Color.BlueViolet);
				spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, null);
				Menu.Draw(spriteBatch);
				spriteBatch.End();

				GraphicsDevice.SetRenderTarget(null);
				
				spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null);
				spriteBatch.Draw(renderTarget, new Rectangle(0, 0, Resolution.X, Resolution.Y), Color.White);
				spriteBatch.End();
				
			}
			else if(GameState == State.GameFinishedScreen)
			{
				GraphicsDevice.SetRenderTarget(renderTarget);
				GraphicsDevice.Clear(Color.Black);
				spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, null);	
				GameFinishedScreen.Draw(spriteBatch);
				spriteBatch.End();

				GraphicsDevice.SetRenderTarget(null);
				
				spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null);			
				spriteBatch.Draw(renderTarget, new Rectangle(0, 0, Resolution.X, Resolution.Y), Color.White);
				spriteBatch.End();
			}
		}
		
		protected override void OnExiting(object sender, EventArgs args)
		{
			base.OnExiting(sender, args);
			
			// Stops the current song when the game closes.
			MediaPlayer.Stop();
		}
	}
}
