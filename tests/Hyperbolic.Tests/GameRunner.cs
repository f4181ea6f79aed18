using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Hyperbolic.Tests
{
    /// <summary>
    /// Starts the game as Program does, from an empty save, and runs it frame by frame with a
    /// finger given in the 1280x720 design space through the mouse touch stand-in. A game is not
    /// disposed: MonoGame's audio does not start again in the same process after that.
    /// </summary>
    public class GameRunner
    {
        static readonly System.Collections.Generic.List<HyperbolicGame> games = new System.Collections.Generic.List<HyperbolicGame>();

        public HyperbolicGame Game { get; private set; }
        Vector2? finger;

        public GameRunner(bool emptySave = true)
        {
            IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication();
            if (emptySave && storage.FileExists("savegame.dat"))
                storage.DeleteFile("savegame.dat");

            Game = new HyperbolicGame();
            games.Add(Game);
            MouseTouch touch = new MouseTouch(Game);
            touch.ReadMouse = () => finger == null ? new MouseState() :
                new MouseState((int)(finger.Value.X * HyperbolicGame.Relation.X), (int)(finger.Value.Y * HyperbolicGame.Relation.Y), 0,
                    ButtonState.Pressed, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
            Game.Components.Add(touch);
            Game.RunOneFrame();
        }

        public Level Level { get { return Game.Level; } }

        static readonly MethodInfo update = typeof(Game).GetMethod("Update", BindingFlags.Instance | BindingFlags.NonPublic);
        static readonly MethodInfo draw = typeof(Game).GetMethod("Draw", BindingFlags.Instance | BindingFlags.NonPublic);
        static readonly TimeSpan frame = TimeSpan.FromSeconds(1.0 / 60);
        TimeSpan time;

        /// <summary>
        /// Runs a frame of a fixed 60th of a second as Game.Tick does, with the game's own Update,
        /// that many times, then draws once.
        /// </summary>
        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                time += frame;
                FrameworkDispatcher.Update();
                update.Invoke(Game, new object[] { new GameTime(time, frame) });
            }
            draw.Invoke(Game, new object[] { new GameTime(time, frame) });
        }

        public void Seconds(double seconds)
        {
            Frames((int)(seconds * 60));
        }

        public void Hold(float x, float y)
        {
            finger = new Vector2(x, y);
        }

        public void Release()
        {
            finger = null;
        }

        public void Tap(float x, float y)
        {
            Hold(x, y);
            Frames(2);
            Release();
            Frames(2);
        }

        /// <summary>
        /// Opens a level the way the main menu and level selection do, and waits out its intro.
        /// </summary>
        public Level StartLevel(int world, string id)
        {
            Game.CurrentWorldIndex = world;
            Game.LevelSelectionMenu.Init(world);
            Game.Level = new Level(id, Game.Player, Game);
            Game.GameState = HyperbolicGame.State.Level;
            Seconds(1.6);
            return Game.Level;
        }

        public static string[] SaveLines()
        {
            using (StreamReader reader = new StreamReader(IsolatedStorageFile.GetUserStoreForApplication().OpenFile("savegame.dat", FileMode.Open)))
                return reader.ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
