/*
 * Plays the game end to end through GameRunner, starting from an empty save unless told otherwise.
 * It taps and holds buttons at 1280x720 design coordinates and then checks game state, the save
 * file's lines, level contents, audio and the back buffer. Touch and FinishAtGoal move the player
 * onto a sprite directly instead of walking there. Some checks read private fields through
 * reflection. Each test builds its own runner, and earlier games are never disposed.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace Hyperbolic.Tests
{
    /// <summary>
    /// One test a job of the game, driven through its own screens with the on-screen buttons
    /// (1280x720 design coordinates).
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Design-space centres of the run-right, jump and pause buttons, which GameRunner scales
        /// to the window.
        /// </summary>
        public static readonly Vector2 Right = new Vector2(230, 645), Jump = new Vector2(1175, 625), Pause = new Vector2(1230, 45);

        public static void Hold(GameRunner runner, Vector2 button)
        {
            runner.Hold(button.X, button.Y);
        }

        /// <summary>
        /// Puts the player's hitbox over the sprite, feet level with its bottom, and runs one frame.
        /// </summary>
        public static void Touch(GameRunner runner, Sprite sprite)
        {
            // The position is set directly, and the frame that follows lets the level's own
            // collision handling react to the overlap.
            runner.Level.player.Position = new Vector2(sprite.Rect.Center.X - 52, sprite.Rect.Bottom - 137);
            runner.Frames(1);
        }

        public static void FinishAtGoal(GameRunner runner)
        {
            Touch(runner, runner.Level.Sprites.OfType<GoalPoint>().First());
        }

        [Fact]
        public void StartReadsLevelListWritesSaveAndShowsMenu()
        {
            GameRunner runner = new GameRunner();

            Assert.Equal(HyperbolicGame.State.MainMenu, runner.Game.GameState);
            // Counts of level IDs in each of the four worlds, as read from the level list.
            Assert.Equal(new[] { 12, 12, 12, 3 }, runner.Game.LevelIDList.Select(list => list.Count));
            Assert.Equal("Supernova", runner.Game.LevelInfos["space03"].Name);
            // Later tests show that index 0 holds the current level ID, 1 the music flag, 2 the
            // sound flag and 3 the attempt count.
            Assert.Equal(new[] { "intro01", "True", "True", "0", "00:00:00" }, GameRunner.SaveLines());
            Assert.Same(runner.Game.menuSong, MediaPlayer.Queue.ActiveSong);
        }

        [Fact]
        public void MainMenuTogglesAndSavesAudioShowsInfoAndPlays()
        {
            GameRunner runner = new GameRunner();

            // Toggling music writes the save file straight away, as the next check reads it back
            // from disk.
            runner.Tap(125, 125);
            Assert.False(runner.Game.PlayMusic);
            Assert.Equal("False", GameRunner.SaveLines()[1]);
            runner.Tap(125, 285);
            Assert.False(runner.Game.PlaySFX);
            Assert.Equal("False", GameRunner.SaveLines()[2]);

            runner.Tap(1075, 125);
            // showInfo is private to MainMenu, so it is read by reflection.
            Assert.True((bool)typeof(MainMenu).GetField("showInfo", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(runner.Game.Menu));

            runner.Tap(625, 225);
            Assert.Equal(HyperbolicGame.State.LevelSelection, runner.Game.GameState);
        }

        [Fact]
        public void LevelSelectionOpensOnlyOpenLevelsSwitchesWorldAndExits()
        {
            GameRunner runner = new GameRunner();
            runner.Tap(625, 225);
            runner.Seconds(1.6);

            // With an empty save, tapping this slot leaves the state unchanged because the level
            // is not open yet.
            runner.Tap(240, 340);
            Assert.Equal(HyperbolicGame.State.LevelSelection, runner.Game.GameState);

            // The world arrows start a transition, and 2.6 seconds are waited before the index is
            // checked and the next tap is made.
            runner.Tap(1160, 80);
            runner.Seconds(2.6);
            Assert.Equal(1, runner.Game.CurrentWorldIndex);
            runner.Tap(90, 80);
            runner.Seconds(2.6);
            Assert.Equal(0, runner.Game.CurrentWorldIndex);

            runner.Tap(1160, 650);
            Assert.Equal(HyperbolicGame.State.MainMenu, runner.Game.GameState);

            runner.Tap(625, 225);
            runner.Seconds(1.6);
            runner.Tap(240, 200);
            Assert.Equal(HyperbolicGame.State.Level, runner.Game.GameState);
            Assert.Equal("intro01", runner.Level.LevelID);
        }

        [Fact]
        public void LevelIsBuiltFromItsFileAndButtonsRunAndJump()
        {
            GameRunner runner = new GameRunner();
            Level level = runner.StartLevel(0, "intro01");

            Assert.Equal(30, level.sizeX);
            Assert.Equal(0, level.ForegroundLayers[0].objects[0, 11].OnTouch);
            Assert.True(level.BackgroundLayers[1].RepeatX);
            Assert.Equal(new Color(19, 37, 43), level.BackgroundColor);
            Assert.Equal(2 * 64, level.player.Position.X);

            Hold(runner, Right);
            runner.Seconds(2);
            Assert.True(level.player.Position.X > 1000);
            // The camera's X goes negative as the player runs right.
            Assert.True(level.Camera.Position.X < 0);

            runner.Release();
            runner.Seconds(0.5);
            // Half a second without input lets the player settle, so groundY is measured on the
            // floor.
            float groundY = level.player.Position.Y;
            Hold(runner, Jump);
            runner.Seconds(0.4);
            Assert.True(level.player.Position.Y < groundY - 150);

            // Vertical scrolling and scrolling speed are per-level camera settings, read here from
            // two factory levels.
            Assert.True(runner.StartLevel(1, "factory12").Camera.VerticalScrolling);
            Assert.Equal(400, runner.StartLevel(1, "factory02").Camera.ScrollingSpeed);
        }

        [Fact]
        public void CollectablesFlyOffAndPowerupBoosts()
        {
            GameRunner runner = new GameRunner();
            Level level = runner.StartLevel(0, "intro02");
            Hold(runner, Right);
            runner.Seconds(1);
            // All three stars are collected and removed from Sprites, and each leaves a visual
            // effect behind.
            Assert.Equal(3, level.player.Stars);
            Assert.Empty(level.Sprites.OfType<Star>());
            Assert.NotEmpty(level.GFXEffects);

            level = runner.StartLevel(0, "intro03");
            Touch(runner, level.Sprites.OfType<ScantCoin>().First());
            // Right after the touch there is exactly one effect. The coin is removed and flagged
            // as collected only after the following second.
            Assert.Single(level.GFXEffects);
            runner.Seconds(1);
            Assert.True(level.ScantCoinsCollected[0]);
            Assert.Equal(2, level.Sprites.OfType<ScantCoin>().Count());

            level = runner.StartLevel(1, "factory01");
            Touch(runner, level.Sprites.OfType<Powerup>().First());
            // One more frame is run before the powerup's text and its raised acceleration are
            // checked.
            runner.Frames(1);
            Assert.NotNull(level.powerupAnimatedFont);
            Assert.True(level.player.acceleration > Player.MAX_ACCELERATION);
        }

        [Theory]
        [InlineData("city04", typeof(DeathCircle))]
        [InlineData("city05", typeof(FireBlast))]
        [InlineData("city08", typeof(BounceBall))]
        public void HazardsKillThePlayer(string id, Type type)
        {
            GameRunner runner = new GameRunner();
            Level level = runner.StartLevel(0, id);
            Touch(runner, level.Sprites.First(sprite => sprite.GetType() == type));
            // levelRestarting is used as the sign that the player died.
            Assert.True(level.levelRestarting);
        }

        [Fact]
        public void PlatformsCarryAndFall()
        {
            GameRunner runner = new GameRunner();
            Level level = runner.StartLevel(0, "city06");
            MovingPlatform platform = level.Sprites.OfType<MovingPlatform>().First();
            level.player.Position = new Vector2(platform.Rect.X + 60, platform.Rect.Y - 140);
            runner.Seconds(0.5);
            // After half a second on the platform, the player's offset from it is taken. Within 2
            // pixels this offset and the foot contact below show that the player is carried.
            float offset = level.player.Position.X - platform.Position.X;
            runner.Seconds(1);
            Assert.True(platform.Position.X > 9 * 64 + 100);
            Assert.InRange(level.player.Position.X - platform.Position.X, offset - 2, offset + 2);
            Assert.InRange(level.player.Rect.Bottom - platform.Rect.Top, 0, 2);

            level = runner.StartLevel(0, "city07");
            FallingBlock block = level.Sprites.OfType<FallingBlock>().First();
            level.player.Position = new Vector2(block.Rect.X - 20, block.Rect.Y - 140);
            runner.Seconds(0.5);
            Assert.True(block.Position.Y > 11 * 64);
        }

        [Fact]
        public void FallingIntoAGapRestartsWithAnotherAttempt()
        {
            GameRunner runner = new GameRunner();
            Level level = runner.StartLevel(0, "intro02");
            Hold(runner, Right);
            // The loop runs at most 180 frames (3 s) and stops on the first frame of the restart.
            for (int i = 0; i < 180 && !level.levelRestarting; i++)
                runner.Frames(1);
            Assert.True(level.levelRestarting);

            runner.Release();
            runner.Seconds(0.6);
            Assert.False(level.levelRestarting);
            // The restart puts the player back at x = 128, the 2 * 64 start checked in the
            // level-building test.
            Assert.Equal(128, level.player.Position.X);
            level.Paused = true;
            // Two attempts: the first run plus the restart after the fall.
            Assert.Equal(2, runner.Game.TotalAttemps);
        }

        [Fact]
        public void PauseResumesRetriesAndQuits()
        {
            GameRunner runner = new GameRunner();
            Level level = runner.StartLevel(0, "intro01");
            Hold(runner, Right);
            runner.Seconds(1);

            runner.Tap(Pause.X, Pause.Y);
            Assert.True(level.Paused);
            // Pausing writes the attempt count to the save file.
            Assert.Equal(runner.Game.TotalAttemps.ToString(), GameRunner.SaveLines()[3]);
            float x = level.player.Position.X;
            runner.Seconds(0.5);
            // Half a second of frames while paused leaves the player exactly where it was.
            Assert.Equal(x, level.player.Position.X);

            runner.Tap(325, 425);
            Assert.False(level.Paused);

            runner.Tap(Pause.X, Pause.Y);
            runner.Tap(625, 425);
            Assert.Equal(128, level.player.Position.X);

            runner.Tap(Pause.X, Pause.Y);
            runner.Tap(925, 425);
            Assert.Equal(HyperbolicGame.State.LevelSelection, runner.Game.GameState);
            // Two attempts: the first run plus the retry tapped from the pause menu.
            Assert.Equal(2, runner.Game.TotalAttemps);
            // About 1.8 s of frames pass in this test, so staying under 1.5 s holds only if the
            // paused frames are not counted.
            Assert.InRange(runner.Game.TotalPlayTime.TotalSeconds, 1, 1.5);
            Assert.Same(runner.Game.menuSong, MediaPlayer.Queue.ActiveSong);
        }

        [Fact]
        public void FinishingRecordsTimeShowsMedalAndParticlesAndGoesOn()
        {
            GameRunner runner = new GameRunner();
            Level level = runner.StartLevel(0, "intro01");
            Hold(runner, Right);
            // The loop runs at most 600 frames (10 s) while holding right, and stops once the
            // level ends.
            for (int i = 0; i < 600 && !level.LevelEnding; i++)
                runner.Frames(1);
            runner.Release();

            Assert.True(level.LevelEnding);
            LevelInfo info = runner.Game.LevelInfos["intro01"];
            Assert.True(info.Finished);
            Assert.Equal(level.EndTime, info.BestTime);
            Assert.Equal(3, info.AchievedMedal);
            // Finishing moves the saved current level on to the next ID. Best times are stored as
            // lines of the form id;time.
            Assert.Equal("intro02", GameRunner.SaveLines()[0]);
            Assert.Equal("intro01;" + info.BestTime, GameRunner.SaveLines()[5]);

            runner.Seconds(1.6);
            // levelEndingEffects is private, so it is read by reflection 1.6 s after the end.
            var effects = (List<ParticleEffect>)typeof(Level).GetField("levelEndingEffects", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(level);
            Assert.IsType<ParticleExplosion>(Assert.Single(effects));

            runner.Seconds(0.5);
            runner.Tap(475, 545);
            Assert.Equal("intro02", runner.Level.LevelID);
        }

        [Fact]
        public void ProgressSurvivesARestart()
        {
            GameRunner runner = new GameRunner();
            runner.Tap(125, 125);
            runner.StartLevel(0, "intro01");
            FinishAtGoal(runner);
            HyperbolicGame first = runner.Game;

            // Passing false keeps the save file, so the new game loads what the first one wrote,
            // including the music toggle from the start of the test.
            HyperbolicGame game = new GameRunner(false).Game;
            Assert.Equal("intro02", game.CurrentLevelID);
            Assert.False(game.PlayMusic);
            Assert.True(game.PlaySFX);
            Assert.Equal(first.TotalAttemps, game.TotalAttemps);
            Assert.Equal(first.TotalPlayTime, game.TotalPlayTime);
            Assert.Equal(first.LevelInfos["intro01"].BestTime, game.LevelInfos["intro01"].BestTime);
            Assert.False(game.LevelInfos["intro02"].Finished);
        }

        [Fact]
        public void FinishingTheLastLevelShowsFinishedScreen()
        {
            GameRunner runner = new GameRunner();
            // space03 is the last level of the last world, so finishing it leads to the finished
            // screen instead of the next level.
            runner.StartLevel(3, "space03");
            FinishAtGoal(runner);
            Assert.Equal(HyperbolicGame.State.GameFinishedScreen, runner.Game.GameState);
            Assert.Same(runner.Game.menuSong, MediaPlayer.Queue.ActiveSong);

            runner.Tap(640, 660);
            Assert.Equal(HyperbolicGame.State.MainMenu, runner.Game.GameState);
        }

        static float JumpApex(GameRunner runner, int world, string id)
        {
            Level level = runner.StartLevel(world, id);
            runner.Seconds(0.5);
            // Y grows downward, so the smallest Y over 90 frames (1.5 s) is the highest point, and
            // ground minus apex is the jump height.
            float ground = level.player.Position.Y, apex = ground;
            Hold(runner, Jump);
            for (int i = 0; i < 90; i++)
            {
                runner.Frames(1);
                apex = Math.Min(apex, level.player.Position.Y);
            }
            runner.Release();
            return ground - apex;
        }

        [Fact]
        public void SpaceLevelsJumpFloatyAndDrawFlipped()
        {
            GameRunner runner = new GameRunner();
            Assert.True(JumpApex(runner, 3, "space01") > JumpApex(runner, 0, "intro01") * 1.5f);

            runner.StartLevel(3, "space02");
            runner.Seconds(1);
            Color[] pixels = new Color[HyperbolicGame.Resolution.X * HyperbolicGame.Resolution.Y];
            runner.Game.GraphicsDevice.GetBackBufferData(pixels);
            Color floor = new Color(0x60, 0x40, 0xa0);
            // The floor colour appears at row 2, near the top of the back buffer, which shows the
            // space level drawn upside down.
            Assert.Equal(floor, pixels[HyperbolicGame.Resolution.X * 2 + 400]);
            Assert.Equal(floor, pixels[HyperbolicGame.Resolution.X * 2 + 40]);
            Assert.NotEqual(pixels[HyperbolicGame.Resolution.X * 400 + 400], pixels[HyperbolicGame.Resolution.X * 400 + 40]);
        }

        [Fact]
        public void EachWorldPlaysItsSongAndMusicToggleMutes()
        {
            GameRunner runner = new GameRunner();
            // The expected song names, indexed by world.
            string[] songs = { "Violet", "Energize", "Last Stand", "Supernova" };
            for (int world = 0; world < 4; world++)
            {
                runner.StartLevel(world, runner.Game.LevelIDList[world][0]);
                Assert.Equal(songs[world], runner.Game.currentSongName);
            }
            Song song = MediaPlayer.Queue.ActiveSong;
            runner.StartLevel(3, "space02");
            // Starting another level of the same world keeps the active song and does not start it
            // again.
            Assert.Same(song, MediaPlayer.Queue.ActiveSong);

            runner.Game.GameState = HyperbolicGame.State.MainMenu;
            runner.Tap(125, 125);
            // Music off sets the player volume to 0. Turning it back on restores MusicVolume.
            Assert.Equal(0f, MediaPlayer.Volume);
            runner.Tap(125, 125);
            Assert.Equal(HyperbolicGame.MusicVolume, MediaPlayer.Volume);
        }

        [Fact]
        public void EveryThirdFinishShowsAnInterstitialAd()
        {
            GameRunner runner = new GameRunner();
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            // Showing an interstitial writes a line to the console, so the output is captured and
            // is always restored in finally.
            Console.SetOut(output);
            try
            {
                for (int i = 0; i < 3; i++)
                {
                    // This check runs before each of the three finishes, so no ad may appear after
                    // the first or second finish.
                    Assert.DoesNotContain("Interstitial ad shown", output.ToString());
                    runner.StartLevel(0, "intro01");
                    FinishAtGoal(runner);
                }
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("Interstitial ad shown: YOUR_AD_UNIT_ID", output.ToString());
        }
    }
}
