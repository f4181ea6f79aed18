/*
 * Runs the title screen: a scrolling skyline, buttons to play, toggle music and sound effects,
 * show a credits panel, and quit. The constructor loads all textures and starts the menu song on
 * repeat. Update reads touches only on the frame a touch begins, converts them to layout
 * coordinates and checks every button; play initialises the level selection for the game's current
 * world before switching state, and each toggle is saved at once. Draw shows each toggle at half
 * opacity while its setting is off.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;

namespace Hyperbolic
{
	public class MainMenu
	{

		Texture2D backgroundTexture, movingBackgroundTexture;
		Texture2D buttonTexture;

		MenuButton playButton, musicButton, sfxButton, infoButton, quitButton;
	
		bool previousTouch;

		float movingBackgroundPosX;

		bool showInfo;

		protected HyperbolicGame game;

		public MainMenu (HyperbolicGame game)
		{
			backgroundTexture = game.Content.Load<Texture2D> (@"Textures/UI/main_menu_bg");
			movingBackgroundTexture = game.Content.Load<Texture2D> (@"Textures/Backgrounds/skyscrapers1");
		
			playButton = new MenuButton (game.Content.Load<Texture2D> (@"Textures/UI/button_play"), 300, 50, 650, 350);
			musicButton = new MenuButton (game.Content.Load<Texture2D> (@"Textures/UI/button_music"), 50, 50, 150, 150);
			sfxButton = new MenuButton (game.Content.Load<Texture2D> (@"Textures/UI/button_sfx"), 50, 210, 150, 150);

			infoButton = new MenuButton (game.Content.Load<Texture2D> (@"Textures/UI/button_help"), 1000, 50, 150, 150);
			quitButton = new MenuButton (game.Content.Load<Texture2D> (@"Textures/UI/button_exit"), 1000, 210, 150, 150);

			this.game = game;

			// Each time a MainMenu is constructed the menu song restarts from the beginning,
			// looping.
			MediaPlayer.IsRepeating = true;
			MediaPlayer.Play (game.menuSong);
		}

		public void Update (GameTime gameTime)
		{
			TouchCollection collection = TouchPanel.GetState ();

			// Held touches are ignored; only a touch that begins after a frame with no touch is
			// handled.
			if (!previousTouch) {
				foreach (TouchLocation location in collection) {
					// Divides by Relation to turn screen coordinates into the layout coordinates
					// the buttons use.
					Vector2 vector = new Vector2 (location.Position.X / HyperbolicGame.Relation.X, location.Position.Y / HyperbolicGame.Relation.Y);

					// Any new tap closes the credits panel first; a tap on the info button then
					// reopens it in the same pass.
					showInfo = false;

					if (playButton.Contains (vector)) {
						game.PlaySound ("menu_enter", 1);
						// Init must run before the state change so the selection screen has tiles
						// and backgrounds on its first frame.
						game.LevelSelectionMenu.Init (game.CurrentWorldIndex);
						game.GameState = HyperbolicGame.State.LevelSelection;
					}

					if (musicButton.Contains (vector)) {
						game.PlaySound ("menu_enter", 1);

						if (game.PlayMusic) {
							game.PlayMusic = false;
						} else {
							game.PlayMusic = true;
						}

						// Saves straight after the toggle so the setting survives a restart.
						game.UpdateSavegame ();
					}

					if (sfxButton.Contains (vector)) {
						game.PlaySound ("menu_enter", 1);

						if (game.PlaySFX) {
							game.PlaySFX = false;
						} else {
							game.PlaySFX = true;
						}

						game.UpdateSavegame ();
					}

					if (infoButton.Contains (vector)) {
						game.PlaySound ("menu_enter", 1);

						showInfo = true;
					}

					if (quitButton.Contains (vector)) {
						game.PlaySound ("menu_enter", 1);

						game.Exit ();
					}
				}
			}

			previousTouch = collection.Count > 0;

			// Scrolls left at 100 px per second.
			movingBackgroundPosX -= (float)(gameTime.ElapsedGameTime.TotalSeconds * 100f);

			// Once shifted a full texture width the offset wraps to 0, which looks seamless
			// because the copies repeat every texture width.
			if (movingBackgroundPosX < -movingBackgroundTexture.Width) {
				movingBackgroundPosX = 0;
			}

		}

		public void Draw (SpriteBatch spriteBatch)
		{

			int count = HyperbolicGame.Width / movingBackgroundTexture.Width;

			// Two extra copies fill the gap left at the right edge while the row is shifted left.
			for (int i = 0; i < count + 2; i++) {
				spriteBatch.Draw (movingBackgroundTexture, new Vector2 (movingBackgroundPosX + i * movingBackgroundTexture.Width, 0), Color.White);
			}

			spriteBatch.Draw (backgroundTexture, new Rectangle (0, 300, HyperbolicGame.Width, 420), Color.White);

			playButton.Draw (spriteBatch);
			infoButton.Draw (spriteBatch);
			quitButton.Draw (spriteBatch);
		
			musicButton.Draw (spriteBatch, game.PlayMusic ? Color.White : Color.White * 0.5f);
			sfxButton.Draw (spriteBatch, game.PlaySFX ? Color.White : Color.White * 0.5f);

	
			if (showInfo) {
				// Credits panel is a dark, 80 percent opaque box over the menu.
				spriteBatch.Draw (game.blankTexture, new Rectangle (140, 110, 1000, 500), Color.Black * 0.8f);

				spriteBatch.DrawString (game.fontText, "Hyperbolic - 2D Platformer, Copyright 2015", new Vector2 (200, 130), Color.White);
				spriteBatch.DrawString (game.fontText, "Programming, Graphics, Music and Game Design", new Vector2 (230, 300), Color.White, 0, Vector2.Zero, 0.8f, SpriteEffects.None, 1);
				spriteBatch.DrawString (game.fontNumbers, "Jordan Fisher", new Vector2 (500, 350), Color.White);
			}
		}

	}
}
