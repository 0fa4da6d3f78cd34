using System;
using System.Text;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Dice3D
{
    /// <summary>
    /// Ekran główny ze scorem
    /// </summary>
    public class ScoreFrame : Frame
    {
        #region pola

        string playerString;    // napis z zmienną z graczem
        string scoreString;     // napis z zmienną z score
        string orderString;     // napis z zmienną z kolejnością
        Vector2 scoreSize;      // rozmiar napisu z score
        int[] progressSize = new int[6];    // procenty wykorzystania wysokości progressbar'u

        #endregion

        #region konstruktor

        /// <summary>
        /// konstruktor
        /// </summary>
        public ScoreFrame(Game game) : base(game) { }

        #endregion
        /// <summary>
        /// Inicjalizacja widoku
        /// </summary>
        public override void FrameInit()
        {
            // Runs component initialization by hand, because frames are driven by GameGUI and not
            // added to the game's component list.
            Initialize();
            spriteBatch = Game.Services.GetService(typeof(SpriteBatch)) as SpriteBatch;

            activeAreas = new Rectangle[1];
            // Back button area on the score screen; index 0 returns to the game frame in HitArea.
            activeAreas[0] = new Rectangle(629, 341, 42, 35);

            // Textures are shared in the helper singleton, so the image is loaded only once
            // however many times FrameInit runs.
            if (!GameHelper.Instance.Textures.ContainsKey("GUI3"))
            {
                GameHelper.Instance.Textures.Add("GUI3", Game.Content.Load<Texture2D>("gui3"));
            }

            Texture2D t = new Texture2D(GraphicsDevice, 1, 1, false, SurfaceFormat.Color);
            // A 1x1 white pixel at 75% alpha, stretched to the size of each score bar.
            t.SetData(new[] { Color.White * .75f });
            GameHelper.Instance.Textures["ScoreTexture"] = t;

        }

        /// <summary>
        /// Rysowanie
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            MainGame mainGame = Game as MainGame;

            // Strings and bar lengths are rebuilt on every draw, so score changes show up without
            // any notification.
            PrepareScoreData();

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

            spriteBatch.Draw(GameHelper.Instance.Textures["GUI3"], panelArea,Color.White);

            spriteBatch.DrawString(GameHelper.Instance.GameFont, playerString, new Vector2(153f, 115f), Color.White);
            spriteBatch.DrawString(GameHelper.Instance.GameFont, scoreString, new Vector2(250f, 115f), Color.White);
            spriteBatch.DrawString(GameHelper.Instance.GameFont, orderString, new Vector2(597f, 115f), Color.White);

            for (int i = 0; i < mainGame.Data.NoPlayers; i++)
            {
                // Bars start 20 px to the right of the score column (270 versus 250 plus the text
                // width) and sit 29 px apart, matching the text line spacing. progressSize holds
                // only six entries, so this loop assumes at most six players.
                spriteBatch.Draw(GameHelper.Instance.Textures["ScoreTexture"], new Rectangle(270 + (int)scoreSize.X, i * 29 + 150, progressSize[i], 20), Color.White);
            }

            spriteBatch.End();
        }

        /// <summary>
        /// Co się staje gdy uderzenie to w aktywny obszar
        /// </summary>
        public override void HitArea(int x, int y)
        {
            MainGame mainGame = Game as MainGame;

            switch (GetActiveArea(x, y))
            {
                case 0: { mainGame.Data.GUI.frame = EFrame.F_GAME;break;} 
            }

            base.HitArea(x, y);
        }

        // do tworzenia napisu i uporządkowania graczy
        private void PrepareScoreData()
        {
            MainGame mainGame = Game as MainGame;

            // indexes[k] will hold the 1-based number of the player in the k-th sorted slot; the
            // rank pass below turns it into each player's rank by original player position.
            uint[] indexes = new uint[mainGame.Data.NoPlayers];


            for (uint i = 0; i < mainGame.Data.NoPlayers; i++)
                indexes[i] = i + 1;

            Player[] copyOfPLayers = new Player[mainGame.Data.NoPlayers];

            // Sorts a copy so the Players array keeps its turn order for the listing. Array.Sort
            // relies on Player being comparable, and that order sets the ranking.
            Array.Copy(mainGame.Data.Players, copyOfPLayers, (int)mainGame.Data.NoPlayers);

            Array.Sort(copyOfPLayers, indexes);

            /* Koncepcja tablicy indexów
             * 
             * Na początku tablica tak wygląda:
             * indexes[0] = 1
             * indexes[1] = 2
             * indexes[2] = 3
             * 
             * Następnie sortujemy wszystkich graczy, ale też tą tablice w odpowiedni sposób
             * 
             * Po sortowaniu możemy mieć takiego idexa
             * indexes[0] = 1
             * indexes[1] = 3
             * indexes[2] = 2
             * w oparciu o ten index można ustalić miejsce każdego gracza 
             */

            // Walks the sorted slots in order. A player whose score equals the previous slot's player
            // takes that rank, so ties share one number. Example: scores 50,50,30 give ranks
            // 1,1,3.
            uint[] ranks = new uint[mainGame.Data.NoPlayers];
            for (uint i = 0; i < mainGame.Data.NoPlayers; i++)
                ranks[indexes[i] - 1] = i > 0 && copyOfPLayers[i].Score == copyOfPLayers[i - 1].Score ? ranks[indexes[i - 1] - 1] : i + 1;

            StringBuilder playerSB = new StringBuilder();
            StringBuilder scoreSB = new StringBuilder();
            StringBuilder orderSB = new StringBuilder();

            playerSB.AppendLine("Player");
            scoreSB.AppendLine("Score");
            orderSB.AppendLine("Order");

            for (int i = 0; i < mainGame.Data.NoPlayers; i++)
            {
                playerSB.AppendLine("  " + (i + 1));
                scoreSB.AppendLine(" " + mainGame.Data.Players[i].Score);
                orderSB.AppendLine("   " + ranks[i]);
            }

            playerString = playerSB.ToString();
            scoreString = scoreSB.ToString();
            orderString = orderSB.ToString();

            scoreSize = GameHelper.Instance.GameFont.MeasureString(scoreString);

            float totalSize = 570 - (250 + scoreSize.X);
            // After the sort, slot 0 is taken as the best score, and every bar is scaled against
            // it.
            float highestScore =copyOfPLayers[0].Score;

            for (uint i = 0; i < mainGame.Data.NoPlayers; i++)
            {
                // Bar length is score/best times the free width; with 40 of a best 80 and 200 px
                // free, the bar is 100 px. When the best score is zero or less, every bar is full
                // width, which avoids dividing by zero.
                progressSize[i] = highestScore > 0 ? (int)(mainGame.Data.Players[i].Score / highestScore * totalSize) : (int)totalSize;
            }
        }
    }
}
