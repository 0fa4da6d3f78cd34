/*
 * Shows the statistics panel, with GameData's text report drawn on it. One tap area returns to the
 * game.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Dice3D
{
    public class StatisticsFrame : Frame
    {
        public StatisticsFrame(Game game)
            : base(game)
        {            
        }

        public override void FrameInit()
        {
            base.Initialize();
            spriteBatch = Game.Services.GetService(typeof(SpriteBatch)) as SpriteBatch;

            activeAreas = new Rectangle[1];
            activeAreas[0] = new Rectangle(570, 379, 42, 30);

            if (!GameHelper.Instance.Textures.ContainsKey("GUI4"))
                GameHelper.Instance.Textures.Add("GUI4", Game.Content.Load<Texture2D>("gui4"));
        }
        public override void Draw(GameTime gameTime)
        {
            MainGame mainGame = Game as MainGame;

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

            spriteBatch.Draw(GameHelper.Instance.Textures["GUI4"], panelArea, Color.White);

            // The report is GameData.ToString(), so what that method produces appears here
            // unchanged.
            spriteBatch.DrawString(GameHelper.Instance.GameFont, mainGame.Data.ToString(), new Vector2(220, 73), Color.White);

            spriteBatch.End();
        }

        public override void HitArea(int x, int y)
        {
            MainGame mainGame = Game as MainGame;
            // Only area 0 is handled, and it switches the GUI back to the game frame.
            int area = GetActiveArea(x, y);

            switch (area)
            {                
                case 0:
                    {
                        mainGame.Data.GUI.frame = EFrame.F_GAME;
                        break;
                    }
            }

            base.HitArea(x, y);
        }
    }
}
