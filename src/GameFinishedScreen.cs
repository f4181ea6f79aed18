/*
 * End-of-game screen. Init plays the victory sound and starts the menu song. Update watches for a
 * tap on the OK button to return to the main menu. Draw shows the finished image along with the
 * total play time and attempt count.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;

namespace Hyperbolic
{
    public class GameFinishedScreen
    {
        private Texture2D finishedScreenTexture;

        private MenuButton okButton;

        private bool previousTouch;

        private HyperbolicGame game;

        public GameFinishedScreen(HyperbolicGame game)
        {
            this.game = game;

            finishedScreenTexture = game.Content.Load<Texture2D>("Textures/UI/finished_screen");
            okButton = new MenuButton(game.Content.Load<Texture2D>("Textures/UI/button_ok"), 500, 620, 280, 80);
        }

        public void Init()
        {
            game.SoundEffects["victory_fanfare"].Play(1f, 0f, 0f);
            game.currentSongName = "Menu Melancholy";
            MediaPlayer.Resume();
            MediaPlayer.Play(game.menuSong);
        }

        public void Update(GameTime gameTime)
        {
            TouchCollection touchCollection = TouchPanel.GetState();

            // A tap is acted on only when no touch was down on the previous update, so holding a
            // finger does not fire repeatedly.
            if (!previousTouch)
            {
                foreach (TouchLocation location in touchCollection) 
                {
                    float scaleX = (float)HyperbolicGame.Resolution.X / HyperbolicGame.Width;
                    float scaleY = (float)HyperbolicGame.Resolution.Y / HyperbolicGame.Height;
                    
                    // Touches arrive in device pixels and are scaled to the Width by Height
                    // drawing space. For example, 1920 by 1080 against 1280 by 720 gives a scale
                    // of 1.5, so a touch at (960, 540) maps to (640, 360).
                    Vector2 pos = new Vector2(location.Position.X / scaleX, location.Position.Y / scaleY);

                    if (okButton.Contains(pos))
                    {
                        game.SoundEffects["menu_enter"].Play(1f, 0f, 0f);
                        game.GameState = HyperbolicGame.State.MainMenu;
                    }
                }
            }

            previousTouch = touchCollection.Count > 0;
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(game.blankTexture, new Rectangle(0, 0, HyperbolicGame.Width, HyperbolicGame.Height), Color.Black);

            spriteBatch.Draw(finishedScreenTexture, new Rectangle(100, 20, 1000, 616), Color.White);
            // The custom TimeSpan format needs its colons escaped. hh shows only the hours part,
            // so whole days of play time are not included.
            spriteBatch.DrawString(game.fontNumbersBig, game.TotalPlayTime.ToString("hh\\:mm\\:ss"), new Vector2(200, 500), Color.Black);
            spriteBatch.DrawString(game.fontNumbersBig, game.TotalAttemps.ToString(), new Vector2(900, 500), Color.Black);

            okButton.Draw(spriteBatch);
        }
    }
}
