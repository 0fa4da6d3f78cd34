using Stubs;

namespace Dice3D
{
    public static class Program
    {
        /// <summary>
        /// The game as the phone runs it, with the mouse standing in for the touch screen.
        /// </summary>
        public static MainGame CreateGame()
        {
            MainGame game = new MainGame();
            game.Components.Add(new MouseTouch(game));
            return game;
        }

        static void Main()
        {
            using (MainGame game = CreateGame())
                game.Run();
        }
    }
}
