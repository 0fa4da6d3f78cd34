/*
 * Runs a phone dice game on the XNA game loop, with dice simulated in a BEPU physics space. The
 * constructor sets up graphics and loads the saved GameData. Initialize builds the physics space,
 * services, GUI components and dice, then runs base.Initialize on a background thread while Update
 * draws a splash screen. After the splash phase, each Update first handles taps (GUI areas or
 * toggling a die's lock), then flick drags, then steps physics, sums the score and counts a
 * finished throw under a lock on BEPUSpace. Accelerometer readings arrive on the sensor thread and
 * push the dice under that same lock. Both paths set shakingState to running, and UpdateStatistics
 * sets it back to finished once the throw is counted.
 */
using System;
using System.Threading;
using Microsoft.Devices.Sensors;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;

using BEPUphysics.Collidables;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.NarrowPhaseSystems.Pairs;

namespace Dice3D
{
    /// <summary>
    /// Only FS_DEFAULT and FS_STARTED last from one frame to the next; FlickTest assigns FS_STOPPED
    /// and FS_INPROCESS and overwrites them within the same release step.
    /// </summary>
    public enum EFlickState : int { FS_DEFAULT, FS_STARTED, FS_STOPPED, FS_INPROCESS };
    
    /// <summary>
    /// One bit per side, so values combine; H_ALL has all four bits set, which is 15.
    /// </summary>
    [Flags]
    public enum EHit : byte { H_NONE = 0, H_LEFT = 1 << 0, H_BOTTOM = 1 << 1, H_RIGHT = 1 << 2, H_TOP = 1 << 3,
        H_ALL = H_LEFT | H_BOTTOM | H_RIGHT | H_TOP
    };
    /// <summary>
    /// SS_RUNNING means a throw is in progress and UpdateStatistics is waiting for the dice to
    /// settle; SS_FINISHED means that throw has been counted.
    /// </summary>
    public enum EShakingState : int { SS_FINISHED, SS_RUNNING };

    public class MainGame : Game
    {
        public Boolean IsTrial { get; private set; }		// if the game is in trial mode

        /// <summary>
        /// Flicks stay allowed while NoThrowsTrial is at most 30, so the purchase prompt takes over
        /// once the count reaches 31.
        /// </summary>
        private const uint trialThrowsLimit = 30;
        /// <summary>
        /// Keeps LimitReached from opening a new message box on every frame while one is already
        /// open.
        /// </summary>
        public Boolean PromptMessageVisible { get; set; }
        
        /// <summary>
        /// The splash stays up for at least this long, measured by summing ElapsedGameTime in
        /// Update, and also until the init thread finishes.
        /// </summary>
        private const float splashScreenDuration = 2; // in seconds
        private float splashScreenElapsedTime;

        // Calibration experiment
        private const float velocityFactor = 10.0f;
        /// <summary>
        /// Scales the remapped tilt reading into a horizontal impulse, e.g. a reading of 0.5 gives
        /// 150.
        /// </summary>
        private const float accelerometerFactor = 300;

        // -- 
        private EShakingState shakingState;        

        public GameData Data { get; set; }         // game data
        private GraphicsDeviceManager graphics;    // game framework data

        /// <summary>
        /// Non-null only during the splash phase; Update and Draw treat null as the sign that
        /// initialization is done.
        /// </summary>
        private Thread initThread;      // for splashscreen
        
        // BEPU stuffies
        public BEPUphysics.Space BEPUSpace { get; set; }

        private Vector3 accelerometerVector = Vector3.Zero;
        /// <summary>
        /// Holds the last reading that triggered an impulse, so small changes are measured against
        /// it until they add up past the threshold.
        /// </summary>
        private Vector3 previousAccelerometerVector = Vector3.Zero; 

        public TouchLocation firstLocation;
        /// <summary>
        /// Previous and current hold the last two distinct positions of the drag; their difference
        /// sets the flick direction.
        /// </summary>
        public TouchLocation previousLocation;
        public TouchLocation currentLocation;

        public EFlickState flickState;
        public Vector2 flickDelta;

        public MainGame()
        {
            // Turns off the idle screen lock, so the screen stays on while the device is only
            // being shaken.
            Guide.IsScreenSaverEnabled = false;

            // framework stuffies
            graphics = new GraphicsDeviceManager(this);
            graphics.SupportedOrientations = DisplayOrientation.LandscapeLeft;
            graphics.PreferredBackBufferFormat = SurfaceFormat.Color;
            graphics.PreferredDepthStencilFormat = DepthFormat.Depth24;

            // The splash drawing in Update uses this same 800x480 rectangle.
            graphics.PreferredBackBufferWidth = 800;
            graphics.PreferredBackBufferHeight = 480;

            // ignore MSAA
            graphics.PreferMultiSampling = false;            
            
            Content.RootDirectory = "Content";

            // 333333 ticks is about 33.3 ms, which matches the physics time step of 1/30 s set in
            // Initialize.
            TargetElapsedTime = TimeSpan.FromTicks(333333);	// 30 fps
            IsFixedTimeStep = true;

            // sucked immersive mode
            #region Fullscreen
            graphics.IsFullScreen = true;
            #endregion

            // Saved data is loaded before Initialize, which uses Data to create the components and
            // dice.
            Data = new GameData(this, "diceGame");
            Data.Load();

            // The trial flag is read once and kept for the whole session.
            IsTrial = Guide.IsTrialMode;
            PromptMessageVisible = false;
        }

        protected override void Initialize()
        {
            // The sensor is only created here; Update subscribes to it and starts it when the
            // splash phase ends.
            Data.GameAccelerometer = new Accelerometer();
            Data.AccelerometerEnabled = true;

            BEPUSpace = new BEPUphysics.Space();
            BEPUSpace.TimeStepSettings.TimeStepDuration = 1.0f / 30.0f;
            // Z is the vertical axis here, and the gravity is ten times 9.81.
            BEPUSpace.ForceUpdater.Gravity = new Vector3(0.0f, 0.0f, -98.100006f);

            // Update looks up the SpriteBatch and Initialize looks up the Camera through these
            // registrations.
            Services.AddService(typeof(SpriteBatch), new SpriteBatch(GraphicsDevice));
            Services.AddService(typeof(Camera), new Camera(this));

            Data.CreateComponentsWithoutDices();
            Data.CreateDices();

            // TryToRaycast unprojects taps with this camera's View and Proj.
            GameHelper.Instance.CurrentCamera = Services.GetService(typeof(Camera)) as Camera;

            TouchPanelCapabilities tcap = TouchPanel.GetCapabilities();
            // A panel that reports no touch points ends the game; if no panel is connected, the
            // game carries on.
            if (tcap.IsConnected)
            {
                int maxTouch = tcap.MaximumTouchCount;
                if (maxTouch < 1) Exit();
            }

            // Only taps come in as gestures; FlickTest reads drags from the raw touch state.
            TouchPanel.EnabledGestures = GestureType.Tap;

            flickState = EFlickState.FS_DEFAULT;

            // Starting as running lets UpdateStatistics judge the dice from the first physics step
            // on.
            shakingState = EShakingState.SS_RUNNING;
            
            //   Splashscreen threading
            PrepareSplashscreen();
    
            // base.Initialize sets up the components and calls LoadContent on this thread. The
            // splash texture is therefore loaded first, on the main thread, because Update draws
            // it while this thread runs.
            initThread = new Thread(this.InitComponentsInThread);
            initThread.IsBackground = true;
            initThread.Start();
        }

        protected override void LoadContent()
        {
            GameHelper.Instance.GameFont = Content.Load<SpriteFont>("GameFont");
            base.LoadContent();
        }

        protected override void Update(GameTime gameTime)
        {
            // During play the Back button exits; on the menu, scores, statistics and info screens
            // it returns to the game. It is checked even during the splash.
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
            {
                switch (Data.GUI.frame)
                {
                    case EFrame.F_MENU:
                    case EFrame.F_SCORES:
                    case EFrame.F_STATISTICS:
                    case EFrame.F_INFO:
                        Data.GUI.frame = EFrame.F_GAME;
                        break;

                    default:
                        this.Exit();
                        break;
                }
            }

            // Splashscreen check
            if (initThread != null)
            {
                splashScreenElapsedTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                // Join(0) returns at once and is true only when the thread has ended. For example,
                // if init ends at 0.5 s, the splash still shows until 2 s.
                if (initThread.Join(0) == false || splashScreenElapsedTime < splashScreenDuration)
                {
                    SpriteBatch spriteBatch = Services.GetService(typeof(SpriteBatch)) as SpriteBatch;

                    GraphicsDevice.Clear(Color.White);
                    spriteBatch.Begin();
                    spriteBatch.Draw(GameHelper.Instance.Textures["SSTexture"],
                        new Rectangle(0, 0, 800, 480),
                        new Rectangle(0, 0, 800, 480),
                        Color.White, 0, new Vector2(0, 0), SpriteEffects.None, 0);
                    spriteBatch.End();

                    return;
                }
                else
                {
                    // Clearing the thread ends the splash phase, so the sensor handler is attached
                    // just once, here, and game logic starts on the next frame.
                    initThread = null;

                    Data.GameAccelerometer.ReadingChanged += new EventHandler<AccelerometerReadingEventArgs>(Accelerometer_ReadingChanged);
                    Data.GameAccelerometer.Start();

                    return;
                }
            }
            
            // simple touch test
            if (!GestureTest())
            {
                // In trial mode past the limit, flicks are replaced by the prompt, but taps are
                // still handled above.
                if (IsTrial && Data.NoThrowsTrial > trialThrowsLimit)
                {
                    if (!PromptMessageVisible) LimitReached();
                }
                else FlickTest(gameTime);
            }

            // physics stuffies; the sensor thread pushes the dice and sets shakingState under the
            // same lock, so it never does so in the middle of a step or of counting a throw.
            lock (BEPUSpace)
            {
                // With a fixed time step this is normally 1/30 s, the same as the space's
                // TimeStepDuration.
                BEPUSpace.Update((float)gameTime.ElapsedGameTime.TotalSeconds);

                // score, stats
                GetScore();
                UpdateStatistics(gameTime);
            }
            
            base.Update(gameTime);
        }

     

        protected override void Draw(GameTime gameTime)
        {
            // Draw renders nothing during the splash; Update draws the splash itself.
            if (initThread != null) return;
            
            GraphicsDevice.Clear(Color.Black);
            // SpriteBatch changes the depth and rasterizer states, so they are set again each
            // frame before the 3D components draw.
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
                        
            base.Draw(gameTime);
        }

        protected override void OnExiting(Object sender, EventArgs args)
        {
            // The sensor stops and the data is saved before the base exit handling runs.
            Data.GameAccelerometer.Stop();
            Data.Save();
            base.OnExiting(sender, args);
        }

        private void LimitReached()
        {
            PromptMessageVisible = true;
            String msg = "The limit of " + trialThrowsLimit + " throws for the trial version of this game is reached. Click OK to buy the game.";
            // The call returns at once; PromptPurchase runs when the box closes, and button index
            // 0 is "ok".
            Guide.BeginShowMessageBox("Trial version", msg, new String[] { "ok", "cancel" }, 0, MessageBoxIcon.None, this.PromptPurchase, null);
        }

        private void PromptPurchase(IAsyncResult ar)
        {
            // The result is null when the box closes without a button being chosen.
            Int32? returnRes = Guide.EndShowMessageBox(ar);
            if (returnRes != null && returnRes == 0)
            {
                Guide.ShowMarketplace(PlayerIndex.One);
                // game purchase
            }
        }

        #region ==================== main functions tried to be in thread separation

        // for splashscreen
        private void InitComponentsInThread()
        {
            base.Initialize();
        }

        private void PrepareSplashscreen()
        {
            // Loads the texture only once under this key, even if this runs again.
            if (!GameHelper.Instance.Textures.ContainsKey("SSTexture"))
                GameHelper.Instance.Textures.Add("SSTexture", Content.Load<Texture2D>("splashScreenTexture"));
        }

        // game functions
        private bool TryToRaycast(Vector2 position)
        {
            // When locking is not allowed the tap does nothing here, and the false result lets
            // FlickTest run in the same frame.
            if (!Data.CanLock) return false;

            Viewport vp = this.GraphicsDevice.Viewport;
            // Screen depths 0 and 1 unproject to the near and far planes, and the world matrix is
            // identity, so the ray is in world space.
            Vector3 nearU = vp.Unproject(
                new Vector3(position.X, position.Y, 0),
                GameHelper.Instance.CurrentCamera.Proj,
                GameHelper.Instance.CurrentCamera.View,
                Matrix.Identity);

            Vector3 farU = GraphicsDevice.Viewport.Unproject(
                new Vector3(position.X, position.Y, 1),
                GameHelper.Instance.CurrentCamera.Proj,
                GameHelper.Instance.CurrentCamera.View,
                Matrix.Identity);

            Vector3 ray = Vector3.Normalize(farU - nearU);

            BEPUphysics.RayCastResult res;
            // Only the hit the ray cast returns is checked; if its entity is tagged with a
            // GameDice, that die's lock is toggled.
            if (BEPUSpace.RayCast(new Ray(nearU, ray), 3000f, out res))
            {
                EntityCollidable entityCollidable = res.HitObject as EntityCollidable;
                if (entityCollidable != null && entityCollidable.Entity.Tag is GameDice)
                {
                    (entityCollidable.Entity.Tag as GameDice).ToggleLock();
                    return true;
                }
            }

            return false;
        }

        bool GestureTest()
        {
            if (TouchPanel.EnabledGestures != GestureType.None)
            {
                // Reading stops at the first tap; any taps still queued wait for later frames.
                while (TouchPanel.IsGestureAvailable)
                {
                    GestureSample touch = TouchPanel.ReadGesture();
                    if (touch.GestureType == GestureType.Tap)
                    {
                        bool res = false;

                        if (Data.GUI.IsActiveArea((int)touch.Position.X, (int)touch.Position.Y))
                        {
                            Data.GUI.HitArea((int)touch.Position.X, (int)touch.Position.Y);
                            res = true;
                        }
                        else res = TryToRaycast(touch.Position);

                        // A tap resets the flick state, so the press that made the tap does not go
                        // on as a flick.
                        flickState = EFlickState.FS_DEFAULT;

                        // A result of true means the tap was used by the GUI or a die, and
                        // FlickTest is skipped; a tap on empty space returns false.
                        return res;
                    }
                }
            }

            return false;
        }

        // the Calibration experiment
        public void Accelerometer_ReadingChanged(object sender, AccelerometerReadingEventArgs e)
        {
            // Shaking is ignored on the menu frame.
            if (Data.GUI.frame == EFrame.F_MENU) return;

            if (TouchPanel.DisplayOrientation == DisplayOrientation.LandscapeLeft)
            {
                accelerometerVector.X = -(float)e.Y;
                accelerometerVector.Y = (float)e.X;
                accelerometerVector.Z = (float)e.Z;
            }
            else
            {
                accelerometerVector.X = (float)e.Y;
                accelerometerVector.Y = -(float)e.X;
                accelerometerVector.Z = (float)e.Z;
            }

            float gesturingThreshold = 0.06f;
            // An impulse fires only when the reading has moved more than 0.06 from the last
            // reading that fired one. For example, a change of 0.05 does nothing and the stored
            // reading stays as it was.
            if ((previousAccelerometerVector - accelerometerVector).Length() > gesturingThreshold)
            {
                previousAccelerometerVector = accelerometerVector;

                // The horizontal part follows the tilt (0.2 gives 60), and a fixed -100 presses
                // down along Z.
                Vector3 force = new Vector3(
                    accelerometerVector.X * accelerometerFactor,
                    accelerometerVector.Y * accelerometerFactor,
                    -100);
                // Update holds the same lock while it steps the physics and counts the throw.
                lock (BEPUSpace)
                {
                    for (int i = 0; i < Data.Dices.Length; i++)
                    {
                        if (!Data.Dices[i].IsLocked)
                        {
                            Vector3 point = Data.Dices[i].BEPUEntity.Position;
                            // The impulse acts at the die's position with Z stretched by 1.7, so
                            // unless the die sits at Z = 0, the point is off its center and the
                            // die also spins.
                            point.Z *= 1.7f;

                            Data.Dices[i].BEPUEntity.ApplyImpulse(point, force);
                        }
                    }

                    // Marks a new throw, so UpdateStatistics counts it once the dice settle.
                    shakingState = EShakingState.SS_RUNNING;
                }
            }
        }
        void FlickTest(GameTime gameTime)
        {
            TouchCollection touches = TouchPanel.GetState();
            if (touches.Count > 0)
            {
                // Only the first touch point is used.
                TouchLocation touch = touches[0];
                switch (flickState)
                {
                    case EFlickState.FS_DEFAULT:
                        // A drag starts only from a press outside the GUI's active areas.
                        if (touch.State == TouchLocationState.Pressed && !Data.GUI.IsActiveArea((int)touch.Position.X, (int)touch.Position.Y))
                        {
                            firstLocation = touch;
                            // A new drag starts from the press, not from where the last flick ended.
                            previousLocation = currentLocation = touch;
                            flickState = EFlickState.FS_STARTED;
                        }
                        break;

                    case EFlickState.FS_STARTED:
                        // Only moves to a new position are recorded, so previous and current stay
                        // two distinct points.
                        if (touch.State == TouchLocationState.Moved && touch.Position != currentLocation.Position)
                        {
                            previousLocation = currentLocation;
                            currentLocation = touch;
                        }
                        if (touch.State == TouchLocationState.Released)
                        {
                            flickState = EFlickState.FS_STOPPED;
                            // The delta covers only the last step of the drag, not the path from
                            // firstLocation. If the finger is released without moving, previous
                            // equals current and the impulse is a straight (0, 0, 950) pop.
                            flickDelta = currentLocation.Position - previousLocation.Position;

                            flickState = EFlickState.FS_INPROCESS;
                            Vector2 flickDeltaYPositive = flickDelta;
                            // Screen Y grows downward, so it is flipped; an upward swipe gives a
                            // positive world Y. For example, a delta of (20, -10) becomes (20,
                            // 10), which gives a force of (200, 100, 950).
                            flickDeltaYPositive.Y *= -1;

                            Vector3 force = new Vector3(flickDeltaYPositive.X * velocityFactor, flickDeltaYPositive.Y * velocityFactor, 950);                            
                            for (int i = 0; i < Data.Dices.Length; i++)
                            {
                                if (!Data.Dices[i].IsLocked)
                                {
                                    Vector3 point = Data.Dices[i].BEPUEntity.Position;
                                    // Scaling the position by 1.3 puts the point 0.3 times the
                                    // position away from the center, which adds spin unless the
                                    // die is at the origin.
                                    point.X *= 1.3f;
                                    point.Y *= 1.3f;
                                    point.Z *= 1.3f;
                                    Data.Dices[i].BEPUEntity.ApplyImpulse(point, force);
                                }
                            }

                            flickState = EFlickState.FS_DEFAULT;
                            shakingState = EShakingState.SS_RUNNING;
                        }
                        break;
                }
            }
        }

        void HandleCollision(EntityCollidable sender, Collidable other, CollidablePairHandler pair)
        {
            EntityCollidable collidable = other as EntityCollidable;
        }
        #endregion

        public void GetScore()
        {
            // Locked dice count too. WinFaceIndex is taken as zero-based, so indices 0, 5 and 2
            // give 1 + 6 + 3 = 10.
            Data.Score = 0;
            for (int i = 0; i < Data.Dices.Length; i++) 
                Data.Score += Data.Dices[i].WinFaceIndex + 1;
        }

        public void ResetCorrectMove()
        {
            // Clears each die's flag, so the next throw must set it again before it can be
            // counted.
            for(int i = 0; i < Data.Dices.Length; i++)
                Data.Dices[i].ResetCorrectMove();
        }

        public void UpdateStatistics(GameTime gameTime)
        {
            // A throw is counted once, and only while a throw is running.
            if (shakingState == EShakingState.SS_FINISHED) return;

            Boolean stillShaking = false;
            Boolean normalEnd = true;
            Boolean allDicesAreLocked = true;
            for (int i = 0; i < Data.Dices.Length; i++)
            {
                // All three flags are folded over every die: motion if any momentum is above 0.01,
                // a normal end if each die moved correctly or is locked, and whether all dice are
                // locked.
                stillShaking |= Data.Dices[i].BEPUEntity.LinearMomentum.Length() > 0.01f;
                normalEnd &= Data.Dices[i].CorrectMove || Data.Dices[i].IsLocked;
                allDicesAreLocked &= Data.Dices[i].IsLocked;
            }
            // If every die is locked, nothing is counted and the state stays running until a die
            // is unlocked and settles.
            if (stillShaking || !normalEnd || allDicesAreLocked) return;

            // Only unlocked dice add to the face frequencies, because locked dice were not thrown.
            for (int i = 0; i < Data.Dices.Length; i++)
                if (!Data.Dices[i].IsLocked)
                    Data.Frequences[Data.Dices[i].WinFaceIndex]++;

            Data.NoThrows++;
            Data.NoThrowsTrial++;
            shakingState = EShakingState.SS_FINISHED;
            
            ResetCorrectMove();
        }

        public String GetFlickState()
        {
            // Builds a text dump of the flick state and the three tracked touch positions.
            System.Text.StringBuilder gfs = new System.Text.StringBuilder();
            gfs.AppendLine("Flick Info");
            gfs.AppendLine("  State:");	gfs.AppendLine("   " + Enum.GetName(typeof(EFlickState), flickState));
            gfs.AppendLine("  First:");	gfs.AppendLine("   X: " + firstLocation.Position.X);		gfs.AppendLine("   Y: " + firstLocation.Position.Y);
            gfs.AppendLine("  Previous:");	gfs.AppendLine("   X: " + previousLocation.Position.X);	gfs.AppendLine("   Y: " + previousLocation.Position.Y);
            gfs.AppendLine("  Current:");	gfs.AppendLine("   X: " + currentLocation.Position.X);		gfs.AppendLine("   Y: " + currentLocation.Position.Y);

            return gfs.ToString();
        }
    }    
}
