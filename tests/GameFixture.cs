using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using DRARAVAN.AvatarSuperstar;
using DRARAVAN.Drawing;
using DRARAVAN.Input;
using DRARAVAN.Reflection;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DRARAVAN.Tests
{
    /// <summary>
    /// The real game, started as Program.Main starts it, on a thread of its own that runs a
    /// frame whenever a test asks (under Xvfb and the stubs/ audio script).
    /// </summary>
    public class GameFixture : IDisposable
    {
        private static BlockingCollection<Action> _work = new BlockingCollection<Action>();
        private static Thread _thread;
        /// <summary>MonoGame runs the GL work of other threads when its loop calls this.</summary>
        private static MethodInfo _runQueuedWork = typeof(Microsoft.Xna.Framework.Game).Assembly.GetType("Microsoft.Xna.Framework.Threading").GetMethod("Run", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
        public AvatarSuperstarGame Game;

        public GameFixture()
            : this(true)
        {
        }

        /// <summary>
        /// The stand-in's trial answer is set by the test alone: true is the unpaid game.
        /// </summary>
        protected GameFixture(bool trial)
        {
            Guide.SetTrialModeForTest(trial);
            if (_thread == null)
            {
                // MonoGame's UI thread is the first that touches it: every game of the run shares it.
                _thread = new Thread(new ThreadStart(Loop));
                _thread.IsBackground = true;
                _thread.Start();
            }
            Run(() =>
            {
                CommonAssembly.Initalize();
                Game = new AvatarSuperstarGame();
            });
            Assert.True(FramesUntil(() => Game.Loaded, 120), "the game did not finish loading");
        }

        static void Loop()
        {
            foreach (Action action in _work.GetConsumingEnumerable())
                action();
        }

        public void Run(Action action)
        {
            if (Thread.CurrentThread == _thread)
            {
                action();
                return;
            }
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                _work.Add(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = e; }
                    done.Set();
                });
                done.Wait();
            }
            if (error != null)
                throw new Exception("on the game thread", error);
        }

        public T Get<T>(Func<T> func)
        {
            T result = default(T);
            Run(() => result = func());
            return result;
        }

        public void Frames(int count)
        {
            Run(() =>
            {
                for (int i = 0; i < count; i++)
                {
                    Game.RunOneFrame();
                    _runQueuedWork.Invoke(null, null);
                }
            });
        }

        /// <summary>
        /// Runs frames until the condition holds or the seconds run out.
        /// </summary>
        public bool FramesUntil(Func<bool> condition, double seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
            {
                if (Get(condition))
                    return true;
                Frames(1);
            }
            return Get(condition);
        }

        /// <summary>
        /// Controller one holds the button (a ControllerButtons field name) for one frame.
        /// </summary>
        public void Press(string button)
        {
            Run(() =>
            {
                object down = new ControllerButtons();
                typeof(ControllerButtons).GetField(button).SetValue(down, true);
                GameController pad = Game.InputManager.Controllers[0];
                pad.Update((ControllerButtons)down);
                Game.ScreenManager.ProcessInput(Game.InputManager);
                pad.Update(new ControllerButtons());
            });
            Frames(1);
        }

        /// <summary>
        /// Back to the stack after loading (ad, up-sell, start) through the game's sign-out.
        /// </summary>
        public void Reset()
        {
            Run(() =>
            {
                if (!Game._uiGroup.Contains(Game._startScreen))
                    Game._uiGroup.PushScreen(Game._startScreen);
                Gamer.SignedInGamers.SignOut(Microsoft.Xna.Framework.PlayerIndex.One);
                Gamer.SignedInGamers.SignIn(Microsoft.Xna.Framework.PlayerIndex.One);
            });
            Frames(1);
        }

        public Screen Top
        {
            get { return Get(() => Game._uiGroup.CurrentScreen); }
        }

        public T Field<T>(string name)
        {
            return Get(() => Reach.Get<T>(Game, name));
        }

        public string Mode
        {
            get { return Field<object>("_currentGameMode").ToString(); }
        }

        /// <summary>
        /// The game's sound and DSP stop; the game is not disposed, since MonoGame's audio does
        /// not start again in the same process once a game has shut it down.
        /// </summary>
        public void Dispose()
        {
            Reset();
        }
    }

    /// <summary>
    /// The game out of trial, with MUSIC_FOLDER at two tagged .ogg files (sox and oggenc).
    /// </summary>
    public sealed class FullGameFixture : GameFixture
    {
        static FullGameFixture()
        {
            string folder = Path.Combine(Path.GetTempPath(), "superstar-music-" + Environment.ProcessId);
            Directory.CreateDirectory(folder);
            Exec("sox", "-n -r 22050 -b 16 -c 1 " + folder + "/tone.wav synth 6 sine 440 vol 0.5");
            Exec("oggenc", "-Q -t \"Tone A440\" -a \"Test Artist\" -l \"Test Album\" -o " + folder + "/1.ogg " + folder + "/tone.wav");
            Exec("oggenc", "-Q -t \"Low Tone\" -a \"Other Artist\" -o " + folder + "/2.ogg " + folder + "/tone.wav");
            File.Delete(folder + "/tone.wav");
            Environment.SetEnvironmentVariable("MUSIC_FOLDER", folder);
        }

        static void Exec(string file, string arguments)
        {
            using (Process process = Process.Start(file, arguments))
                process.WaitForExit();
        }

        public FullGameFixture()
            : base(false)
        {
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }

    [CollectionDefinition("Full game")]
    public class FullGameCollection : ICollectionFixture<FullGameFixture>
    {
    }
}
