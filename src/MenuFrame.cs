/*
 * Shows the settings panel and turns taps into changes to the shared game data. FrameInit defines
 * eleven hit rectangles in panel pixel coordinates and caches the panel texture. Draw paints that
 * texture and prints the current player count, dice count, dice-lock and accelerometer values next
 * to their buttons. HitArea maps the index from GetActiveArea to one settings call; the last index
 * sets the GUI frame back to the game.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

namespace Dice3D
{
    public class MenuFrame : Frame
    {
        public MenuFrame(Game game)
            : base(game)
        {
        }

        public override void FrameInit()
        {
            base.Initialize();

            // Sprite batch
            spriteBatch = Game.Services.GetService(typeof(SpriteBatch)) as SpriteBatch;

            // Each index here is the case number in HitArea, so reordering the array changes which
            // action a tap triggers; the minus/plus pairs sit at x 541 and 575 on rows that line
            // up with the value text drawn in Draw.
            activeAreas = new Rectangle[11];

            //
            // Back
            // ----
            // * minus icon area
            activeAreas[0] = new Rectangle(541, 124, 32, 32);
            // * plus icon area
            activeAreas[1] = new Rectangle(575, 124, 32, 32);
            // * minus icon area
            activeAreas[2] = new Rectangle(541, 163, 32, 32);
            // * plus icon area
            activeAreas[3] = new Rectangle(575, 163, 32, 32);
            // * no lock icon area
            activeAreas[4] = new Rectangle(541, 203, 32, 32);
            // * lock icon area
            activeAreas[5] = new Rectangle(575, 203, 32, 32);
            // * off accelerometer
            activeAreas[6] = new Rectangle(541, 243, 32, 32);
            // * on accelerometer
            activeAreas[7] = new Rectangle(575, 243, 32, 32);
            // * clear scores
            activeAreas[8] = new Rectangle(212, 289, 137, 32);
            // * clear statistics
            activeAreas[9] = new Rectangle(212, 325, 173, 32);
            // * OK button
            activeAreas[10] = new Rectangle(570, 354, 42, 31);


            // Loaded once into the shared texture dictionary; Draw indexes "GUI2" directly and
            // depends on this.
            if (!GameHelper.Instance.Textures.ContainsKey("GUI2"))
            {
                GameHelper.Instance.Textures.Add("GUI2", Game.Content.Load<Texture2D>("gui2"));
            }
        }

        public override void Draw(GameTime gameTime)
        {
            MainGame mg = Game as MainGame;
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
            spriteBatch.Draw(GameHelper.Instance.Textures["GUI2"], panelArea, Color.White);
            spriteBatch.DrawString(GameHelper.Instance.GameFont, mg.Data.NoPlayers.ToString(), new Vector2(480, 125), Color.White);
            spriteBatch.DrawString(GameHelper.Instance.GameFont, mg.Data.NoDices.ToString(), new Vector2(480, 165), Color.White);
            // "yes" is drawn three pixels further left than "no" so the longer word fits the same
            // slot.
            spriteBatch.DrawString(GameHelper.Instance.GameFont, mg.Data.CanLock ? "yes" : "no", new Vector2(mg.Data.CanLock ? 472 : 475, 205), Color.White);
            spriteBatch.DrawString(GameHelper.Instance.GameFont, mg.Data.AccelerometerEnabled ? "yes" : "no", new Vector2(mg.Data.AccelerometerEnabled ? 472 : 475, 245), Color.White);
            spriteBatch.End();
        }

        public override void HitArea(int x, int y)
        {
            MainGame mg = Game as MainGame;
            int area = GetActiveArea(x, y);
            // Any index outside 0 to 10 matches no case and leaves the data unchanged.
            switch (area)
            {
                case 0:
                    mg.Data.RemovePLayer();
                    break;
                case 1:
                    mg.Data.AddPlayer();
                    break;
                case 2:
                    mg.Data.RemoveDice();
                    break;
                case 3:
                    mg.Data.AddDice();
                    break;
                case 4:
                    mg.Data.SetDiceLock(false);
                    break;
                case 5:
                    mg.Data.SetDiceLock(true);
                    break;
                case 6:
                    mg.Data.SetAccelerometer(false);
                    break;
                case 7:
                    mg.Data.SetAccelerometer(true);
                    break;
                case 8:
                    mg.Data.ClearPLayersScores();
                    break;
                case 9:
                    mg.Data.ClearStatistics();
                    break;
                case 10:
                    // Sets the GUI frame to F_GAME.
                    mg.Data.GUI.frame = EFrame.F_GAME;
                    break;
            }
            // The base handling runs after the action on every tap, including taps outside all
            // areas.
            base.HitArea(x, y);
        }
    }
}
