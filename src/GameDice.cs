/*
 * Wraps one physics-driven die: a BEPU box entity, a textured BasicEffect for drawing it, and
 * optional colored axes. Each Update first latches whether the die has moved more than 50 units
 * from a remembered position. It then pushes the die back inside fixed world bounds and works out
 * which face points most along +Z. Contact events from the physics space play a shared impact
 * sound, throttled by a timestamp kept in GameHelper.Instance and so shared by every die. Locking
 * makes the entity kinematic and draws it with the red texture; unlocking makes it dynamic again
 * with the same mass.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.Collidables;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using BEPUphysics.CollisionTests;

namespace Dice3D
{
    /// <summary>
    /// BEPUEntity is assigned in LoadContent and used without null checks by Update, ToString,
    /// ComputeWinFace and ToggleLock; only ResetCorrectMove checks it for null.
    /// </summary>
    public class GameDice : BEPUComponent
    {
        #region Variables definition

        /// <summary>
        /// Dice body rendering effect. 
        /// </summary>
        private BasicEffect effect;

        /// <summary>
        /// Dice information rendering effect.
        /// </summary>
        private BasicEffect infoEffect;

        /// <summary>
        /// Rasterization state for solid drawing.
        /// </summary>
        private RasterizerState rasterizeState;

        /// <summary>
        /// Depth stencil state.
        /// </summary>
        private DepthStencilState depthStencilState;
       
        /// <summary>
        /// Axes definition.
        /// </summary>
        private VertexPositionColor[] axes;

        /// <summary>
        /// Cube faces normals.
        /// </summary>
        private Vector3[] faceNormals;

        /// <summary>
        /// Dice mass.
        /// </summary>
        private const float diceMass = 4.0f;

        #endregion

        /// <summary>
        /// True if the dice moved far enough since the last reset.
        /// </summary>
        public bool CorrectMove { get; private set; }
        /// <summary>
        /// Reference point for CorrectMove; it stays at Vector3.Zero until ResetCorrectMove first
        /// copies the entity position into it, so before that the distance is measured from the
        /// origin.
        /// </summary>
        Vector3 oldPosition;

        /// <summary>
        /// Dice is locked by player.
        /// </summary>
        public bool IsLocked { get; set; }

        /// <summary>
        /// Information axes drawn?
        /// </summary>
        public bool IsAxesDraw { get; set; }

        /// <summary>
        /// Winning face index.
        /// </summary>
        public uint WinFaceIndex { get; private set; }

        #region Constructors definition

        /// <summary>
        /// Starts the die at the world origin; LoadContent later copies initPosition into the
        /// physics entity.
        /// </summary>
        public GameDice(Game game, Vector3 initScale) : this(game, initScale, Vector3.Zero)
        {
        }

        public GameDice(Game game, Vector3 initScale, Vector3 initPosition) : base(game, initScale, initPosition)
        {
            // Index 5 is the +Z normal, the face ComputeWinFace picks for an unrotated die, so the
            // starting value matches the identity orientation.
            WinFaceIndex = 5;
            IsAxesDraw = false;
            IsLocked = false;
            CorrectMove = false;
        }

        #endregion

        #region Initialization methods

        /// <summary>
        /// Initializes this component.
        /// Should be called after GraphicsDevice is available. 
        /// </summary>
        public override void Initialize()
        {
            // base class initialization
            base.Initialize();

            //
            // compute face normals
            // --------------------
            faceNormals = new Vector3[6];

            // near face normal...
            faceNormals[0] = -Vector3.UnitZ;
            // left face normal...
            faceNormals[1] = -Vector3.UnitX;
            // up face normal
            faceNormals[2] = -Vector3.UnitY;
            // down face normal...
            faceNormals[3] = Vector3.UnitY;
            // right face normal,,
            faceNormals[4] = Vector3.UnitX;
            // far face normal...
            faceNormals[5] = Vector3.UnitZ;

            //
            // Setup axes
            // ----------
            // with blue vertical and red horizontal
            axes = new VertexPositionColor[6];
            // X axis -> left-right -> left white
            axes[0].Position = faceNormals[1] * initScale;
            // Multiplying a unit normal by initScale is component-wise, so each axis line spans
            // only its own axis; with initScale (20, 20, 20) the X line runs from (-20,0,0) to
            // (20,0,0), and the white vertex is always the negative end.
            axes[0].Color = Color.White;
            // X axis -> left-right -> right red
            axes[1].Position = faceNormals[4] * initScale;
            axes[1].Color = Color.Red;
            // Y axis -> bottom-top -> white and...
            axes[2].Position = faceNormals[2] * initScale;
            axes[2].Color = Color.White;
            // ... green
            axes[3].Position = faceNormals[3] * initScale;
            axes[3].Color = Color.Green;
            // Z axis -> near-far -> near white
            axes[4].Position = faceNormals[0] * initScale;
            axes[4].Color = Color.White;
            // Z axis -> near-far -> far blue
            axes[5].Position = faceNormals[5] * initScale;
            // The six vertices are consumed in consecutive pairs as a line list, so their order
            // matters: (0,1) is X, (2,3) is Y, (4,5) is Z, and color blends from white along each
            // line.
            axes[5].Color = Color.Blue;

            //
            // effects
            // -------
            // dice
            effect = new BasicEffect(GraphicsDevice);
            effect.PreferPerPixelLighting = true;
            GameHelper.Instance.SetEffectLighting(effect);
            // The texture is set only if LoadContent has already cached it; DrawDice assigns it
            // again every frame, so a null here never reaches drawing.
            effect.Texture = GameHelper.Instance.Textures.ContainsKey("BlueDice") ? GameHelper.Instance.Textures["BlueDice"] : null;
            effect.TextureEnabled = true;
            effect.VertexColorEnabled = false;
            // Called after the helper's lighting setup, so wherever both set the same lighting
            // property, the default values are the ones that remain.
            effect.EnableDefaultLighting();
            effect.Alpha = 1.0f;
           
            // info
            infoEffect = new BasicEffect(GraphicsDevice);
            // No lighting and no texture, so the axes show exactly their vertex colors.
            infoEffect.LightingEnabled = false;
            infoEffect.TextureEnabled = false;
            infoEffect.VertexColorEnabled = true;
            infoEffect.Texture = null;

            rasterizeState = new RasterizerState();
            rasterizeState.MultiSampleAntiAlias = true;
            // Triangles wound counter-clockwise on screen are culled, so the model's front faces
            // must be wound clockwise to be visible.
            rasterizeState.CullMode = CullMode.CullCounterClockwiseFace;
            rasterizeState.FillMode = FillMode.Solid;    

            depthStencilState = new DepthStencilState();
            depthStencilState.DepthBufferEnable = true;
            // With the Less test, a fragment at exactly the stored depth is discarded, and depth
            // writes let dice hide one another.
            depthStencilState.DepthBufferWriteEnable = true;
            depthStencilState.DepthBufferFunction = CompareFunction.Less;    
        }

        #endregion
        #region LoadContent, Update and Draw method


        /// <summary>
        /// Load graphical data and initialize BEPU structures.
        /// </summary>
        protected override void LoadContent()
        {
            // load dice textures
            if (!GameHelper.Instance.Textures.ContainsKey("BlueDice"))
            {
                // Textures and sounds go into shared dictionaries keyed by name, so each asset is
                // loaded once and reused by every die; the ContainsKey checks keep a later die
                // from adding the same key again.
                GameHelper.Instance.Textures.Add("BlueDice", Game.Content.Load<Texture2D>("diceTextureBlue"));
            }
            if (!GameHelper.Instance.Textures.ContainsKey("RedDice"))
            {
                GameHelper.Instance.Textures.Add("RedDice", Game.Content.Load<Texture2D>("diceTextureRed"));
            }

            // load dice model
            LoadModel("Dice", "diceModel");

            // load dice sound
            if (!GameHelper.Instance.Sounds.ContainsKey("DiceDice"))
            {
                GameHelper.Instance.Sounds.Add("DiceDice", Game.Content.Load<SoundEffect>("dice3"));
            }

            // compute local bounding box...
            BEPUEntity = new Box(Vector3.Zero, BB.Max.X - BB.Min.X, BB.Max.Y - BB.Min.Y, BB.Max.Z - BB.Min.Z, diceMass);
            // The box is built at the origin and then moved, so the initPosition passed to the
            // constructor is where the die starts.
            BEPUEntity.Position = initPosition;
            BEPUEntity.AllowStabilization = true;
            // Both tags point back to this die; HandleCollision reads the other collidable's Tag
            // to tell a dice-on-dice contact from any other contact.
            BEPUEntity.Tag = this;
            BEPUEntity.CollisionInformation.Tag = this;
            (Game as MainGame).BEPUSpace.Add(BEPUEntity);

            BEPUEntity.CollisionInformation.Events.ContactCreated += HandleCollision;
        }

        /// <summary>
        /// Update geometry matrices.
        /// </summary>
        /// <param name="gameTime">Timing data.</param>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // check correct move
            if (!CorrectMove)
            {
                // Once true, the flag latches: this check is skipped until ResetCorrectMove clears
                // it, so returning near the start does not undo it. Example: from a reference
                // (0,0,100), a move to (30,40,100) is exactly 50 and does not count, but
                // (40,30,110) is about 51 and does.
                CorrectMove = (BEPUEntity.Position - oldPosition).Length() > 50.0f;
            }
            //
            // check boundaries
            // ----------------
            bool hit = false;
            // Each axis is checked separately, so a die outside the bounds on several axes is
            // corrected on all of them in one update.
            Vector3 tmpPos = BEPUEntity.Position;
            if (tmpPos.X < -400.0f)
            {
                // The die is placed 1.5 dice sizes inside the bound, not on it; with DiceSize 40
                // and X = -410, X becomes -400 + 60 = -340.
                tmpPos.X = -400.0f + (Game as MainGame).Data.DiceSize * 1.5f;
                hit = true;
            }
            if (tmpPos.X > 400.0f)
            {
                tmpPos.X = 400.0f - (Game as MainGame).Data.DiceSize * 1.5f;
                hit = true;
            }
            if (tmpPos.Y < -240.0f)
            {
                tmpPos.Y = -240.0f + (Game as MainGame).Data.DiceSize * 1.5f;
                hit = true;
            }
            if (tmpPos.Y > 240.0f)
            {
                tmpPos.Y = 240.0f - (Game as MainGame).Data.DiceSize * 1.5f;
                hit = true;
            }
            if (tmpPos.Z < 0.0f)
            {
                tmpPos.Z = 0.0f + (Game as MainGame).Data.DiceSize * 1.5f;
                hit = true;
            }
            if (tmpPos.Z > 1800.0f)
            {
                tmpPos.Z = 1800.0f - (Game as MainGame).Data.DiceSize * 1.5f;
                hit = true;
            }
            // Only linear velocity is cleared, so a die pulled back inside keeps its spin.
            if (hit)
            {
                BEPUEntity.Position = tmpPos;
                BEPUEntity.LinearVelocity = Vector3.Zero;
            }

            // Run after the correction so WinFaceIndex matches the orientation at the end of this
            // update.
            ComputeWinFace();
        }

        /// <summary>
        /// Renders dice.
        /// </summary>
        /// <param name="gameTime">Timing data.</param>
        public override void Draw(GameTime gameTime)
        {
            // DrawInfo sets no render states, so the axes are drawn with the rasterizer and depth
            // states DrawDice has just applied.
            DrawDice();
            if (IsAxesDraw)
            {
                DrawInfo();
            }
            base.Draw(gameTime);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Dice Info:");
            sb.AppendLine("  Position:");
            sb.AppendLine("   X: " + BEPUEntity.Position.X);
            sb.AppendLine("   Y: " + BEPUEntity.Position.Y);
            sb.AppendLine("   Z: " + BEPUEntity.Position.Z);
            sb.AppendLine("  Rotation:");
            sb.AppendLine("   X: " + BEPUEntity.Orientation.X);
            sb.AppendLine("   Y: " + BEPUEntity.Orientation.Y);
            sb.AppendLine("   Z: " + BEPUEntity.Orientation.Z);
            sb.AppendLine("   W: " + BEPUEntity.Orientation.W);
            sb.AppendLine("  Face number:");
            // Recomputed here so the text matches the current orientation even when called between
            // updates.
            ComputeWinFace();
            // WinFaceIndex is 0-based, so the printed face number runs from 1 to 6; an unrotated
            // die prints 6.
            sb.AppendLine("   " + (WinFaceIndex + 1));
            return sb.ToString();
        }

        #endregion
        #region Handle collision method

        /// <summary>
        /// Plays the impact sound when a contact is created.
        /// </summary>
        /// <param name="sender">Collidable object.</param>
        /// <param name="other">Other collidable.</param>
        /// <param name="pair">Collidable pair.</param>
        /// <param name="contact">Contact info.</param>
        private void HandleCollision(EntityCollidable sender, BEPUphysics.Collidables.Collidable other, BEPUphysics.NarrowPhaseSystems.Pairs.CollidablePairHandler pair, BEPUphysics.CollisionTests.ContactData contact)
        {
            // DateTime ticks are 100 ns, so 1000000 ticks is 0.1 s; because the timestamp lives in
            // GameHelper.Instance, any contact on any die within 0.1 s of the last sounded contact
            // stays silent.
            if ((DateTime.Now.Ticks - GameHelper.Instance.GameTick) < 1000000)
            {
                return;
            }

            // get entity...
            var e = other as EntityCollidable;
            // Contacts whose other collidable is not an EntityCollidable produce no sound and do
            // not refresh the timestamp.
            if (e != null)
            {
                // only for real collisions...
                if (contact.PenetrationDepth > 0.8f && contact.PenetrationDepth < 25.0f)
                {
                    // Deeper contacts sound louder. Example: depth 12 gives a bonus of 0.2, so the
                    // volume is 0.7 against another die and 0.5 otherwise; depth stays below 25,
                    // so the bonus stays below about 0.42 and the volume below about 0.92.
                    var volumeBonus = contact.PenetrationDepth / 60;

                    // register physical behavior time stamp
                    GameHelper.Instance.GameTick = DateTime.Now.Ticks;
                    // ... sound
                    if (other.Tag is GameDice)
                    {
                        // The timestamp above is refreshed whether or not the sound exists, so the
                        // 0.1 s silence applies either way.
                        if (GameHelper.Instance.Sounds.ContainsKey("DiceDice"))
                        {
                            // Pitch and pan are both 0, so the two kinds of hit differ only in
                            // base volume.
                            GameHelper.Instance.Sounds["DiceDice"].Play((0.5f + volumeBonus), 0.0f, 0.0f);
                        }
                    }
                    else
                    {
                        if (GameHelper.Instance.Sounds.ContainsKey("DiceDice"))
                        {
                            GameHelper.Instance.Sounds["DiceDice"].Play((0.3f + volumeBonus) , 0.0f, 0.0f);
                        }
                    }
                }
            }
        }
        #endregion
        #region Render methods

        /// <summary>
        /// Renders the dice.
        /// </summary>
        private void DrawDice()
        {
            // Both dictionary entries are indexed directly, so this depends on LoadContent having
            // cached the red and blue textures.
            effect.Texture = IsLocked ? GameHelper.Instance.Textures["RedDice"] : GameHelper.Instance.Textures["BlueDice"];
            GraphicsDevice.RasterizerState = rasterizeState;
            GraphicsDevice.DepthStencilState = depthStencilState;
            // draw dice
            DrawModelViaVertexBuffer(effect, GameHelper.Instance.CurrentCamera.Proj, GameHelper.Instance.CurrentCamera.View);
        }

        /// <summary>
        /// Renders information.
        /// </summary>
        private void DrawInfo()
        {
            // ... axes...
            infoEffect.World = localWorld;
            infoEffect.Projection = GameHelper.Instance.CurrentCamera.Proj;
            infoEffect.View = GameHelper.Instance.CurrentCamera.View;
            // The first pass is applied by hand because DrawUserPrimitives draws with whatever
            // effect state is currently applied.
            infoEffect.CurrentTechnique.Passes[0].Apply();
            // Three primitives from six vertices: one line for each consecutive vertex pair.
            GraphicsDevice.DrawUserPrimitives<VertexPositionColor>(PrimitiveType.LineList, axes, 0, 3);
        }
        #endregion
        #region  Helpers

        /// <summary>
        /// Computes winning face.
        /// </summary>
        private void ComputeWinFace()
        {
            Vector3 transformedNormal;
            // Starting at -1 with a strict comparison still always picks a face: the squared Z
            // parts of the three rotated axes sum to 1, so some normal has Z of at least about
            // 0.577; on exact ties the lower index wins. With the identity orientation only index
            // 5 reaches Z = 1.
            float zProject = -1.0f;
            for (uint i = 0; i < 6; i++)
            {
                // Vector3.Transform with the orientation quaternion rotates the body-space normal
                // into world space.
                transformedNormal = Vector3.Transform(faceNormals[i], BEPUEntity.Orientation);
                if (transformedNormal.Z > zProject)
                {
                    zProject = transformedNormal.Z;
                    WinFaceIndex = i;
                }
            }
        }

        /// <summary>
        /// Clears the flag and records the current position as the new reference; with no entity
        /// yet, only the flag is cleared and the previous reference stays.
        /// </summary>
        public void ResetCorrectMove()
        {
            CorrectMove = false;
            if (BEPUEntity != null)
            {
                oldPosition = BEPUEntity.Position;
            }
        }

        /// <summary>
        /// Locking makes the body kinematic and zeroes both velocities so it holds still; unlocking
        /// restores diceMass, the mass the box was created with. Setting IsLocked directly changes
        /// only the texture DrawDice picks, while this method also changes the physics state.
        /// </summary>
        public void ToggleLock()
        {
            IsLocked = !IsLocked;
            if (IsLocked)
            {
                BEPUEntity.BecomeKinematic();
                BEPUEntity.LinearVelocity = Vector3.Zero;
                BEPUEntity.AngularVelocity = Vector3.Zero;
            }
            else
            {
                BEPUEntity.BecomeDynamic(diceMass);
            }
        }
        #endregion
    }
}
