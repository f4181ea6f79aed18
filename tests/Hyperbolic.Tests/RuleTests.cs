/*
 * Tests the game's rules through a GameRunner, which starts levels, advances frames or seconds,
 * and taps the screen. Each test builds its own runner, except the medal test, which needs none.
 * The helpers StandOn, Opens and Track set up a situation and drive it. Assertions cover collision
 * sides, tile lookup outside the level and across layers, special tiles, deaths, medals, save
 * loading, level unlocking, world progression, and moving hazards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace Hyperbolic.Tests
{
    /// <summary>
    /// The rules that the jobs rest on.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void CollidesNamesTheSideOfTheSpriteThatIsTouched()
        {
            // The sprite covers x 100..164 and y 100..164.
            Sprite sprite = new Sprite(new Vector2(100, 100), 64, 64, null);

            // The rectangle spans y 60..105, so it overlaps the sprite's top by 5 px while staying
            // inside it horizontally.
            Assert.Equal(Collision.TOP, sprite.Collides(new Rectangle(110, 60, 20, 45)));
            Assert.Equal(Collision.BOTTOM, sprite.Collides(new Rectangle(110, 160, 20, 45)));
            // The rectangle spans x 70..105, so it overlaps the left edge by 5 px.
            Assert.Equal(Collision.LEFT, sprite.Collides(new Rectangle(70, 110, 35, 20)));
            Assert.Equal(Collision.RIGHT, sprite.Collides(new Rectangle(160, 110, 35, 20)));
            // The rectangle starts exactly at x 164, the sprite's right edge, so touching without
            // overlap counts as no collision.
            Assert.Equal(Collision.NONE, sprite.Collides(new Rectangle(164, 100, 20, 20)));
        }

        [Fact]
        public void GetCollisionAtTheEdgesAndThroughTheLayers()
        {
            Level level = new GameRunner().StartLevel(0, "intro01");

            // Columns left or right of the level read 0, and rows above it read 1. Rows below read
            // 1 until sizeY + 3, which reads 3 and also sets the player's isFallingIntoDeath flag
            // as a side effect.
            Assert.Equal(0, level.GetCollision(-1, 5));
            Assert.Equal(0, level.GetCollision(level.sizeX, 5));
            Assert.Equal(1, level.GetCollision(5, -1));
            Assert.Equal(1, level.GetCollision(5, level.sizeY + 2));
            Assert.False(level.player.isFallingIntoDeath);
            Assert.Equal(3, level.GetCollision(5, level.sizeY + 3));
            Assert.True(level.player.isFallingIntoDeath);

            // These values describe intro01 as shipped: cell (5,11) is empty and cell (5,5) is
            // solid.
            Assert.Equal(0, level.GetCollision(5, 11));
            Assert.Equal(1, level.GetCollision(5, 5));
            level.ForegroundLayers[0].objects[5, 5] = new GameObject(0, 1, 0);
            level.ForegroundLayers[3].objects[5, 5] = new GameObject(0, 2, 0);
            // The expected results follow the larger value, not layer order: layer 3's 2 beats
            // layer 0's 1 here, and layer 1's 4 beats layer 3's 2 below.
            Assert.Equal(2, level.GetCollision(5, 5));
            level.ForegroundLayers[1].objects[5, 5] = new GameObject(0, 4, 0);
            Assert.Equal(4, level.GetCollision(5, 5));
        }

        /// <summary>
        /// Starts intro01 with the two tiles under the start point replaced.
        /// </summary>
        static Level StandOn(GameRunner runner, Func<GameObject> tile)
        {
            // The delegate is called once per cell, so the two cells never share one GameObject
            // instance, which matters for stateful tiles such as ActionObject.
            Level level = runner.StartLevel(0, "intro01");
            level.ForegroundLayers[0].objects[2, 11] = tile();
            level.ForegroundLayers[0].objects[3, 11] = tile();
            return level;
        }

        [Fact]
        public void SpecialTilesActOnThePlayer()
        {
            GameRunner runner = new GameRunner();

            Level level = StandOn(runner, () => new GameObject(0, Blocks.DEADLY, 0));
            // Five frames are enough for the player to touch the deadly tiles and trigger a
            // restart.
            runner.Frames(5);
            Assert.True(level.levelRestarting);

            level = StandOn(runner, () => new GameObject(0, Blocks.SPRINGBOARD, 0));
            float y = level.player.Position.Y;
            runner.Seconds(0.4);
            Assert.True(level.player.Position.Y < y - 300);

            level = StandOn(runner, () => new GameObject(0, Blocks.BOOST_RIGHT, 0));
            runner.Seconds(0.5);
            // 128 is column 2 times the 64 px tile, so the boost must carry the player more than
            // one tile past its start.
            Assert.True(level.player.Position.X > 128 + 64);

            level = StandOn(runner, () => new GameObject(0, Blocks.BOOST_LEFT, 0));
            runner.Seconds(0.5);
            Assert.True(level.player.Position.X < 128 - 64);

            // The ActionObject steps through tiles 0, 1 and 2, the last of which is EMPTY. After
            // 0.5 s it reads tile 2, and the player drops below row 11 (11 × 64 = 704).
            level = StandOn(runner, () => new ActionObject(new[] { 0, 1, 2 }, new[] { Blocks.ACTION, Blocks.ACTION, Blocks.EMPTY }, 0));
            runner.Seconds(0.5);
            Assert.Equal(2, level.ForegroundLayers[0].objects[2, 11].Tile);
            Assert.True(level.player.Position.Y > 11 * 64);

            level = runner.StartLevel(0, "intro01");
            // A FALL tile at sizeY returns EMPTY and leaves the level running. With
            // isFallingIntoDeath set, the same call at sizeY + 3 restarts the level.
            Assert.Equal(Blocks.EMPTY, Blocks.OnPlayerCollision(5, level.sizeY, Blocks.FALL, Collision.BOTTOM, Vector2.Zero, level.player));
            Assert.False(level.levelRestarting);
            level.player.isFallingIntoDeath = true;
            Blocks.OnPlayerCollision(5, level.sizeY + 3, Blocks.FALL, Collision.BOTTOM, Vector2.Zero, level.player);
            Assert.True(level.levelRestarting);
        }

        [Fact]
        public void LeftBehindOrBelowTheScreenKills()
        {
            GameRunner runner = new GameRunner();
            Level level = runner.StartLevel(0, "intro01");
            // Moving the camera far to the side leaves the player behind the screen, which
            // restarts the level within one frame.
            level.Camera.Position = new Vector2(-1000, 0);
            runner.Frames(1);
            Assert.True(level.levelRestarting);

            level = runner.StartLevel(1, "factory12");
            level.Camera.Position = Vector2.Zero;
            // The player is placed 150 px below the screen height.
            level.player.Position = new Vector2(64, HyperbolicGame.Height + 150);
            runner.Frames(1);
            Assert.True(level.levelRestarting);
        }

        [Fact]
        public void MedalThresholds()
        {
            // With no best time the medal is 0. Both limits are inclusive: 12.01 s gives 1,
            // exactly 12 s gives 2, and exactly 6 s gives 3.
            LevelInfo info = new LevelInfo { TimeForSilver = TimeSpan.FromSeconds(12), TimeForGold = TimeSpan.FromSeconds(6) };
            Assert.Equal(0, info.AchievedMedal);
            info.BestTime = TimeSpan.FromSeconds(12.01);
            Assert.Equal(1, info.AchievedMedal);
            info.BestTime = TimeSpan.FromSeconds(12);
            Assert.Equal(2, info.AchievedMedal);
            info.BestTime = TimeSpan.FromSeconds(6);
            Assert.Equal(3, info.AchievedMedal);
        }

        [Fact]
        public void SaveReadsKnownLevelsUpToAnEmptyLine()
        {
            // This runner is built only for its side effects, and its instance is discarded.
            new GameRunner();
            // By the asserts, the lines are: current level, two booleans (the second read as
            // PlaySFX), attempts, total play time, then id;time pairs up to an empty line. The
            // unknown gone01 is skipped, and intro02 after the blank line is ignored.
            using (StreamWriter writer = new StreamWriter(IsolatedStorageFile.GetUserStoreForApplication().OpenFile("savegame.dat", FileMode.Create)))
                writer.Write("city02\nTrue\nFalse\n7\n00:03:00\ngone01;00:00:01\nintro01;00:00:05\n\nintro02;00:00:05\n");

            // The second runner's game reads the file written above.
            HyperbolicGame game = new GameRunner(false).Game;
            Assert.Equal("city02", game.CurrentLevelID);
            Assert.False(game.PlaySFX);
            Assert.Equal(7, game.TotalAttemps);
            Assert.Equal(TimeSpan.FromMinutes(3), game.TotalPlayTime);
            Assert.Equal(TimeSpan.FromSeconds(5), game.LevelInfos["intro01"].BestTime);
            Assert.False(game.LevelInfos["intro02"].Finished);
        }

        /// <summary>
        /// Shows a world's level selection and taps a level item; true when the level opens.
        /// </summary>
        static bool Opens(GameRunner runner, int world, int index)
        {
            // The 1.6 s wait precedes the tap. Items sit in columns of four, so index 5 falls in
            // column 1, row 1, and is tapped at (670, 340).
            runner.Game.CurrentWorldIndex = world;
            runner.Game.LevelSelectionMenu.Init(world);
            runner.Game.GameState = HyperbolicGame.State.LevelSelection;
            runner.Seconds(1.6);
            runner.Tap(240 + 430 * (index / 4), 200 + 140 * (index % 4));
            return runner.Game.GameState == HyperbolicGame.State.Level && runner.Level.LevelID == runner.Game.LevelIDList[world][index];
        }

        [Fact]
        public void LevelsOpenWhenCurrentFinishedOrForMedals()
        {
            GameRunner runner = new GameRunner();
            // Index 4 of world 0 stays locked until city02 is finished. Making city03 current
            // opens index 5.
            Assert.False(Opens(runner, 0, 4));
            runner.Game.LevelInfos["city02"].Finished = true;
            Assert.True(Opens(runner, 0, 4));
            runner.Game.CurrentLevelID = "city03";
            Assert.True(Opens(runner, 0, 5));

            // World 3's first level is locked at first. With the first 36 stored best times at 10
            // s, indices 0 and 1 open but 2 does not. At 5 s, index 2 opens too.
            Assert.False(Opens(runner, 3, 0));
            foreach (LevelInfo info in runner.Game.LevelInfos.Values.Take(36))
                info.BestTime = TimeSpan.FromSeconds(10);
            Assert.True(Opens(runner, 3, 0));
            Assert.True(Opens(runner, 3, 1));
            Assert.False(Opens(runner, 3, 2));
            foreach (LevelInfo info in runner.Game.LevelInfos.Values.Take(36))
                info.BestTime = TimeSpan.FromSeconds(5);
            Assert.True(Opens(runner, 3, 2));
        }

        [Fact]
        public void AfterAWorldsLastLevelComesTheNextWorldAndAfterSpaceLevelSelection()
        {
            GameRunner runner = new GameRunner();
            runner.StartLevel(0, "city09");
            // Finishing city09 moves the world index to 1. The tap after 2.1 s then opens
            // factory01.
            JobTests.FinishAtGoal(runner);
            Assert.Equal(1, runner.Game.CurrentWorldIndex);
            runner.Seconds(2.1);
            runner.Tap(475, 545);
            Assert.Equal("factory01", runner.Level.LevelID);

            runner.StartLevel(3, "space01");
            JobTests.FinishAtGoal(runner);
            // After space01 the current level becomes "NAN", and the same tap returns to level
            // selection with the menu song queued.
            Assert.Equal("NAN", runner.Game.CurrentLevelID);
            runner.Seconds(2.1);
            runner.Tap(475, 545);
            Assert.Equal(HyperbolicGame.State.LevelSelection, runner.Game.GameState);
            Assert.Same(runner.Game.menuSong, MediaPlayer.Queue.ActiveSong);
        }

        /// <summary>
        /// Advances the sprite at 60 frames per second, passing frame × i as total time, and
        /// records Rect after each update. For example, 2 seconds gives 120 rectangles.
        /// </summary>
        static List<Rectangle> Track(Sprite sprite, double seconds)
        {
            List<Rectangle> rects = new List<Rectangle>();
            TimeSpan frame = TimeSpan.FromSeconds(1.0 / 60);
            for (int i = 0; i < seconds * 60; i++)
            {
                sprite.Update(new GameTime(frame * i, frame));
                rects.Add(sprite.Rect);
            }
            return rects;
        }

        [Fact]
        public void FireBlastsAndPlatformsTurnAtTheirEnds()
        {
            Level level = new GameRunner().StartLevel(0, "intro01");

            // The unflipped blast keeps its bottom at 384 (256 + 128) while its height varies from
            // 0 to 128, and it grows back to 128 after vanishing. The flipped blast keeps its top
            // at 256 instead.
            List<Rectangle> blast = Track(new FireBlast(new Vector2(0, 256), 0, false, 100, level), 2);
            Assert.All(blast, rect => Assert.InRange(rect.Height, 0, 128));
            Assert.All(blast, rect => Assert.Equal(384, rect.Bottom));
            Assert.Contains(blast.Skip(blast.FindIndex(rect => rect.Height == 0)), rect => rect.Height == 128);
            Assert.All(Track(new FireBlast(new Vector2(0, 256), 0, true, 100, level), 2), rect => Assert.Equal(256, rect.Top));

            // A range of 4 means 256 px of travel. The 10 px margins allow for overshoot at either
            // end, and the platform must reach the far end again after coming back.
            List<Rectangle> horizontal = Track(new MovingPlatform(new Vector2(640, 320), MovingPlatform.HORIZONTAL, 4, null, 2, level), 12);
            Assert.InRange(horizontal.Min(rect => rect.X), 630, 640);
            Assert.InRange(horizontal.Max(rect => rect.X), 640 + 256, 640 + 266);
            int back = horizontal.FindIndex(horizontal.FindIndex(rect => rect.X >= 640 + 256), rect => rect.X < 640);
            Assert.Contains(horizontal.Skip(back), rect => rect.X >= 640 + 256);

            // A vertical range of 2 gives 128 px of travel.
            List<Rectangle> vertical = Track(new MovingPlatform(new Vector2(640, 320), MovingPlatform.VERTICAL, 2, null, 2, level), 4);
            Assert.InRange(vertical.Min(rect => rect.Y), 310, 320);
            Assert.InRange(vertical.Max(rect => rect.Y), 320 + 128, 320 + 138);
        }

        [Fact]
        public void BallsHopAgainAndTurnAtWalls()
        {
            Level level = new GameRunner().StartLevel(0, "intro01");

            // The ball must rise more than 200 px and land back on y 640 at least twice.
            List<Rectangle> hops = Track(new BounceBall(new Vector2(320, 640), level), 3);
            Assert.True(hops.Min(rect => rect.Y) < 640 - 200);
            Assert.True(hops.Where((rect, i) => i > 0 && rect.Y == 640 && hops[i - 1].Y < 640).Count() >= 2);

            // Started at x 64 heading in direction -1, the ball reaches x 0 and then ends past its
            // start, staying on y 640 throughout.
            List<Rectangle> rolls = Track(new HorizontalBall(new Vector2(64, 640), 300, -1, level), 1);
            Assert.Equal(0, rolls.Min(rect => rect.X));
            Assert.True(rolls.Last().X > 64);
            Assert.All(rolls, rect => Assert.Equal(640, rect.Y));
        }
    }
}
