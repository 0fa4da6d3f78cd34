using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Dice3D
{
    /// <summary>
    /// GUI gry - implementacja
    /// </summary>
    public class GameGUI : DrawableGameComponent
    {
        #region pola

        /// <summary>
        /// Do rysowania
        /// </summary>
        private SpriteBatch spriteBatch;

        /// <summary>
        /// Aktualny ekran
        /// </summary>
        public EFrame frame { get; set; }

        /// <summary>
        /// Tablica wszystkich Frame'ów
        /// </summary>
        Frame[] frames;

        /// <summary>
        /// Same fixed 800x480 landscape size as Frame.panelArea.
        /// </summary>
        Rectangle panelR = new Rectangle(0, 0, 800, 480);

        #endregion

        #region konstruktor

        /// <summary>
        /// Konstruktor delegacyjny
        /// </summary>
        public GameGUI(Game game)
            : base(game)
        {

            // The game screen shows first; frame is used as an index into frames, so EFrame values
            // must stay 0..4 in this order.
            frame = EFrame.F_GAME;

            // wypełnianie tablicy widoków danymi
            frames = new Frame[5];

            frames[(int)EFrame.F_GAME] = new GameFrame(Game);
            frames[(int)EFrame.F_MENU] = new MenuFrame(Game);
            frames[(int)EFrame.F_SCORES] = new ScoreFrame(Game);
            frames[(int)EFrame.F_STATISTICS] = new StatisticsFrame(Game);
            frames[(int)EFrame.F_INFO] = new InfoFrame(Game);

        }

        #endregion

        /// <summary>
        /// Inicjalizacja
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            spriteBatch = Game.Services.GetService(typeof(SpriteBatch)) as SpriteBatch;
        }

        /// <summary>
        /// Załadowywanie obrazka do wszystkich widoków danych GUI
        /// </summary>
        protected override void LoadContent()
        {
            (frames[(int)EFrame.F_GAME] as GameFrame).FrameInit();
            (frames[(int)EFrame.F_MENU] as MenuFrame).FrameInit();
            (frames[(int)EFrame.F_SCORES] as ScoreFrame).FrameInit();
            (frames[(int)EFrame.F_STATISTICS] as StatisticsFrame).FrameInit();
            (frames[(int)EFrame.F_INFO] as InfoFrame).FrameInit();

            /// do testu
            Texture2D t = new Texture2D(GraphicsDevice, 1, 1, false, SurfaceFormat.Color);
            // Shared 25%-alpha pixel used by Frame.DrawAreas; it is created after the frames
            // initialize, but only drawing needs it.
            t.SetData(new[] { Color.White * 0.25f } );
            GameHelper.Instance.Textures["GUIpanel"] = t;
        }

        /// <summary>
        /// rysowanie
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Only the current frame draws, and the score overlay is drawn on top of every screen.
            frames[(int)frame].Draw(gameTime);

            DrawScore();

            base.Draw(gameTime);
        }

        // rysowanie wyniku i numeru aktualnego gracza
        void DrawScore()
        {
            MainGame mainGame = Game as MainGame;

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

            spriteBatch.DrawString(GameHelper.Instance.GameFont, mainGame.Data.Score.ToString(), new Vector2(205, 420), Color.White);
            // CurrentPLayer is zero-based; the screen shows it as 1-based.
            spriteBatch.DrawString(GameHelper.Instance.GameFont, (mainGame.Data.CurrentPLayer+1).ToString(), new Vector2(70, 420), Color.White);

            spriteBatch.End();
        }

        /// <summary>
        /// Sprawdza czy w podanych cordynatach istnieje aktywny obszar
        /// </summary>
        /// <param name="x">x</param>
        /// <param name="y">y</param>
        public bool IsActiveArea(int x, int y)
        {
            return frames[(int)frame].IsActiveArea(x, y);
        }

        /// <summary>
        /// Jeżeli istnieje aktywny obszar metoda go wykonuje
        /// </summary>
        /// <param name="x">x</param>
        /// <param name="y">y</param>
        public void HitArea(int x, int y)
        {
            frames[(int)frame].HitArea(x, y);
        }
    }
}
