using System;

using Microsoft.Devices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

namespace Dice3D
{
    /// <summary>
    /// Abstrakcyjna klasa dla pojedyńczego widoku gry
    /// </summary>
    public abstract class Frame : DrawableGameComponent
    {
        #region pola

        /// <summary>
        /// do rysowania widoku
        /// </summary>
        protected SpriteBatch spriteBatch;

        /// <summary>
        /// Rozmiar panelu
        /// </summary>
        protected Rectangle panelArea = new Rectangle(0, 0, 800, 480);

        /// <summary>
        /// tablica aktywnych obszarów
        /// </summary>
        protected Rectangle[] activeAreas;

        #endregion

        #region konstruktor

        /// <summary>
        /// konstruktor
        /// </summary>
        public Frame(Game game)
            : base(game)
        {
        }

        #endregion

        #region abstract

        /// <summary>
        /// Inicjlizacja widoku
        /// </summary>
        public abstract void FrameInit();

        #endregion

        #region uderzenie w obszar

        /// <summary>
        /// Co się staje gdy zostanie uderzenie i obszar, wibracja dodana
        /// </summary>
        public virtual void HitArea(int x, int y)
        {
            // A 0.01-second vibration acts as tactile feedback; subclasses call this after
            // handling the hit, so every touch that reaches a frame vibrates, even one outside any
            // area.
            VibrateController.Default.Start(TimeSpan.FromSeconds(0.01));// lekkie drgnięcie
        }

        #endregion

        #region Aktywny obszar ekranu

        /// <summary>
        /// Zwraca id aktywnego obszaru w którym nastąpiło uderzenie 
        /// jeżeli uderzenie nie nastąpiło w obszarze zwraca -1
        /// </summary>
        protected virtual int GetActiveArea(int x, int y)
        {
            // Frames whose FrameInit has not set activeAreas report no hit instead of throwing.
            if (activeAreas == null)
            {
                return -1;
            }
            // The first matching rectangle wins, so where areas overlap the lower index takes the
            // touch.
            for (int i = 0; i < activeAreas.Length; i++)
            {
                if (activeAreas[i].Contains(x, y))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// sprawdza czy x i y znajdują sie nad aktywnym obszarem
        /// </summary>
        public virtual bool IsActiveArea(int x, int y)
        {
            // -1 is the only "no area" value GetActiveArea returns.
            return GetActiveArea(x, y) != -1;
        }

        /// <summary>
        /// Rysuje aktywne obszary
        /// </summary>
        public void DrawAreas()
        {
            // Draws each active rectangle with the translucent "GUIpanel" texture, which
            // GameGUI.LoadContent creates; calling this before that, or before FrameInit sets
            // activeAreas, fails.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

            for (uint i = 0; i < activeAreas.Length; i++)
            {
                spriteBatch.Draw(GameHelper.Instance.Textures["GUIpanel"], activeAreas[i],Color.White);
            }

            spriteBatch.End();
        }
        #endregion
    }
}
