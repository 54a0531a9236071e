/*
 * Hosts the game: it sets up a 1280x720 device with the chosen profile and runs the screen stack,
 * input and sound every frame. LoadContent creates the shared drawing objects and pushes a
 * placeholder screen. It then starts a background thread that runs SecondaryLoad while the stack
 * keeps updating and drawing. An exception on that thread is stored and rethrown by the next
 * Update on the game thread. The sound engine is updated under a lock that other code can hold
 * through SuspendSystemUpdates to stall it.
 */
using System;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using DRARAVAN.Audio;
using DRARAVAN.Drawing;
using DRARAVAN.Input;

namespace DRARAVAN
{
    /// <summary>
    /// The game's host: window and device, the screen stack, input, sound and gamer services.
    /// LoadContent is followed by SecondaryLoad on a loading thread while the stack draws.
    /// </summary>
    public class DRARAVANGame : Game
    {
        /// <summary>The site handed over at start-up.</summary>
        public static string Site;

        public GraphicsDeviceManager Graphics;
        public ScreenGroup ScreenManager = new ScreenGroup(false);
        public InputManager InputManager = new InputManager();
        public DialogManager DialogManager = new DialogManager();
        public SpriteBatch SpriteBatch;
        /// <summary>
        /// A 1x1 white pixel, filled in LoadContent.
        /// </summary>
        public Texture2D DummyTexture;
        public bool PauseDuringGuide = true;
        private Thread _loadThread;
        /// <summary>
        /// Written by the loading thread when SecondaryLoad throws, and checked by Update on the
        /// game thread.
        /// </summary>
        private Exception _loadError;
        /// <summary>
        /// Held by Update around the sound update, and by any thread between SuspendSystemUpdates
        /// and ResumeSystemUpdates.
        /// </summary>
        private object _systemLock = new object();

        public DRARAVANGame(bool hiDef)
        {
            Graphics = new GraphicsDeviceManager(this);
            Graphics.GraphicsProfile = hiDef ? GraphicsProfile.HiDef : GraphicsProfile.Reach;
            Graphics.PreferredBackBufferWidth = 1280;
            Graphics.PreferredBackBufferHeight = 720;
            Content.RootDirectory = "Content";
        }

        /// <summary>
        /// Site is set before the game is constructed, and the game is disposed once Run returns.
        /// </summary>
        public static void Run<T>(string site) where T : DRARAVANGame, new()
        {
            Site = site;
            using (T game = new T())
                game.Run();
        }

        /// <summary>
        /// True once SecondaryLoad has returned.
        /// </summary>
        public bool Loaded { get; private set; }

        protected void StartGamerServices()
        {
            // The handler passes the signed-out gamer on to OnPlayerSignedOut, which subclasses
            // can override.
            SignedInGamer.SignedOut += new EventHandler<SignedOutEventArgs>(SignedInGamer_SignedOut);
        }

        void SignedInGamer_SignedOut(object sender, SignedOutEventArgs e)
        {
            OnPlayerSignedOut(e.Gamer);
        }

        protected virtual void OnPlayerSignedOut(SignedInGamer gamer)
        {
        }

        protected override void LoadContent()
        {
            SpriteBatch = new SpriteBatch(GraphicsDevice);
            DummyTexture = new Texture2D(GraphicsDevice, 1, 1);
            DummyTexture.SetData(new Color[] { Color.White });

            // Stands at the bottom until SecondaryLoad takes it off.
            ScreenManager.PushScreen(new Screen(false, false));

            _loadThread = new Thread(new ThreadStart(LoadThread));
            _loadThread.Name = "Secondary Load";
            // A background thread does not keep the process alive when the game exits mid-load.
            _loadThread.IsBackground = true;
            _loadThread.Start();
            base.LoadContent();
        }

        void LoadThread()
        {
            try
            {
                SecondaryLoad();
            }
            catch (Exception e)
            {
                // Caught so the exception does not go unhandled on the loading thread; Update
                // wraps it and rethrows it on the game thread.
                _loadError = e;
            }
        }

        /// <summary>
        /// Loaded is set only here, so overrides must call the base when their loading is done, or
        /// Loaded stays false.
        /// </summary>
        protected virtual void SecondaryLoad()
        {
            Loaded = true;
        }

        /// <summary>
        /// Holds the frame's system work (sound engine, media) until ResumeSystemUpdates.
        /// </summary>
        public void SuspendSystemUpdates()
        {
            // Monitor is reentrant, so nested calls are allowed, but each one needs a matching
            // ResumeSystemUpdates on the same thread, or Monitor.Exit throws.
            Monitor.Enter(_systemLock);
        }

        public void ResumeSystemUpdates()
        {
            Monitor.Exit(_systemLock);
        }

        public void ShowMarketPlace(PlayerIndex player)
        {
            DialogManager.ShowMarketPlace(player);
        }

        public void ShowSignIn()
        {
            Guide.ShowSignIn(1, false);
        }

        protected override void Update(GameTime gameTime)
        {
            // Checked every frame, so a failed load stops the game on its next update.
            if (_loadError != null)
                throw new InvalidOperationException("Loading failed", _loadError);

            lock (_systemLock)
                SoundManager.Instance.Update();

            // While the Guide is open and pausing is on, input and the screen stack are frozen,
            // but sound and base.Update still run.
            if (!(PauseDuringGuide && Guide.IsVisible))
            {
                InputManager.Update();
                ScreenManager.ProcessInput(InputManager);
                ScreenManager.Update(gameTime);
            }

            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            // Drawing goes back to the back buffer in case a render target was left set.
            GraphicsDevice.SetRenderTarget(null);
            GraphicsDevice.Clear(Color.Black);
            ScreenManager.Draw(GraphicsDevice, gameTime);
            base.Draw(gameTime);
        }
    }

    /// <summary>
    /// The system dialogs the game opens.
    /// </summary>
    public class DialogManager
    {
        public void ShowMarketPlace(PlayerIndex player)
        {
            Guide.ShowMarketplace(player);
        }
    }
}
