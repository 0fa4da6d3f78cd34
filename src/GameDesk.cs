/*
 * Draws the table as a full-screen background sprite with a faint, tiled 3D quad over it, and adds
 * the static physics boxes that hold the dice in. LoadContent fills the shared texture cache and
 * builds the boxes. Update copies the current camera's matrices into the effect. Draw runs the
 * sprite pass, then the quad.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics;
using BEPUphysics.Entities.Prefabs;

namespace Dice3D
{
    public class GameDesk : BEPUComponent
    {
        Texture2D chunkTexture,
                  deskTexture,
                  borderTexture;

        /// <summary>
        /// Repeat counts for the tile texture across the quad: 16 times in width and 8 times in
        /// height.
        /// </summary>
        float textureFactorX = 16, textureFactorY = 8;

        BasicEffect effect;
        SamplerState samplerState;
        RasterizerState rasterizeState;

        VertexPositionNormalTexture[] vertexData;
        short[] indexData;

        VertexBuffer vertexBuffer;
        IndexBuffer indexBuffer;

        SpriteBatch spriteBatch;

        public EHit Hit { get; set; }
        public BoundingBox BB { get; private set; }
        /// <summary>
        /// Multiplying by 0.25 gives a quarter-strength red for borders that have not been hit.
        /// </summary>
        Color hitColor = GameHelper.WP7Blue, noHitColor = Color.Red * 0.25f;

        public GameDesk(Game game)
            : base(game, Vector3.One)        
        {
            Hit = EHit.H_NONE;
        }

        public override void Initialize()
        {
            base.Initialize();

            spriteBatch = Game.Services.GetService(typeof(SpriteBatch)) as SpriteBatch;

            // An 800 by 480 quad centred on the origin in the z = 0 plane, facing +Z.
            vertexData = new VertexPositionNormalTexture[4];
            vertexData[0].Position = new Vector3(-400, -240, 0);
            vertexData[0].Normal = new Vector3(0, 0, 1);
            vertexData[0].TextureCoordinate = new Vector2(0, 0);

            vertexData[1].Position = new Vector3(-400, 240, 0);
            vertexData[1].Normal = new Vector3(0, 0, 1);
            vertexData[1].TextureCoordinate = new Vector2(0, textureFactorY);

            vertexData[2].Position = new Vector3(400, -240, 0);
            vertexData[2].Normal = new Vector3(0, 0, 1);
            vertexData[2].TextureCoordinate = new Vector2(textureFactorX,0);

            vertexData[3].Position = new Vector3(400, 240, 0);
            vertexData[3].Normal = new Vector3(0, 0, 1);
            vertexData[3].TextureCoordinate = new Vector2(textureFactorX,textureFactorY);

            // With a triangle strip, these four indexes form two triangles. BB spans from the
            // first corner (-400, -240, 0) to the last corner (400, 240, 0).
            indexData = new short[] { 0, 1, 2, 3 };
            BB = new BoundingBox(vertexData[0].Position, vertexData[vertexData.Length - 1].Position);

            vertexBuffer = new VertexBuffer(GraphicsDevice, typeof(VertexPositionNormalTexture), vertexData.Length, BufferUsage.None);
            vertexBuffer.SetData(vertexData);

            indexBuffer = new IndexBuffer(GraphicsDevice, IndexElementSize.SixteenBits, indexData.Length, BufferUsage.None);
            indexBuffer.SetData(indexData);            

            effect = new BasicEffect(GraphicsDevice);

            GameHelper.Instance.SetEffectLighting(effect);
            // chunkTexture must already be loaded when this line runs, or the effect gets no
            // texture.
            effect.Texture = chunkTexture;
            effect.TextureEnabled = true;
            effect.VertexColorEnabled = false;
            // Almost transparent, so the tiles only faintly tint the background sprite.
            effect.Alpha = 0.05f;

            // Wrap addressing makes texture coordinates up to 16 and 8 repeat the tile.
            samplerState = new SamplerState
            {
                AddressU = TextureAddressMode.Wrap,
                AddressV = TextureAddressMode.Wrap,
                Filter = TextureFilter.Linear
            };

            rasterizeState = new RasterizerState
            {
                FillMode = FillMode.Solid
            };
        }
        public override void Update(GameTime gameTime)
        {
            effect.World = Matrix.Identity;
            effect.View = GameHelper.Instance.CurrentCamera.View;
            effect.Projection = GameHelper.Instance.CurrentCamera.Proj;
            
            base.Update(gameTime);
        }
        protected override void LoadContent()
        {
            // Each texture is loaded once and kept in the shared cache under a fixed key.
            if (!GameHelper.Instance.Textures.ContainsKey("DeskTexture"))
                GameHelper.Instance.Textures.Add("DeskTexture", Game.Content.Load<Texture2D>("deskTexture2"));            

            deskTexture = GameHelper.Instance.Textures["DeskTexture"];

            if (!GameHelper.Instance.Textures.ContainsKey("ChunkTexture"))
                GameHelper.Instance.Textures.Add("ChunkTexture", Game.Content.Load<Texture2D>("chunkTexture"));

            chunkTexture = GameHelper.Instance.Textures["ChunkTexture"];

            if (!GameHelper.Instance.Textures.ContainsKey("BorderTexture"))
                GameHelper.Instance.Textures.Add("BorderTexture", Game.Content.Load<Texture2D>("borderTexture"));

            borderTexture = GameHelper.Instance.Textures["BorderTexture"];

            CreateDeskBox(720, 400, 1800);
        }

        public override void Draw(GameTime gameTime)
        {
            DrawDesk();

            base.Draw(gameTime);
        }
        private void DrawDesk()
        {
            spriteBatch.Begin();
            spriteBatch.Draw(deskTexture,
                             new Rectangle(0, 0, 800, 480),
                             new Rectangle(0, 0, 800, 480),
                             Color.White);
            spriteBatch.End();

            // SpriteBatch changes device states during the sprite pass, so the sampler and
            // rasterizer states are set again before the quad is drawn.
            GraphicsDevice.SamplerStates[0] = samplerState;
            GraphicsDevice.RasterizerState = rasterizeState;

            effect.CurrentTechnique.Passes[0].Apply();

            GraphicsDevice.SetVertexBuffer(vertexBuffer);
            GraphicsDevice.Indices = indexBuffer;

            effect.CurrentTechnique.Passes[0].Apply();
            GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleStrip, 0, 0, indexData.Length, 0, 2);
        }

        /// <summary>
        /// Draws four 64-pixel strips from the same texture. Each one turns the hit colour when its
        /// flag is set in Hit.
        /// </summary>
        private void DrawBorders()
        {
            spriteBatch.Begin();

            spriteBatch.Draw(borderTexture, new Rectangle(0, 0, 64, 480), new Rectangle(0, 0, 64, 64),
                            (Hit & EHit.H_LEFT) > 0 ? hitColor : noHitColor);

            spriteBatch.Draw(borderTexture, new Rectangle(736, 0, 64, 480), new Rectangle(0, 0, 64, 64),
                            (Hit & EHit.H_RIGHT) > 0 ? hitColor : noHitColor, 0, new Vector2(0, 0),
                             SpriteEffects.FlipHorizontally, 0);

            // Turned a quarter turn, so the 64 by 800 strip lies along a horizontal screen edge.
            spriteBatch.Draw(borderTexture, new Rectangle(800, 0, 64, 800), new Rectangle(0, 0, 64, 64),
                            (Hit & EHit.H_BOTTOM) > 0 ? hitColor : noHitColor,
                             MathHelper.PiOver2, new Vector2(0, 0), SpriteEffects.None, 0);

            spriteBatch.Draw(borderTexture, new Rectangle(0, 480, 64, 800), new Rectangle(0, 0, 64, 64),
                            (Hit & EHit.H_TOP) > 0 ? hitColor : noHitColor,
                             -MathHelper.PiOver2, new Vector2(0, 0), SpriteEffects.None, 0);

            spriteBatch.End();
        }
        /// <summary>
        /// Adds a 1-thick floor at z = 0 and 0.5-thick walls. With 720, 400 and 1800, the walls
        /// stand at x = ±360 and y = ±200, centred at z = 900, so they span z 0 to 1800.
        /// </summary>
        private void CreateDeskBox(float width, float height, float depth)
        {            
            BEPUEntity = new Box(Vector3.Zero, width, height, depth);

            float width2 = width / 2; float height2 = height / 2; float depth2 = depth / 2;

            (Game as MainGame).BEPUSpace.Add(new Box(new Vector3(0, 0, 0), width, height, 1.0f));
            (Game as MainGame).BEPUSpace.Add(new Box(new Vector3(-width2, 0, depth2), 0.5f, height, depth));
            (Game as MainGame).BEPUSpace.Add(new Box(new Vector3(width2, 0, depth2), 0.5f, height, depth));

            (Game as MainGame).BEPUSpace.Add(new Box(new Vector3(0, height2, depth2), width, 0.5f, depth));
            (Game as MainGame).BEPUSpace.Add(new Box(new Vector3(0, -height2, depth2), width, 0.5f, depth));
        }
    }
}
