/*
 * Shows the info panel. Tapping the first area returns to the game. In the trial build, a second
 * area opens the marketplace.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

namespace Dice3D
{
    public class InfoFrame : Frame
    {
        public InfoFrame(Game game)
            : base(game)
        {
        }

        public override void FrameInit()
        {
            base.Initialize();
            spriteBatch = Game.Services.GetService(typeof(SpriteBatch)) as SpriteBatch;

            // Only the trial build gets the second, marketplace area.
            if ((Game as MainGame).IsTrial)
            {
                activeAreas = new Rectangle[2];
                activeAreas[0] = new Rectangle(570, 393, 45, 25);
                activeAreas[1] = new Rectangle(522, 393, 45, 25);
            }
            else
            {
                activeAreas = new Rectangle[1];
                activeAreas[0] = new Rectangle(570, 393, 45, 25);
            }                

            // The cache key is the same for both builds, so the image loaded first for "GUI5" is
            // the one that stays.
            if (!GameHelper.Instance.Textures.ContainsKey("GUI5"))
                GameHelper.Instance.Textures.Add("GUI5", 
                    (Game as MainGame).IsTrial ? Game.Content.Load<Texture2D>("gui5trial") : Game.Content.Load<Texture2D>("gui5"));
        }
        public override void Draw(GameTime gameTime)
        {
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

            spriteBatch.Draw(GameHelper.Instance.Textures["GUI5"], panelArea, Color.White);

            spriteBatch.End();
        }

        public override void HitArea(int x, int y)
        {
            MainGame mainGame = Game as MainGame;
            // The switch uses the index of the area that was hit. A hit outside every area matches
            // no case.
            int area = GetActiveArea(x, y);

            switch(area)
            {
                case 0:
                    {
                        mainGame.Data.GUI.frame = EFrame.F_GAME;
                        break;
                    }
                case 1:
                    {
                        Guide.ShowMarketplace(Microsoft.Xna.Framework.PlayerIndex.One);
                        break;
                    }
            }

            base.HitArea(x, y);
        }
    }
}
