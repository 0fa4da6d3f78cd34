using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using Stubs;
using Xunit;

namespace Dice3D.Tests
{
    /// <summary>
    /// The one game of the test run, as Program makes it, run on its own thread; the tests hand it
    /// work that runs on that thread once a frame, after the game's own update.
    /// </summary>
    public class GameFixture : IDisposable
    {
        readonly ConcurrentQueue<Action> work = new ConcurrentQueue<Action>();
        readonly Thread thread;
        readonly Stopwatch sinceStart = new Stopwatch();

        public MainGame Game { get; private set; }
        public TimeSpan SplashShownFor { get; private set; }

        public GameFixture()
        {
            using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                if (storage.FileExists("diceGame")) storage.DeleteFile("diceGame");
            thread = new Thread(() =>
            {
                Game = Program.CreateGame();
                Game.Components.Add(new Driver(Game, this));
                sinceStart.Start();
                Game.Run();
            });
            thread.Start();
            Do(g => SplashShownFor = sinceStart.Elapsed, 120);
        }

        class Driver : GameComponent
        {
            readonly GameFixture fixture;
            public Driver(Game game, GameFixture fixture) : base(game) { this.fixture = fixture; }

            public override void Update(GameTime gameTime)
            {
                // Only the work handed in before this frame runs now, so each call waits a frame of its own.
                Action action;
                for (int count = fixture.work.Count; count > 0 && fixture.work.TryDequeue(out action); count--)
                    action();
            }
        }

        public T Do<T>(Func<MainGame, T> f, double seconds = 30)
        {
            var done = new TaskCompletionSource<T>();
            work.Enqueue(() =>
            {
                try { done.SetResult(f(Game)); }
                catch (Exception e) { done.SetException(e); }
            });
            if (!done.Task.Wait(TimeSpan.FromSeconds(seconds)))
                throw new TimeoutException("the game did not run a frame");
            return done.Task.Result;
        }

        public void Do(Action<MainGame> action)
        {
            Do(g => { action(g); return 0; });
        }

        public void Frames(int count)
        {
            for (int i = 0; i < count; i++) Do(g => 0);
        }

        public bool WaitFor(Func<MainGame, bool> condition, double seconds = 30)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (clock.Elapsed.TotalSeconds < seconds)
                if (Do(condition)) return true;
            return false;
        }

        /// <summary>The game screen, below the trial limit, dice free to be held, the sensor on and every die at rest.</summary>
        public void Ready()
        {
            Do(g =>
            {
                g.Data.GUI.frame = EFrame.F_GAME;
                g.Data.NoThrowsTrial = 0;
                g.PromptMessageVisible = false;
                g.Data.SetDiceLock(false);
                g.Data.SetDiceLock(true);
                g.Data.SetAccelerometer(true);
            });
            Assert.True(AllAtRest());
        }

        /// <summary>Whether any die moves, as the game's throw count judges it.</summary>
        public static bool Moving(MainGame g)
        {
            return g.Data.Dices.Any(d => d.BEPUEntity.LinearMomentum.Length() > 0.01f);
        }

        public bool AllAtRest()
        {
            return WaitFor(g => !Moving(g));
        }

        public void Tap(Vector2 at)
        {
            Do(g => MouseTouch.Touch(TouchLocationState.Pressed, at));
            Do(g => MouseTouch.Touch(TouchLocationState.Released, at));
            Frames(2);
        }

        /// <summary>A drag over the table that ends with a move of (30, -40) pixels a frame.</summary>
        public void Flick()
        {
            Vector2 at = new Vector2(400, 300);
            Do(g => MouseTouch.Touch(TouchLocationState.Pressed, at));
            for (int i = 0; i < 4; i++)
            {
                at += new Vector2(30, -40);
                Vector2 moved = at;
                Do(g => MouseTouch.Touch(TouchLocationState.Moved, moved));
            }
            Do(g => MouseTouch.Touch(TouchLocationState.Released, at));
            Frames(2);
        }

        /// <summary>The die that no other die covers from the camera.</summary>
        public GameDice TopDie()
        {
            return Do(g => g.Data.Dices.OrderBy(d => d.BEPUEntity.Position.Z).Last());
        }

        /// <summary>Where a die shows on the screen.</summary>
        public Vector2 OnScreen(GameDice die)
        {
            return Do(g =>
            {
                Vector3 p = g.GraphicsDevice.Viewport.Project(die.BEPUEntity.Position,
                    GameHelper.Instance.CurrentCamera.Proj, GameHelper.Instance.CurrentCamera.View, Matrix.Identity);
                return new Vector2(p.X, p.Y);
            });
        }

        /// <summary>
        /// What the game writes to the console while an action runs, until the awaited text shows
        /// (the message box answers on another thread) and half a second after.
        /// </summary>
        public string Console(Action action, string awaited)
        {
            TextWriter original = System.Console.Out;
            StringWriter output = new StringWriter();
            System.Console.SetOut(TextWriter.Synchronized(output));
            try
            {
                action();
                WaitFor(g => output.ToString().Contains(awaited), 10);
                Frames(15);
            }
            finally
            {
                System.Console.SetOut(original);
            }
            return output.ToString();
        }

        public void Dispose()
        {
            work.Enqueue(() => Game.Exit());
            thread.Join(TimeSpan.FromSeconds(30));
        }
    }

    [CollectionDefinition("game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
