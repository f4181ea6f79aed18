/*
 * The player character reads on-screen touch buttons, runs its own physics against the level's
 * tiles and sprites, and dies when it leaves the screen. Update runs in a fixed order: input,
 * ApplyPhysics (velocity, jump curve, move, tile collisions, sprite collisions), screen bounds,
 * powerups, then animation. Afterwards it clears xDirection, isJumping and isBoosting, so input or
 * BoostLeft/BoostRight must set them again every frame. Jump launch, duration, gravity and power
 * are state that Init, DoJump and head collisions reset, with gentler values on space01. Collected
 * stars roll over into lives.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using System;
using System.Linq;

namespace Hyperbolic
{
    public class Player : Sprite
    {
        /// <summary>
        /// Units are pixels and seconds: accelerations in px/s², speeds in px/s, jump times in
        /// seconds. The drag factors are applied once per frame.
        /// </summary>
        const float STANDARD_ACCELERATION = 4800f;
        public const float MAX_ACCELERATION = 7500f;
        const float MAX_SPEED = 1800f;
        const float GROUND_DRAG = 0.82f;
        const float AIR_DRAG = 0.85f;
        const float MAX_FALL_SPEED = 1200.0f;
        const float GRAVITY_ACCELERATION = 4500f;
        const float CLIMBING_SPEED = 250f;
        const float MAX_JUMP_TIME = 0.64f;
        const float JUMP_LAUNCH_VELOCITY = -2200;
        const float JUMP_POWER = 0.25f;

        private int xDirection;
        public int facingDirection;
        public float acceleration;
        private bool isAccelerating;
        private int previousXDirection;
        private bool isDucked;
        private bool wasDucked;
        private bool isPressingDown;
        private bool isPressingUp;
        private bool isBoosting;
        private float boostValue;
        public bool isFallingIntoDeath;
        private float footStepsTimer;

        public bool isJumping;
        private bool wasJumping;
        private float jumpTime;
        private bool isBouncing;

        public bool isOnSpringBoard;
        public float springBoardDepth;

        private float onSpringBoardTime;
        public bool isOnPlatform;
        
        public bool Controllable { get; set; }

        private float standingTime;
        public bool Standing { get; set; }

        private KeyboardState prevKbState;

        public Texture2D Texture { get { return texture; } }

        public bool hasRun;
        public bool hasJumped;

        public Color Color { get; set; }

        private Animation idleAnimation;
        private Animation runAnimation;
        private Animation jumpAnimation;
        private Animation duckAnimation;
        private Animation fallAnimation;

        private float jumpLaunchVelocity = JUMP_LAUNCH_VELOCITY;
        private float maxJumpTime = MAX_JUMP_TIME;
        private float gravityAcceleration = GRAVITY_ACCELERATION;
        private float jumpPower = JUMP_POWER;
        private float speedBoostTimer;

        private HyperbolicGame game;
        private int stars;
        private int lives;

        /// <summary>
        /// The hitbox is offset from the draw position into the frame. Ducking keeps only the lower
        /// half of the height and shifts the box 10 pixels left.
        /// </summary>
        public override Rectangle Rect
        {
            get
            {
                if (isDucked)
                {
                    return new Rectangle((int)position.X + 30, (int)position.Y + 12 + height / 2, width, height / 2);
                }

                return new Rectangle((int)position.X + 40, (int)position.Y + 12, width, height);
            }
        }

        public Level Level
        {
            get { return level; }
            set { level = value; }
        }

        /// <summary>
        /// Reaching 100 resets the count to 0 and adds a life; for example, 99 + 1 gives 0 stars
        /// and one extra life.
        /// </summary>
        public int Stars
        {
            get { return stars; }
            set
            {
                stars = value;
                if (stars >= 100)
                {
                    stars = 0;
                    Lives += 1;
                }
            }
        }

        public int Lives
        {
            get { return lives; }
            set
            {
                lives = value;
            }
        }

        public Player(Level level, HyperbolicGame game) : base(Vector2.Zero, 25, 125, level)
        {
            this.game = game;
            texture = game.Content.Load<Texture2D>("Textures/Character/hyper_runner");
            prevKbState = Keyboard.GetState();

            idleAnimation = new Animation(texture, new Point(0, 1), 109, 150);
            runAnimation = new Animation(texture, 0, 12, 0, 109, 150);
            jumpAnimation = new Animation(texture, new Point(2, 1), 109, 150);
            fallAnimation = new Animation(texture, new Point(3, 1), 109, 150);
            duckAnimation = new Animation(texture, new Point(1, 1), 109, 150);

            animation = idleAnimation;
            Lives = 5;
        }

        /// <summary>
        /// Resets movement and jump state for a fresh life, leaving the position to the caller. On
        /// space01, jumps launch slower, last up to 1.2 s and fall under weaker gravity.
        /// </summary>
        public void Init()
        {
            velocity = Vector2.Zero;
            facingDirection = 1;
            Controllable = true;
            isDying = false;
            isBouncing = false;
            jumpLaunchVelocity = JUMP_LAUNCH_VELOCITY;
            maxJumpTime = MAX_JUMP_TIME;
            gravityAcceleration = GRAVITY_ACCELERATION;
            jumpPower = JUMP_POWER;

            if (level.LevelID == "space01")
            {
                jumpLaunchVelocity = -1600;
                maxJumpTime = 1.2f;
                gravityAcceleration = 2000;
                jumpPower = 0.55f;
            }

            isBoosting = false;
            speedBoostTimer = 0;
        }

        public override void Update(GameTime gameTime)
        {
            // A dying player is frozen, with no input, physics or animation, until Init clears
            // isDying.
            if (isDying) return;

            wasDucked = isDucked;

            if (Controllable)
            {
                GetInput(Keyboard.GetState(), GamePad.GetState(PlayerIndex.One));
            }

            ApplyPhysics(gameTime);
            HandleScreenBoundaries();
            HandlePowerups(gameTime);
            UpdateAnimations(gameTime);

            // Keeps this frame's direction so that ApplyPhysics can detect a reversal next frame.
            previousXDirection = xDirection;
            xDirection = 0;

            isJumping = false;
            isBoosting = false;
        }

        private void GetInput(KeyboardState kbState, GamePadState gamePadState)
        {
            isJumping = false;

            // Every active touch is tested against the level's buttons. Later touches override
            // earlier ones, and within one touch the right button wins over the left.
            TouchCollection collection = TouchPanel.GetState();

            foreach (var touch in collection)
            {
                // Touch positions arrive in device pixels and are divided by Resolution/virtual
                // size to reach the virtual coordinates the buttons use. For example, a 960-wide
                // device with a 1920-wide game gives a scale of 0.5, so a touch at x 480 maps to
                // 960.
                float scaleX = (float)HyperbolicGame.Resolution.X / HyperbolicGame.Width;
                float scaleY = (float)HyperbolicGame.Resolution.Y / HyperbolicGame.Height;
                Vector2 touchPos = new Vector2(touch.Position.X / scaleX, touch.Position.Y / scaleY);
               
                if (level.buttonLeft.Contains(touchPos)) xDirection = -1;
                if (level.buttonRight.Contains(touchPos)) xDirection = 1;

                if (level.buttonJump.Contains(touchPos))
                {
                    isJumping = true;
                    hasJumped = true;
                }
            }
            
            // Facing changes only while a direction is held, so the sprite keeps its last facing
            // when input stops.
            if (xDirection != 0) { facingDirection = xDirection; hasRun = true; }
        }

        private void ApplyPhysics(GameTime gameTime)
        {
             float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            Vector2 prevPosition = position;
            // Uses the acceleration left from the previous frame, which may be the 11500 set by a
            // speed boost before the clamp below lowers it.
            velocity.X += xDirection * acceleration * elapsed;
            velocity.Y = MathHelper.Clamp(velocity.Y + gravityAcceleration * elapsed, -MAX_FALL_SPEED, MAX_FALL_SPEED);

            if (isBouncing) 
            {
                jumpLaunchVelocity = -3000;
                maxJumpTime = 0.8f;
            }

            velocity.Y = DoJump(gameTime);
            // Holding a direction builds acceleration by 2800 px/s² per second within 4800 to
            // 7500, so a full ramp takes about 0.96 s.
            acceleration = MathHelper.Clamp(acceleration + 2800f * elapsed, STANDARD_ACCELERATION, MAX_ACCELERATION);
                        
            if (isOnGround)
            {
                velocity.X *= GROUND_DRAG;
            }
            else
            {
                velocity.X *= AIR_DRAG;
            }

            velocity.X = MathHelper.Clamp(velocity.X, -MAX_SPEED, MAX_SPEED);
            
            position += velocity * elapsed;
            // Rounding to whole pixels makes the exact equality checks against prevPosition below
            // dependable.
            position = new Vector2((float)Math.Round(position.X), (float)Math.Round(position.Y));

            HandleCollisions();
            HandleSpriteCollisions();

            // No horizontal movement after collisions zeroes horizontal speed and counts standing
            // time; half a second of this drops acceleration back to standard.
            if (position.X == prevPosition.X)
            {
                velocity.X = 0;
                standingTime += elapsed;
            }
            else
            {
                standingTime = 0;
            }
            if (position.Y == prevPosition.Y)
            {
                velocity.Y = 0;
            }

            if (xDirection != previousXDirection)
            {
                // A reversal cuts acceleration by 20%, for example from 7500 to 6000; the next
                // frame's clamp lifts anything below 4800 back to 4800.
                acceleration *= 0.8f;
            }
            if (standingTime > 0.5) 
            { 
                acceleration = STANDARD_ACCELERATION; 
            }

            // Ducking needs the down input, ground contact and a horizontal speed under 200 px/s
            // in either direction.
            if(isPressingDown && isOnGround && velocity.X > -200 && velocity.X < 200)
            {
                isDucked = true;
            }
            else
            {
                isDucked = false;
            }

            // isOnPlatform is cleared right after this check, so whatever sets it must do so again
            // during this frame's collisions to suppress the landing sound.
            if (isOnGround && velocity.Y > 0 && !isOnPlatform)
                game.PlaySound("player_landing", 0.8f);

            isOnPlatform = false;
        }

        private float DoJump(GameTime gameTime)
        {
            return DoJump(gameTime, 1);
        }

        /// <summary>
        /// Returns this frame's vertical velocity. While jump is held or a bounce is active,
        /// jumpTime grows and velocity follows launch × (1 − (t/maxJumpTime)^jumpPower), strong at
        /// first and easing to 0. With the defaults at t = 0.04 s, 0.0625^0.25 = 0.5, which gives
        /// −1100 px/s.
        /// </summary>
        private float DoJump(GameTime gameTime, int speed)
        {
            float jumpVelocity = velocity.Y;

            if (isJumping || isBouncing)
                isDucked = false;

            if (isJumping || isBouncing)
            {
                // Starting needs a fresh press on the ground; a running jumpTime or a bounce
                // continues without ground contact, and the sound plays only on the grounded
                // press.
                if ((!wasJumping && isOnGround) || jumpTime > 0.0f || isBouncing)
                {
                    if (!wasJumping && isOnGround)
                        game.PlaySound("player_jump", 0.8f);
                    jumpTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                }

                if (0 < jumpTime && jumpTime <= maxJumpTime)
                {
                    jumpVelocity = jumpLaunchVelocity * (1.0f - (float)Math.Pow((jumpTime / maxJumpTime), jumpPower));
                }
                else
                {
                    // Past maxJumpTime the jump ends: the jump parameters return to the level
                    // defaults and any bounce finishes, leaving gravity in control.
                    jumpTime = 0.0f;
                    jumpLaunchVelocity = JUMP_LAUNCH_VELOCITY;
                    maxJumpTime = MAX_JUMP_TIME;

                    if (level.LevelID == "space01")
                    {
                        jumpLaunchVelocity = -1600;
                        maxJumpTime = 1.2f;
                    }

                    isBouncing = false;
                }
            }
            else
            {
                // Releasing the button resets jumpTime, so the jump cannot resume mid-air and the
                // gravity-updated velocity is kept.
                jumpTime = 0.0f;
            }
            // Records this frame's input so the next frame can tell a held button from a new
            // press.
            wasJumping = isJumping;

            return jumpVelocity * speed;
        }

        private void HandleCollisions()
        {
            Rectangle bounds = Rect;
            // These are the tiles the hitbox overlaps. Subtracting 1 after Ceiling skips a tile
            // the box only touches: a right edge at exactly 2 × Tilesize gives ceil(2) − 1 = 1.
            int leftTile = (int)Math.Floor((float)bounds.Left / HyperbolicGame.Tilesize);
            int rightTile = (int)Math.Ceiling(((float)bounds.Right / HyperbolicGame.Tilesize)) - 1;
            int topTile = (int)Math.Floor((float)bounds.Top / HyperbolicGame.Tilesize);
            int bottomTile = (int)Math.Ceiling((float)bounds.Bottom / HyperbolicGame.Tilesize) - 1;

            // Ground contact starts from the externally set Standing flag and is then raised by
            // tile contacts.
            isOnGround = Standing;

            for (int y = topTile; y <= bottomTile; ++y)
            {
                for (int x = leftTile; x <= rightTile; ++x)
                {
                    int collision = level.GetCollision(x, y);

                    // Empty tiles are skipped entirely, so the player passes through them.
                    if (collision == Blocks.EMPTY)
                        continue;

                    Rectangle tileBounds = new Rectangle(x * HyperbolicGame.Tilesize, y * HyperbolicGame.Tilesize, HyperbolicGame.Tilesize, HyperbolicGame.Tilesize);
                    Vector2 depth = bounds.GetIntersectionDepth(tileBounds);
                    // Collides reports the contact side as a Collision value. Non-solid blocks go
                    // to Blocks.OnPlayerCollision, whose return value is the block type used for
                    // the rest of this tile.
                    int blockCollision = Collides(tileBounds);

                    if (collision != Blocks.SOLID)
                    {
                        collision = Blocks.OnPlayerCollision(x, y, collision, blockCollision, depth, this);
                    }

                    if (depth != Vector2.Zero)
                    {
                        float absDepthX = Math.Abs(depth.X);

                        if (collision != Blocks.EMPTY && blockCollision == Collision.BOTTOM)
                        {
                            isOnGround = true;
                        }

                        // Head hit: a solid tile above with more than 9 px of horizontal overlap
                        // pushes the player down and ends the jump, restoring the level's jump
                        // defaults.
                        if (blockCollision == Collision.TOP && collision == Blocks.SOLID && absDepthX > 9f)
                        {
                            position = new Vector2(position.X, position.Y + depth.Y);
                            bounds = Rect;
                            jumpTime = 0;
                            jumpLaunchVelocity = JUMP_LAUNCH_VELOCITY;
                            maxJumpTime = MAX_JUMP_TIME;
                            if (level.LevelID == "space01")
                            {
                                jumpLaunchVelocity = -1600;
                                maxJumpTime = 1.2f;
                            }
                            isBouncing = false;
                        }

                        // Once grounded, the vertical depth is applied for this tile and any later
                        // overlapping tile, and bounds is refreshed so the next tiles test against
                        // the moved box.
                        if (isOnGround)
                        {
                            position = new Vector2(position.X, position.Y + depth.Y);
                            bounds = Rect;
                        }
                        
                        if (collision == Blocks.SOLID)
                        {
                            // Side contacts with solid tiles push the player out horizontally and
                            // drop acceleration to standard.
                            if (blockCollision == Collision.LEFT || blockCollision == Collision.RIGHT)
                            {
                                position = new Vector2(position.X + depth.X, position.Y);
                                acceleration = STANDARD_ACCELERATION;
                                bounds = Rect;
                            }
                        }
                    }
                }
            }
        }

        private void HandleSpriteCollisions()
        {
            Rectangle bounds = Rect;

            // A GoalPoint contact stops the loop, so sprites after it in the list get no collision
            // call this frame.
            for (int i = 0; i < level.Sprites.Count; ++i)
            {
                var sprite = level.Sprites[i];
                int collides = sprite.Collides(bounds);
                if (collides != Collision.NONE)
                {
                    sprite.OnPlayerCollision(collides, this);

                    if (sprite is GoalPoint)
                        break;
                }
            }
        }

        private void HandleScreenBoundaries()
        {
            // Adding the camera position gives screen coordinates. The player dies when more than
            // two tiles below the screen while scrolling vertically, or more than two tiles past
            // its left edge otherwise.
            Vector2 movedLocation = position + level.Camera.Position;

            if (level.Camera.VerticalScrolling)
            {
                if (movedLocation.Y > HyperbolicGame.Height + HyperbolicGame.Tilesize * 2)
                {
                    Kill();
                    return;
                }
            }
            else
            {
                if (movedLocation.X < -HyperbolicGame.Tilesize * 2)
                {
                    Kill();
                    return;
                }
            }
        }

        private void HandlePowerups(GameTime gameTime)
        {
            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // While the 2 s timer runs, acceleration is forced to 11500 each frame. The next
            // ApplyPhysics uses that value for speed before clamping it, so the boost takes effect
            // despite the 7500 cap.
            if (speedBoostTimer > 0)
            {
                speedBoostTimer -= elapsedTime;
                acceleration = 11500;
            }

            // Adds ±5000 px/s per second to horizontal speed, only on frames where BoostLeft or
            // BoostRight was called, since Update clears isBoosting.
            if (isBoosting) velocity.X += boostValue * elapsedTime;
        }

        public void SpeedBoost()
        {
            speedBoostTimer = 2f;
            level.powerupAnimatedFont = new AnimatedFont(level.fontHUD, "SPEED BOOST!", Color.White, new Vector2(800, 1200), new Vector2(960, 600), 2f, 3f, level);
        }

        public void BoostLeft()
        {
            boostValue = -5000;
            isBoosting = true;
        }

        public void BoostRight()
        {
            boostValue = 5000;
            isBoosting = true;
        }

        private void UpdateAnimations(GameTime gameTime)
        {
            // While moving, rising shows the jump frame, any other airborne state shows the fall
            // frame, and ground movement shows the run. When still, idle replaces the current
            // animation only once it reports Repeated, and ducking overrides all of these.
            if(velocity.X != 0 || velocity.Y != 0)
            {
                if(velocity.Y < 0)
                    animation = jumpAnimation;
                else if(!isOnGround)
                    animation = fallAnimation;
                if(velocity.X != 0 && isOnGround)
                    animation = runAnimation;
            }
            else
            {
                if(animation.Repeated)
                    animation = idleAnimation;
            }

            if (isDucked)
                animation = duckAnimation;

            UpdateAnimation(gameTime);
        }

        /// <summary>
        /// Starts a bounce on the next physics step: while isBouncing is set, ApplyPhysics raises
        /// the launch to −3000 over 0.8 s, and the bounce ends like a normal jump.
        /// </summary>
        public void Bounce()
        {
            isBouncing = true;
            jumpTime = 0;
        }

        public void Kill()
        {
            // The isDying guard means repeated calls before Init cost only one life and play one
            // sound.
            if (!isDying)
            {
                game.PlaySound("player_death", 1f);
                isDying = true;
                Controllable = false;
                Lives -= 1;
                level.Cancel();
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (!isDying)
            {
                bool flip = facingDirection < 0;
                animation.Draw(spriteBatch, position, Color.LightBlue, flip);
            }
        }
    }
}
