// Stand-in for XNA's GamerServices Guide on the phone (MonoGame has none): the store of this
// game answers trial (unpaid), the message box writes itself to the console and answers with
// its focus button, and the store page is only announced; nothing is ever bought here.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon { None, Alert, Error, Warning }

    public static class Guide
    {
        public static bool IsScreenSaverEnabled { get; set; }

        /// <summary>No purchase can be made through this stand-in, so the game stays in trial.</summary>
        public static bool IsTrialMode { get { return true; } }

        public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons,
            int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            Console.WriteLine("Guide message box: " + title + ": " + text + " [" + string.Join(" | ", buttons) + "]");
            // The box is closed with its focus button, and the callback runs on another thread, as on the phone.
            Task<int?> box = Task.Factory.StartNew(s => (int?)focusButton, state);
            if (callback != null)
                box.ContinueWith(t => callback(t));
            return box;
        }

        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return ((Task<int?>)result).Result;
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
            Console.WriteLine("Guide: the store page of this game was opened; nothing is bought here.");
        }
    }
}
