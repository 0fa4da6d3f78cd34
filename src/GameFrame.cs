/*
 * Main game screen. FrameInit gets the shared SpriteBatch, defines seven touch rectangles and
 * caches the GUI1 texture. Draw stretches that texture over the whole 800x480 panel. HitArea turns
 * the touched rectangle's index into a screen switch or a player or score action on MainGame's
 * Data, then calls the base method for the vibration. FrameInit must run before Draw or HitArea.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Dice3D
{
    /// <summary>
    /// Ekran główny gry
    /// </summary>
    public class GameFrame : Frame
    {
        #region konstruktor

        /// <summary>
        /// Konstruktor
        /// </summary>
        public GameFrame(Game game):base(game) { }

        #endregion

        /// <summary>
        /// Inicjalizacja widoku
        /// </summary>
        public override void FrameInit()
        {
            Initialize();
            spriteBatch = Game.Services.GetService(typeof(SpriteBatch)) as SpriteBatch;

            // The array positions are the case numbers in HitArea's switch, so the two must change
            // together. The first four rectangles lie along the top bar and the last three along
            // the bottom row.
            activeAreas = new Rectangle[7];
            activeAreas[0] = new Rectangle(30, 12, 73, 35);
            activeAreas[1] = new Rectangle(107, 12, 73, 35);
            activeAreas[2] = new Rectangle(185, 12, 109, 35);
            activeAreas[3] = new Rectangle(759, 12, 29, 35);
            activeAreas[4] = new Rectangle(8, 432, 36, 36);
            activeAreas[5] = new Rectangle(112, 432, 36, 36);
            activeAreas[6] = new Rectangle(245, 432, 36, 36);

            // The texture is stored under a shared key only once, so calling FrameInit again does
            // not load it a second time.
            if (!GameHelper.Instance.Textures.ContainsKey("GUI1"))
            {
                GameHelper.Instance.Textures.Add("GUI1", Game.Content.Load<Texture2D>("gui1"));
            }
        }

        /// <summary>
        /// Rysowanie
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

            spriteBatch.Draw(GameHelper.Instance.Textures["GUI1"], panelArea,Color.White);

            spriteBatch.End();
        }

        /// <summary>
        /// Co się staje gdy uderzenie to w aktywny obszar
        /// </summary>
        public override void HitArea(int x, int y)
        {
            MainGame mainGame = Game as MainGame;

            // GetActiveArea returns the index of the first rectangle that contains the point, or
            // -1, which matches no case. For example, a touch at (40,20) lies inside area 0 (x 30
            // to 102, y 12 to 46) and opens the menu. A touch outside every area changes nothing
            // but still vibrates.
            switch (GetActiveArea(x, y))
            {
                case 0: {mainGame.Data.GUI.frame = EFrame.F_MENU;break;} 
                case 1: { mainGame.Data.GUI.frame = EFrame.F_SCORES; break; } 
                case 2: { mainGame.Data.GUI.frame = EFrame.F_STATISTICS; break; } 
                case 3: { mainGame.Data.GUI.frame = EFrame.F_INFO; break; } 
                case 4: { mainGame.Data.PreviousPLayer(); break; } 
                case 5: { mainGame.Data.NextPLayer(); break; }
                case 6: { mainGame.Data.AddScore(); break;} 
            }

            base.HitArea(x, y);
        }
    }
}
