/*
 * Shows one world's levels as a grid of tiles that slide in from the right, starts an unlocked
 * level on touch, and switches between worlds. Init builds the tiles for a world index and starts
 * the slide-in. Update acts only on the frame a touch begins; a world change first moves the
 * game's current world index, then slides the tiles out and calls Init with that index after one
 * second. Reload refreshes each tile's unlock and medal state and replays the slide-in. Each
 * LevelItem keeps a reference to this menu to reach its textures, world number and the game's
 * level data.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using System.Linq;

namespace Hyperbolic
{
	public class LevelSelectionMenu
	{
		
		float startDelay = 0.5f;

		/// <summary>
		/// Tiles in level ID order; a tile's index sets both its grid cell and its delay in the
		/// slide animations.
		/// </summary>
		List<LevelItem> levelItems;

		protected Texture2D bronzeMedalTexture, silverMedalTexture, goldMedalTexture, levelItemTexture, lockedTexture;

		Color backgroundColor;
		Texture2D headerTexture, arrowTexture;
		Texture2D backgroundTexture1, backgroundTexture2, backgroundTexture3;

		protected int worldIndex, worldNumber;
		protected string worldName;
	
		float scrollingOffset;
		bool scrollingLeft, scrollingRight;
		float scrollingValue;
	
		int scrollWidth;
		int maxScrollPos;

		float movingBackgroundPosX;

		/// <summary>
		/// The two phases of the world-change animation; each timer counts seconds since its phase
		/// began and is zeroed when the phase ends.
		/// </summary>
		bool fadeOut;
		float fadeOutTimer;
		bool fadeIn;
		float fadeInTimer;

		/// <summary>
		/// True when any touch was present last frame; Update reads touches only while this is
		/// false, so a held finger triggers at most once.
		/// </summary>
		bool previousTouch;

		float startingTimer;

		MenuButton buttonPreviousWorld, buttonNextWorld, backButton;

		protected HyperbolicGame game;


		/// <summary>
		/// Loads only the textures shared by all worlds; backgrounds, arrow buttons and tiles are
		/// created by Init, which must run before Update or Draw.
		/// </summary>
		public LevelSelectionMenu (HyperbolicGame game)
		{
			this.game = game;

			levelItemTexture = game.Content.Load<Texture2D> (@"Textures/UI/level_list_item");
			headerTexture = game.Content.Load<Texture2D> (@"Textures/UI/level_list_header");
			arrowTexture = game.Content.Load<Texture2D> (@"Textures/UI/level_list_arrow");

			bronzeMedalTexture = game.Content.Load<Texture2D> (@"Textures/UI/medal_bronze");
			silverMedalTexture = game.Content.Load<Texture2D> (@"Textures/UI/medal_silver");
			goldMedalTexture = game.Content.Load<Texture2D> (@"Textures/UI/medal_gold");

			lockedTexture = game.Content.Load<Texture2D> (@"Textures/UI/locked");

			// Button rectangles are in layout coordinates; Update divides the touch by
			// HyperbolicGame.Relation before testing them.
			backButton = new MenuButton (game.Content.Load<Texture2D> (@"Textures/UI/button_exit"), 1150, 600, 100, 100);

			levelItems = new List<LevelItem> ();

		}

		/// <summary>
		/// Index 0 to 3 picks the background set and fill colour; any other index keeps the
		/// previous ones while tiles and titles still come from the game's lists at that index.
		/// </summary>
		public void Init (int worldIndex)
		{

			this.worldIndex = worldIndex;

			if (worldIndex == 0) {
				backgroundTexture1 = game.Content.Load<Texture2D> (@"Textures/Backgrounds/skyscrapers1");
				backgroundTexture2 = game.Content.Load<Texture2D> (@"Textures/Backgrounds/skyscrapers2");
				backgroundTexture3 = game.Content.Load<Texture2D> (@"Textures/Backgrounds/skyscrapers3");

				backgroundColor = new Color (19, 37, 43);
			} else if (worldIndex == 1) {
				backgroundTexture1 = game.Content.Load<Texture2D> (@"Textures/Backgrounds/factory1");
				backgroundTexture2 = game.Content.Load<Texture2D> (@"Textures/Backgrounds/factory2");
				backgroundTexture3 = game.Content.Load<Texture2D> (@"Textures/Backgrounds/factory3");

				backgroundColor = new Color (239, 186, 71);
			} else if (worldIndex == 2) {
				backgroundTexture1 = game.Content.Load<Texture2D> (@"Textures/Backgrounds/hell1");
				backgroundTexture2 = game.Content.Load<Texture2D> (@"Textures/Backgrounds/hell2");
				backgroundTexture3 = game.Content.Load<Texture2D> (@"Textures/Backgrounds/hell3");

				backgroundColor = new Color (170, 30, 30);
			} else if (worldIndex == 3) {
				backgroundTexture1 = game.Content.Load<Texture2D> (@"Textures/Backgrounds/space1");
				backgroundTexture2 = game.Content.Load<Texture2D> (@"Textures/Backgrounds/space2");
				backgroundTexture3 = game.Content.Load<Texture2D> (@"Textures/Backgrounds/space3");

				backgroundColor = new Color (0, 0, 0);
			}

			// Grid metrics in layout pixels; tiles fill a column of four top to bottom, then move
			// one column right.
			int startY = 150;
			int height = 100;
			int paddingY = 40;
			int width = 380;
			int paddingX = 50;
			int itemsPerRow = 4;

			buttonPreviousWorld = new MenuButton (arrowTexture, 40, 30, 100, 100);
			buttonNextWorld = new MenuButton (arrowTexture, 1110, 30, 100, 100);

			levelItems.Clear ();

			List<string> ids = game.LevelIDList [worldIndex];

			for (int i = 0; i < ids.Count; i++) {
				// Tile i goes to x = 50 + 430 * (i / 4), y = 150 + 140 * (i % 4); for i = 5 that
				// is (480, 290), second column, second row.
				levelItems.Add (new LevelItem (new Vector2 (50 + (width + paddingX) * (i / itemsPerRow), startY + (height + paddingY) * (i % itemsPerRow)), ids [i], i + 1, this));
			}

			worldNumber = game.WorldInfos [worldIndex].Number;
			worldName = game.WorldInfos [worldIndex].Name;

			// Each new tile starts at the right screen edge, so the fade-in only has to slide it
			// left to its target.
			fadeIn = true;
			fadeInTimer = 0f;

			startingTimer = 0f;

			scrollWidth = HyperbolicGame.Width / 2;

			maxScrollPos = HyperbolicGame.Width * (levelItems.Count / 8);

		}

		/// <summary>
		/// Refreshes tiles and replays the slide-in when this screen is shown again. Setting
		/// previousTouch stops the finger still down from the last screen from counting as a new
		/// tap here.
		/// </summary>
		public void Reload ()
		{

			foreach (LevelItem item in levelItems) {
				item.Reload ();
			}

			fadeIn = true;
			fadeInTimer = 0f;

			startingTimer = 0f;

			previousTouch = true;

		}

		/// <summary>
		/// Changes only the game's index; the tiles stay on the old world until the fade-out ends
		/// and calls Init with the new index.
		/// </summary>
		private void NextWorld ()
		{
			game.CurrentWorldIndex += 1;
			fadeOut = true;
		}

		private void PreviousWorld ()
		{
			game.CurrentWorldIndex -= 1;
			fadeOut = true;
		}

		public void Update (GameTime gameTime)
		{

			float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;		

			TouchCollection touchCollection = TouchPanel.GetState ();

			if (!previousTouch) {
				foreach (TouchLocation tl in touchCollection) {

					Vector2 vector = tl.Position;

					// Tiles are tested with the raw touch position because LevelItem.Contains
					// scales its own rectangle into screen space; locked tiles never match.
					foreach (LevelItem item in levelItems) {
						if (item.Contains (vector)) {
							
							game.PlaySound ("menu_enter", 1f);
							game.Level = new Level (item.ID, game.Player, game);
							game.GameState = HyperbolicGame.State.Level;
						}
					}
					
					// Buttons use 1280x720-style layout coordinates, so the touch is scaled down
					// on each axis.
					vector = new Vector2 (vector.X / HyperbolicGame.Relation.X, vector.Y / HyperbolicGame.Relation.Y);



					if (backButton.Contains (vector)) {
						game.GameState = HyperbolicGame.State.MainMenu;
					}

					// World switching is ignored while tiles are sliding, so a second tap cannot
					// change the index again before Init rebuilds the grid.
					if (!fadeOut && !fadeIn) {
						if (buttonPreviousWorld.Contains (vector)) {
		
							game.PlaySound ("menu_enter", 1f);

							// The sound plays even at the first or last world; only the index
							// change is guarded.
							if (worldIndex > 0) {
								PreviousWorld ();
							}
						}

						if (buttonNextWorld.Contains (vector)) {
		
							game.PlaySound ("menu_enter", 1f);

							if (worldIndex < game.WorldInfos.Count - 1) {
								NextWorld ();
							}
						}
					}
				}
			}

			previousTouch = touchCollection.Count > 0;

			// Tile i starts leaving 0.1 s after tile i - 1 and moves left at 6000 px per second;
			// tile 3 starts after 0.3 s.
			if (fadeOut) {
				fadeOutTimer += elapsed;

				for (int i = 0; i < levelItems.Count; i++) {
					LevelItem item = levelItems [i];

					if (fadeOutTimer > i * 0.1) {
						item.Position = new Vector2 (item.Position.X - elapsed * 6000f, item.Position.Y);
					}
				}

				// After one second the grid is rebuilt for the index already stored by NextWorld
				// or PreviousWorld, which also starts the fade-in.
				if (fadeOutTimer > 1f) {
					fadeOutTimer = 0f;
					fadeOut = false;
					Init (game.CurrentWorldIndex);
				}

			}

			if (fadeIn) {
				fadeInTimer += elapsed;

				for (int i = 0; i < levelItems.Count; i++) {
					LevelItem item = levelItems [i];

					// Same 0.1 s stagger as the fade-out; a tile slides at 3000 px per second
					// until it is no longer right of its target.
					if (fadeInTimer > i * 0.1) {

						if (item.Position.X > item.TargetPosition.X) {
							item.Position = new Vector2 (item.Position.X - elapsed * 3000f, item.Position.Y);
						}
					}
				}

				if (fadeInTimer > 1.5f) {
					fadeInTimer = 0f;
					fadeIn = false;
				}
			}

		}

		public void Draw (SpriteBatch spriteBatch)
		{

			// Fills the whole screen with the world colour so gaps between background layers show
			// it.
			spriteBatch.Draw (game.blankTexture, new Rectangle (0, 0, HyperbolicGame.Width, HyperbolicGame.Height), backgroundColor);

			int count = HyperbolicGame.Width / backgroundTexture1.Width;

			// Two extra copies cover the partial tile at the right edge and any leftward offset of
			// movingBackgroundPosX.
			for (int i = 0; i < count + 2; i++) {

				if (worldIndex == 0 || worldIndex == 1) {	// skyscraper / factory

					int y = 250;

					if (worldIndex == 0) {
						y = 300;
					}


					// Layers are drawn from texture 3 to texture 1 so texture 1 ends up in front;
					// all copies are spaced by texture 1's width.
					spriteBatch.Draw (backgroundTexture3, new Vector2 (movingBackgroundPosX + i * backgroundTexture1.Width, y), Color.White);
					spriteBatch.Draw (backgroundTexture2, new Vector2 (movingBackgroundPosX + i * backgroundTexture1.Width, y), Color.White);
					spriteBatch.Draw (backgroundTexture1, new Vector2 (movingBackgroundPosX + i * backgroundTexture1.Width, y), Color.White); 

				} else if (worldIndex == 2) {	// hell
					spriteBatch.Draw (backgroundTexture3, new Vector2 (movingBackgroundPosX + i * backgroundTexture1.Width, 400), Color.White);

					spriteBatch.Draw (backgroundTexture2, new Vector2 (movingBackgroundPosX + i * backgroundTexture1.Width, 500), Color.White);

					spriteBatch.Draw (backgroundTexture1, new Vector2 (movingBackgroundPosX + i * backgroundTexture1.Width, 600), Color.White);
				} else if (worldIndex == 3) {	// space
				
					spriteBatch.Draw (backgroundTexture3, new Vector2 (movingBackgroundPosX + i * backgroundTexture1.Width, 0), Color.White);

					spriteBatch.Draw (backgroundTexture2, new Vector2 (movingBackgroundPosX + i * backgroundTexture1.Width, 0), Color.White);

					spriteBatch.Draw (backgroundTexture1, new Vector2 (movingBackgroundPosX + i * backgroundTexture1.Width, 450), Color.White);
				}

			}

			spriteBatch.Draw (headerTexture, new Rectangle (180, 20, 900, 100), Color.White);

			buttonPreviousWorld.Draw (spriteBatch, SpriteEffects.FlipHorizontally);
			buttonNextWorld.Draw (spriteBatch);

			string worldString = worldNumber + " - " + worldName;
			// Centres the title horizontally: if Width were 1280 and the text measured 300 wide, x
			// = 640 - 150 = 490.
			int x = (int)(HyperbolicGame.Width / 2 - game.fontNumbers.MeasureString (worldString).X / 2f);

			spriteBatch.DrawString (game.fontNumbers, worldString, new Vector2 (x, 30), Color.AntiqueWhite, 0, Vector2.Zero, 1f, SpriteEffects.None, 1);

			foreach (LevelItem item in levelItems) {
				item.Draw (spriteBatch);
			}

			// Drawn last so it sits above tiles that slide under it.
			backButton.Draw (spriteBatch);
		}

	
		/// <summary>
		/// One level tile; its position is in layout pixels and is animated by the menu, while its
		/// unlock state and medal are read from the game's LevelInfo for its ID.
		/// </summary>
		protected class LevelItem
		{
			/// <summary>
			/// Layout size of a tile, matching the grid width used in Init.
			/// </summary>
			public const int Width = 380;
			public const int Height = 100;
		
			Vector2 position;

			string levelID;

			/// <summary>
			/// Unlock flag set by Reload; it is never cleared, so once set it stays set for this
			/// tile.
			/// </summary>
			bool unlocked;

			int levelNumber;

			Texture2D medalTexture;

			LevelInfo info;

			LevelSelectionMenu menu;

			public Vector2 Position {
				get { return position; }
				set { position = value; }
			}

			public Vector2 TargetPosition { get; set; }

			public string ID {
				get { return levelID; }
			}

			/// <summary>
			/// A finished level is always unlocked, whatever the flag says.
			/// </summary>
			public bool Unlocked {
				get {
					if (info.Finished) {
						return true;
					}

					return unlocked;
				}
				set { unlocked = value; }
			}

			public LevelItem (Vector2 targetPosition, string levelID, int levelNumber, LevelSelectionMenu menu)
			{
				this.levelID = levelID;
				this.levelNumber = levelNumber;

				TargetPosition = targetPosition;

				// Starts off-screen at the right edge on the target row; only X is animated later.
				position = new Vector2 (HyperbolicGame.Width, targetPosition.Y);

				this.menu = menu;

				// Dictionary lookup by ID, so the ID must exist in LevelInfos or the indexer
				// throws.
				info = menu.game.LevelInfos [levelID];

				Reload ();
			}

			public void Reload ()
			{
				position.X = HyperbolicGame.Width;

				// A rank of 0 matches no case and leaves medalTexture unchanged, which is null for
				// a new tile.
				switch (info.AchievedMedal) {
				case 1:
					medalTexture = menu.bronzeMedalTexture;
					break;
				case 2:
					medalTexture = menu.silverMedalTexture;
					break;
				case 3:
					medalTexture = menu.goldMedalTexture;
					break;
				}

				// The level the game marks as current is unlocked even when not yet finished.
				if (levelID == menu.game.CurrentLevelID) {
					Unlocked = true;
				}

				// The three IDs named here are unlocked when every checked level has at least
				// bronze, silver or gold respectively.
				if (levelID == "space01" && AllMedalsAchieved (1)) {
					Unlocked = true;
				}

				if (levelID == "space02" && AllMedalsAchieved (2)) {
					Unlocked = true;
				}

				if (levelID == "space03" && AllMedalsAchieved (3)) {
					Unlocked = true;
				}
			}

			/// <summary>
			/// Checks the first 36 entries of LevelInfos in dictionary enumeration order; ElementAt
			/// throws if there are fewer, and any entry below the given rank returns false at once.
			/// </summary>
			private bool AllMedalsAchieved (int medal)
			{
				for (int i = 0; i < 36; i++) {
					LevelInfo info = menu.game.LevelInfos.Values.ElementAt (i);

					if (info.AchievedMedal < medal) {
						return false;
					}
				}

				return true;
			}

			public bool Contains (Vector2 point)
			{
				// Maps the layout rectangle into screen space: with Relation (1.5, 1.5) a tile at
				// (480, 290) covers (720, 435) with size 570 by 150.
				Vector2 adjustedPos = new Vector2 (position.X * HyperbolicGame.Relation.X, position.Y * HyperbolicGame.Relation.Y);

				int adjustedWidth = (int)(Width * HyperbolicGame.Relation.X);
				int adjustedHeight = (int)(Height * HyperbolicGame.Relation.Y);

				if (!Unlocked) {
					return false;
				}

				return new Rectangle ((int)adjustedPos.X, (int)adjustedPos.Y, adjustedWidth, adjustedHeight).Contains (point);
			}

			public void Update (GameTime gameTime)
			{

			}

			public void Draw (SpriteBatch spriteBatch)
			{
				// Locked tiles are dimmed to half-transparent dark grey.
				Color color = Unlocked ? Color.White : Color.DarkGray * 0.5f; 

				spriteBatch.Draw (menu.levelItemTexture, new Rectangle ((int)position.X, (int)position.Y, Width, Height), color);

				// Label is world number, dash, level number, for example 2-5.
				spriteBatch.DrawString (menu.game.fontNumbers, menu.worldNumber + "-" + levelNumber, new Vector2 (position.X + 23, position.Y + 18), Color.AntiqueWhite, 0, Vector2.Zero, 0.8f, SpriteEffects.None, 1);

				if (Unlocked) {
					spriteBatch.DrawString (menu.game.fontText, info.Name, new Vector2 (position.X + 87, position.Y + 15), Color.AntiqueWhite, 0, Vector2.Zero, 0.8f, SpriteEffects.None, 1);

					if (info.Finished) {
						if (medalTexture != null) {
							spriteBatch.Draw (medalTexture, new Rectangle ((int)(position.X + 260), (int)position.Y + 30, Height, Height), Color.White);
						}

						// TimeSpan custom formats need the colons escaped; ff gives hundredths, so
						// 1 min 5.37 s shows as 01:05:37.
						spriteBatch.DrawString (menu.game.fontText, info.BestTime.ToString ("mm\\:ss\\:ff"), new Vector2 (position.X + 87, position.Y + 50), Color.AntiqueWhite, 0, Vector2.Zero, 0.6f, SpriteEffects.None, 1);
					}
				} else {
					// Lock icon is drawn at x + 150, near the middle of the 380-wide tile.
					spriteBatch.Draw (menu.lockedTexture, new Rectangle ((int)position.X + 190 - 40, (int)position.Y + 20, 70, 70), Color.White * 0.7f);

					if (levelID == "space01" || levelID == "space02" || levelID == "space03") {
						Texture2D tex = null;

						switch (levelID) {
						case "space01":
							tex = menu.bronzeMedalTexture;
							break;
						case "space02":
							tex = menu.silverMedalTexture;
							break;
						case "space03":
							tex = menu.goldMedalTexture;
							break;
						}

						// The run of spaces leaves a gap in the text where the medal icon below is
						// drawn, 275 px past the tile's right edge.
						spriteBatch.DrawString (menu.game.fontText, "Beat all levels with" + "          " + "to unlock", new Vector2 (position.X + Width + 20, position.Y + Height / 2 - 10), Color.White, 0, Vector2.Zero, 0.7f, SpriteEffects.None, 1);
						spriteBatch.Draw (tex, new Rectangle ((int)position.X + Width + 275, (int)position.Y + Height / 2 - 18, 50, 50), Color.White);
					}

				}
			}
		}
	}
}
