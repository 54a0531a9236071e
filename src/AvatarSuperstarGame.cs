/*
 * Runs a singing game on XNA: a 3D stage scene with an animated avatar sits under a stack of UI
 * screens, and the player's microphone is recorded while a chosen song plays, then played back
 * through optional pitch-correction and echo processors. SecondaryLoad builds every screen, model
 * and event hook and leaves the ad, upsell and start screens stacked. Menu and screen event
 * handlers move the game through the GameModes sequence by calling SetGameMode. Each
 * performance-screen update then advances timers, cameras, scoring and avatar expression for the
 * current mode. SetGameMode configures lights, camera animation, avatar animation and the DSP
 * chain for each mode, and the shared fields _dsp, _selectedSong, _memoryRecord and _rtLevels
 * carry audio state from recording into playback.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Avatar;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;
using DRARAVAN;
using DRARAVAN.Audio;
using DRARAVAN.Input;
using DRARAVAN.Drawing;
using DRARAVAN.Drawing.Animation;
using DRARAVAN.Drawing.Particles;
using DRARAVAN.Multimedia.Audio;
using DRARAVAN.Audio.SignalProcessing;
using DRARAVAN.Audio.SignalProcessing.Processors;
using DRARAVAN.Avatars;
using DRARAVAN.Drawing.UI;
using DRARAVAN.Timers;

namespace DRARAVAN.AvatarSuperstar
{
    /// <summary>
    /// Game root that owns the stage scene, every UI screen, the audio processing chain and the
    /// mode state machine; one instance is published through the static Instance field.
    /// </summary>
    public class AvatarSuperstarGame : DRARAVANGame 
    {
        /// <summary>
        /// Vertical offset applied to both the camera rig and the avatar so they stand on top of
        /// the stage model.
        /// </summary>
        const float StageHeight = 1.5f;
        /// <summary>
        /// Processing graph for the current recording or playback; StopDSP stops it but keeps the
        /// reference, so StartPlayback can still read the recording's sample rate from it.
        /// </summary>
        DSP _dsp; 
        public static AvatarSuperstarGame Instance;
        Model _shadowModel;
        Model _micModel;
        Model _stageModel;
        Model _lightsModel;
        
        BeatFinder beatFinder = new BeatFinder();
        VisualizationData visData = new VisualizationData();
        /// <summary>
        /// Stack of UI screens drawn over the performance screen; its order is ad, upsell, start,
        /// then main menu or in-game screen, with menus pushed on top.
        /// </summary>
        public ScreenGroup _uiGroup = new ScreenGroup(true);
        public SceneScreen _performanceScreeen = new SceneScreen(true,false);
        Scene _stageScene = new Scene();
        
        Random rand = new Random();

        GameModes _currentGameMode = GameModes.BeforeShow;

        MenuScreen _mainMenu;
        MenuScreen _inGameMenu;
        SongSelectScreen _songSelection;
        public Screen _adScreen = new Screen(true, false);
        public Screen _upSellScreen = new Screen(true, false);
        
        public SinglePlayerStartScreen _startScreen = new SinglePlayerStartScreen(false);
        public Screen _inGameScreen = new Screen(true, false);

        MicInputProcessor _micInputProcessor;
        
        ModelEntity _lightsEntity;
        List<DRARAVAN.Drawing.CameraView> screenViews = new List<DRARAVAN.Drawing.CameraView>();
        
        StageEntity _stageEntity;
        Singer _avatar;

        AnimationPlayer _cameraPlayer;
        AnimationPlayer _lightsPlayer;
        AnimationPlayer _stagePlayer;
        /// <summary>
        /// Avatar faces ordered from quiet to loud; the performance update picks one from the
        /// current microphone peak level.
        /// </summary>
        AvatarExpression[] mouthLevels = new AvatarExpression[4];
        public AvatarAnimationManager _avatarAnimations;

        DelayProcessor _delayProcessor;
        /// <summary>
        /// Live level meter; each new DSP chain replaces it, so readers always see the meter of the
        /// chain that is currently running.
        /// </summary>
        RealLevelsProcessor _rtLevels = new RealLevelsProcessor();
        /// <summary>
        /// Pitch analyser reused across recordings; the recording chain attaches it under the
        /// spectral group and scoring reads its primary frequency.
        /// </summary>
        AnaylzeProcessor _anaylyze = new AnaylzeProcessor();
        AutoTuner tuner;

        SuperstarSong _selectedSong;
        
        CamerasRig _cameras;
        View mainView;
        public ParticleEffect sprayEffect;

        SpriteFont _largeFont;
        SpriteFont _medFont;
        SpriteFont _smallFont;

        MenuItemElement purchaseControl;
        MenuItemElement playControl;
        
        MenuItemElement restartControl;
        MenuItemElement resumeControl;
        MenuItemElement replayControl;
        MenuItemElement purchaseInGameControl;
        
        AnimationPlayer _avatarAnimator;

        Microphone _selectedMic;

        /// <summary>
        /// Index of the camera shown on the main stage screen; camera 0 turns the fans one way and
        /// any other camera turns them the other way.
        /// </summary>
        int curCam = 0;
        /// <summary>
        /// One timer per stage screen; when camera switching is on, each expiry picks a new random
        /// camera for that screen.
        /// </summary>
        List<OneShotTimer> cameraSwitchTimers = new List<OneShotTimer>();

        public bool SwitchCameras = false;
        
        SourceDataProcessor outputSource;

        /// <summary>
        /// Assigned nowhere else in this class.
        /// </summary>
        TimeSpan lastPos = TimeSpan.Zero;
        
        /// <summary>
        /// Holds the raw microphone bytes of the last recording; replay is offered only after more
        /// than 50000 bytes have been captured.
        /// </summary>
        MemoryRecordProcessor _memoryRecord;
        float preMicLevel = 0;
        /// <summary>
        /// Time the mic level has stayed above 0.5 without a break; crossing one second triggers a
        /// stage emission.
        /// </summary>
        TimeSpan timeAtPeekLevel = TimeSpan.Zero;
        /// <summary>
        /// Number of scored frames in the current recording; with totalScore it gives the average
        /// that getScoreText grades.
        /// </summary>
        int scoreSamples = 0;
        float immediateScore = 0;
        float totalScore = 0;

        /// <summary>
        /// Becomes true on the first update in which the song is playing, so the end-of-song checks
        /// cannot fire before the music has actually started.
        /// </summary>
        bool _musicStarted = false;
        
        /// <summary>
        /// Controls how long the song name, performer, artist and album stay on screen; it is reset
        /// on entering PreRecord and PrePlayback.
        /// </summary>
        OneShotTimer songDetailsTimer = new OneShotTimer(TimeSpan.FromSeconds(10));
        /// <summary>
        /// Shared delay for PreRecord, PostRecord and PrePlayback; each of those modes sets MaxTime
        /// and resets it before UpdateGameStates polls it.
        /// </summary>
        OneShotTimer _idleTimer = new  OneShotTimer(TimeSpan.FromSeconds(3));
        bool controlsActive = true;

        /// <summary>
        /// Ring buffer of the last ten pitch scores; its average drives the tone-meter needle and
        /// is what gets added into totalScore.
        /// </summary>
        float[] scoreBuffer = new float[10];
        int scoreBufferIndex = 0;
        
        /// <summary>
        /// Set while the in-game menu is on the UI stack; PreRecord will not start recording while
        /// it is true.
        /// </summary>
        bool inGameMenuActivated = false;

        Cue ambientSound;
        Cue _menuMusic;

        Texture2D _StartScreenImg;
        Texture2D _LogoSmall;
        Texture2D _UpSellImg;
        Texture2D _Advert;
        Texture2D _Rec;
        Texture2D _loadScreenBackGround;
        Texture2D _toneMeter;
        Texture2D _pointer;
        Texture2D _vuMeter;
                
        /// <summary>
        /// Toggle for the pitch-correction stage during playback; it is remembered between replays
        /// and copied into each new playback chain.
        /// </summary>
        bool tunerActive = false;
        bool echoActive = false;

        OutputProcessor _outputProcessor;
        RealToSpectralGroup spectralGroup;
        float scoreBufferAverage = 0;

        #region Init
        /// <summary>
        /// Sets the singleton, keeps the game running while the system guide is visible and starts
        /// gamer services before any content is loaded.
        /// </summary>
        public AvatarSuperstarGame()
            : base(true)
        {
            PauseDuringGuide = false;
            Instance = this;

            foreach (Microphone mic in Microphone.All)
            {
                
            }

            StartGamerServices();
           
        }

        /// <summary>
        /// Loads the sound bank and starts the crowd ambience, then loads the loading-screen image
        /// before the base class runs, because screen_BeforeDraw needs that image while
        /// SecondaryLoad is still working.
        /// </summary>
        protected override void LoadContent()
        {
            SoundManager.Instance.Load("Sounds");
            ambientSound = SoundManager.Instance.PlayInstance("CrowdAmbient");
            

            _loadScreenBackGround = Content.Load<Texture2D>("LoadScreen");
            
                
            base.LoadContent();

        }

        /// <summary>
        /// Only when the signed-out gamer is the selected player and the start screen is still on
        /// the UI stack, which is the case whenever the UI has gone past the ad screen, does it
        /// stop audio, rebuild the ad, upsell and start stack and return to BeforeShow.
        /// </summary>
        protected override void OnPlayerSignedOut(SignedInGamer gamer)
        {
            if (gamer.PlayerIndex == Screen.SelectedPlayer)
                if (_uiGroup.Contains(_startScreen))
                {
                    if (_dsp != null && _dsp.Running)
                    {
                        _dsp.Stop();
                    }

                    if (_selectedSong != null && _selectedSong.IsPlaying)
                    {
                        _selectedSong.Stop();
                    }

                    _uiGroup.Clear();
                    _uiGroup.PushScreen(_adScreen);                    
                    _uiGroup.PushScreen(_upSellScreen);
                    _uiGroup.PushScreen(_startScreen);

                    SetGameMode(GameModes.BeforeShow);
                }
            base.OnPlayerSignedOut(gamer);
        }

        /// <summary>
        /// Registers every named avatar clip with the shared AvatarAnimationManager and returns
        /// that singleton; the boolean passed is true only for Dance, StageIdle and Bow, and Clap
        /// reuses the Celebrate clip.
        /// </summary>
        public static AvatarAnimationManager LoadAvatarAnims(ContentManager content)
        {
            AvatarAnimationManager am = AvatarAnimationManager.Instance;

            am.RegisterAnimation("Dance", content.Load<AnimationClip>("FemaleDance"),true);
            am.RegisterAnimation("Celebrate", content.Load<AnimationClip>("Celebrate"), false);
            am.RegisterAnimation("Clap", content.Load<AnimationClip>("Celebrate"), false);
            am.RegisterAnimation("Shocked", content.Load<AnimationClip>("FemaleShocked"), false);
            am.RegisterAnimation("Laugh", content.Load<AnimationClip>("MaleLaugh"), false);
            am.RegisterAnimation("Surprised", content.Load<AnimationClip>("MaleSurprised"), false);
            am.RegisterAnimation("Stand0", content.Load<AnimationClip>("Stand0"), false);
            am.RegisterAnimation("Stand1", content.Load<AnimationClip>("Stand1"), false);
            am.RegisterAnimation("Stand2", content.Load<AnimationClip>("Stand2"), false);
            am.RegisterAnimation("Stand3", content.Load<AnimationClip>("Stand3"), false);
            am.RegisterAnimation("Stand4", content.Load<AnimationClip>("Stand4"), false);
            am.RegisterAnimation("Stand5", content.Load<AnimationClip>("Stand5"), false);
            am.RegisterAnimation("Stand6", content.Load<AnimationClip>("Stand6"), false);
            am.RegisterAnimation("Stand7", content.Load<AnimationClip>("Stand7"), false);
            am.RegisterAnimation("Wave", content.Load<AnimationClip>("Wave"), false);

            am.RegisterAnimation("StageIdle", content.Load<AnimationClip>("IdleOnStage"), true);
            am.RegisterAnimation("Bow", content.Load<AnimationClip>("Bow"), true);

            am.RegisterAnimation("WalkOn", content.Load<AnimationClip>("WalkOnStage"), false);
            return am;
        }
      
        /// <summary>
        /// Pushes a loading screen that draws the load image, then loads textures, fonts, models
        /// and animations, builds the stage and its camera views, wires every screen event and
        /// finally swaps the loading screen for the performance screen with the UI group on top.
        /// </summary>
        protected override void SecondaryLoad()
        {
            Screen _loadingScreen = new Screen(true, false);
            ScreenManager.PushScreen(_loadingScreen);
            _loadingScreen.BeforeDraw += new EventHandler<DrawEventArgs>(screen_BeforeDraw);


            _menuMusic = SoundManager.Instance.PlayInstance("Theme");
            _StartScreenImg = Content.Load<Texture2D>("StartScreen");
            _LogoSmall = Content.Load<Texture2D>("LogoSmall");
            _UpSellImg = Content.Load<Texture2D>("UpSell");
            _Advert = Content.Load<Texture2D>("Advert");
            _Rec = Content.Load<Texture2D>("Rec");
            

            _toneMeter = Content.Load<Texture2D>("Meter");
            _pointer = Content.Load<Texture2D>("Needle");
            _vuMeter = Content.Load<Texture2D>("VuMeter");

            ControllerImages.Load(Content);
            // Fonts come from a resolution folder: a 1080-line back buffer uses the 1080 set and
            // any other height falls back to the 720 set.
            string prefix = "720\\";            
            if (GraphicsDevice.PresentationParameters.BackBufferHeight == 1080)
                prefix = "1080\\";

            _largeFont = Content.Load<SpriteFont>(prefix+"LargeFont");
            _medFont = Content.Load<SpriteFont>(prefix+"MedFont");
            _smallFont = Content.Load<SpriteFont>(prefix+"SmallFont");

            _mainMenu = new MenuScreen(_largeFont, false);
            _inGameMenu = new MenuScreen(_largeFont, false);


            _stageModel = Content.Load<Model>("Stage");
            sprayEffect = Content.Load<ParticleEffect>("SparkSpray");

            _micModel = Content.Load<Model>("Mic");
            _shadowModel = Content.Load<Model>("Shadow");

            _avatarAnimations = LoadAvatarAnims(Content);

            // Level 0 is the neutral face, also used whenever no song is playing; levels 1 to 3
            // open the mouth wider, and the loudest level also blinks both eyes.
            mouthLevels[0].Mouth = AvatarMouth.Neutral;
            mouthLevels[0].LeftEye = AvatarEye.Neutral;
            mouthLevels[0].RightEye = AvatarEye.Neutral;

            mouthLevels[1].Mouth = AvatarMouth.PhoneticO;
            mouthLevels[1].LeftEye = AvatarEye.Neutral;
            mouthLevels[1].RightEye = AvatarEye.Neutral;

            mouthLevels[2].Mouth = AvatarMouth.PhoneticAi;
            mouthLevels[2].LeftEye = AvatarEye.Neutral;
            mouthLevels[2].RightEye = AvatarEye.Neutral;

            mouthLevels[3].Mouth = AvatarMouth.Shocked;
            mouthLevels[3].LeftEye = AvatarEye.Blink;
            mouthLevels[3].RightEye = AvatarEye.Blink;

            _lightsModel =  Content.Load<Model>("Lights");

            Model camerasModel = Content.Load<Model>("Cameras");
            _cameras = new CamerasRig(_stageScene, camerasModel);
            _stageEntity = new StageEntity(this, _stageModel);
            _lightsEntity = new ModelEntity(_lightsModel);
            _stageScene.Children.Add(_cameras);
            _cameras.LocalPosition = new Vector3(0,StageHeight, 0);

            // Each of the camera, light and stage clips is started looping and paused at once;
            // SetGameMode later decides per mode which of them run.
            _cameraPlayer = _cameras.PlayClip("Take 001", true);
            _cameraPlayer.Pause();
            // Additive blending with read-only depth lets the light geometry brighten what is
            // behind it without hiding it; it stays invisible until the avatar comes on stage.
            _lightsEntity.BlendState = BlendState.Additive;
            _lightsEntity.DepthStencilState = DepthStencilState.DepthRead;
            _lightsEntity.Visible = false;
            _lightsPlayer = _lightsEntity.PlayClip("Take 001", true);
            _stagePlayer = _stageEntity.PlayClip("Take 001", true);
            _lightsPlayer.Pause();
            _stagePlayer.Pause();
            _stageScene.Children.Add(_stageEntity);
            _stageScene.Children.Add(_lightsEntity);
            _lightsEntity.DrawPriority = 100;

            _performanceScreeen.Scenes.Add(_stageScene);

            // Each stage screen texture gets a view rendered from the camera with the same index,
            // so the rig must have at least as many cameras as the stage has screens; the first
            // switch for each screen is delayed by a random 0 to 6 seconds.
            for (int i = 0; i < _stageEntity.Screens.Count; i++)
            {
                var texture = _stageEntity.Screens[i];
                DRARAVAN.Drawing.CameraView cameraView = new DRARAVAN.Drawing.CameraView(texture, _cameras.cameras[i]);
                screenViews.Add(cameraView);
                _performanceScreeen.Views.Add(cameraView);

                cameraSwitchTimers.Add(new OneShotTimer(TimeSpan.FromSeconds(rand.NextDouble()*6.0)));
            }
                        
            // A null render target makes this view draw to the back buffer; its AfterDraw handler
            // fills the display with stage screen 0.
            mainView = new DRARAVAN.Drawing.View((RenderTarget2D)null);
            mainView.AfterDraw += new EventHandler<DrawEventArgs>(mainView_AfterDraw);
            _performanceScreeen.Views.Add(mainView);
            
            _upSellScreen.AfterDraw += new EventHandler<DrawEventArgs>(_upSellScreen_AfterDraw);
            _adScreen.AfterDraw += new EventHandler<DrawEventArgs>(_adScreen_AfterDraw);
            _startScreen.AfterDraw += new EventHandler<DrawEventArgs>(_startScreen_AfterDraw);


            _upSellScreen.ProcessingInput += new EventHandler<DRARAVAN.Input.InputEventArgs>(_upSellScreen_ProcessingInput);
            _upSellScreen.Updating += new EventHandler<UpdateEventArgs>(_upSellScreen_Updating);
            _adScreen.ProcessingInput += new EventHandler<DRARAVAN.Input.InputEventArgs>(_adScreen_ProcessingInput);
             

            _mainMenu.ClickSound = "Click";
            _mainMenu.SelectSound = "Click";
            playControl = _mainMenu.AddMenuItem("Play", MainMenuItems.Play);

            purchaseControl = _mainMenu.AddMenuItem("Purchase",MainMenuItems.Purchase);
            _mainMenu.AddMenuItem("Exit", MainMenuItems.Exit);

            resumeControl = _inGameMenu.AddMenuItem("Return To Game", InGameMenuItems.Return);
            restartControl = _inGameMenu.AddMenuItem("RestartSong", InGameMenuItems.Restart);
            replayControl = _inGameMenu.AddMenuItem("Do Replay", InGameMenuItems.Replay);
            purchaseInGameControl = _inGameMenu.AddMenuItem("Purchase", InGameMenuItems.Purchase);
            _inGameMenu.AddMenuItem("Back to Main Menu", InGameMenuItems.Quit);
            _inGameMenu.MenuItemSelected += new EventHandler<SelectedMenuItemArgs>(_inGameMenu_MenuItemSelected);
            // Pushing the in-game menu pauses the song and DSP, and popping it resumes them, so
            // any code that shows this menu also pauses the game.
            _inGameMenu.Pushed += new EventHandler(_inGameMenu_Activated);
            _inGameMenu.Poped += new EventHandler(_inGameMenu_DeActivated);
            _inGameMenu.BeforeDraw += new EventHandler<DrawEventArgs>(_inGameMenu_BeforeDraw);
            _inGameMenu.SelectSound = "Click";
            _inGameMenu.ClickSound = "Click";

            _mainMenu.BeforeDraw += new EventHandler<DrawEventArgs>(_mainMenu_BeforeDraw);

            _inGameScreen.ProcessingPlayerInput += new EventHandler<ControllerInputEventArgs>(_inGameScreen_ProcessingPlayerInput);
            _inGameScreen.BeforeDraw += new EventHandler<DrawEventArgs>(_inGameScreen_BeforeDraw);
            _inGameScreen.Updating += new EventHandler<UpdateEventArgs>(_inGameScreen_Updating);

            
            _mainMenu.MenuItemSelected += new EventHandler<SelectedMenuItemArgs>(_mainMenu_MenuItemSelected);
            // Popping the main menu, which is what the Exit item does, returns the stage to
            // BeforeShow and removes the avatar.
            _mainMenu.Poped += new EventHandler(_mainMenu_DeActivated);
            _startScreen.OnStartPressed +=new EventHandler(_startScreen_OnStartPressed);

            _performanceScreeen.Updating += new EventHandler<UpdateEventArgs>(_performanceScreen_Updating);
                              
            _songSelection = new SongSelectScreen(_largeFont, _medFont, _smallFont, false);
            _songSelection.SongSelected += new EventHandler<SongSelectScreen.SongSelectedEventArgs>(_songSelection_SongSelected);
            _songSelection.BackClicked += new EventHandler<SelectedEventArgs>(_songSelection_BackClicked);
            _songSelection.ClickSound = "Click";
            _songSelection.SelectSound = "Click";
            
            foreach (Microphone mic in Microphone.All)
            {

            }

            // Blocks this loading thread in 250 ms steps until the stage entity reports its fans
            // loaded, so the stage is never shown without them.
            while (!_stageEntity.FansLoaded) { System.Threading.Thread.Sleep(250); }

            // Two screens are popped before the performance screen goes in; the UI group is pushed
            // after it so menus draw over the 3D stage.
            ScreenManager.PopScreen();
            ScreenManager.PopScreen();

            ScreenManager.PushScreen(_performanceScreeen);
            ScreenManager.PushScreen(_uiGroup);
            _uiGroup.PushScreen(_adScreen);
            _uiGroup.PushScreen(_upSellScreen);
            _uiGroup.PushScreen(_startScreen);
            SetGameMode(GameModes.BeforeShow);

            base.SecondaryLoad();
        }
        #endregion

        /// <summary>
        /// Draws the loading image centred in the title-safe area and scaled by viewport height
        /// over 1080; on a 720-line display a 1920-pixel-wide image is drawn 1280 wide.
        /// </summary>
        void screen_BeforeDraw(object sender, DrawEventArgs e)
        {
            Viewport viewport = GraphicsDevice.Viewport;
            Rectangle rect = viewport.TitleSafeArea;
            float scale = (float)viewport.Height / 1080;
            float imagaeWidth = _loadScreenBackGround.Width * scale;
            float imageHeight = _loadScreenBackGround.Height * scale;
            Rectangle imageRect = new Rectangle((int)(rect.Center.X - imagaeWidth / 2), (int)(rect.Center.Y - imageHeight / 2), (int)imagaeWidth, (int)imageHeight);
            SpriteBatch.Begin();
            SpriteBatch.Draw(_loadScreenBackGround, imageRect, Color.White);
            SpriteBatch.End();
        }
        
        /// <summary>
        /// Flips drawRecord every half second, which makes the Replay label and the recording icon
        /// blink.
        /// </summary>
        void _inGameScreen_Updating(object sender, UpdateEventArgs e)
        {
            drawFlash.Update(e.GameTime.ElapsedGameTime);
            if (drawFlash.Expired)
            {
                drawRecord = !drawRecord;
                drawFlash.Reset();
            }
        }

        /// <summary>
        /// Grades the average per-frame score as a whole percentage: an average of 0.62 truncates
        /// to 62, which falls in the 60 to 65 band and gives "A-"; 30 or below is the lowest grade
        /// and anything above 70 the highest.
        /// </summary>
        string getScoreText()
        {
            string temp;
            float percentScore = (int)((totalScore / scoreSamples)*100); 

            if (percentScore <= 30)
                temp = "Score: C- Good";
            else if (percentScore <= 40)
                temp = "Score: C Good";
            else if (percentScore <= 45)
                temp = "Score: C+ Good";
            else if (percentScore <= 50)
                temp = "Score: B- Great";
            else if (percentScore <= 55)
                temp = "Score: B Great";
            else if (percentScore <= 60)
                temp = "Score: B+ Great";
            else if (percentScore <= 65)
                temp = "Score: A- Excellent";
            else if (percentScore <= 70)
                temp = "Score: A Excellent";
            else
                temp = "Score: A+ Excellent!";

            return temp;
        }


        OneShotTimer drawFlash = new OneShotTimer(TimeSpan.FromSeconds(.5));
        bool drawRecord = true;
        /// <summary>
        /// Draws the overlay for the current mode: the replay HUD with control hints during
        /// PrePlayback and Playback, the recording meters during PreRecord and Record, and the
        /// centred grade during PostRecord; other modes draw nothing.
        /// </summary>
        void _inGameScreen_BeforeDraw(object sender, DrawEventArgs e)
        {

            if (_currentGameMode == GameModes.Playback || _currentGameMode == GameModes.PrePlayback)
            {

                Viewport viewport = e.Device.Viewport;
                Rectangle rect = viewport.TitleSafeArea;
                
                int y = _medFont.LineSpacing;

                string text;
                Vector2 size;

                SpriteBatch.Begin();

                // Pressing X toggles controlsActive; when it is off, this whole block, including
                // the score and the song details, is hidden.
                if (controlsActive)
                {
                    y = rect.Bottom - _largeFont.LineSpacing;
                    text = "Replay";
                    size = _largeFont.MeasureString(text);

                    if (drawRecord)
                        DrawingTools.DrawOutlinedText(SpriteBatch, _largeFont, text, new Vector2(rect.Right - size.X, y), Color.Green, Color.Black, 2);

      
                    y = rect.Top + _largeFont.LineSpacing;
                    // In trial mode a notice is drawn and the SuperTune and Echo lines are greyed,
                    // matching the input handler that refuses those toggles in trial.
                    if (Guide.IsTrialMode)
                    {
                        text = "Full Mode Only";
                        size = _medFont.MeasureString(text);
                        DrawingTools.DrawOutlinedText(SpriteBatch, _medFont, text, new Vector2(rect.X, y), Color.White, Color.Black, 2);
                    }
                    
                    y += _medFont.LineSpacing;
                    text = " SuperTune: " + (tunerActive ? "On" : "Off");
                    size = _medFont.MeasureString(text);
                    // Each button icon is scaled to the text height while keeping its aspect
                    // ratio: text 40 pixels high next to an 80 by 80 icon gives a scale of 0.5 and
                    // an icon 40 pixels wide, and the label starts right after it.
                    float aspectScale = size.Y / ControllerImages.A.Height;
                    int aspectWidth = (int)(ControllerImages.A.Width * aspectScale);
                    SpriteBatch.Draw(ControllerImages.A, new Rectangle(rect.X, y, aspectWidth, (int)size.Y), Color.White);
                    DrawingTools.DrawOutlinedText(SpriteBatch, _medFont, text, new Vector2(rect.X+aspectWidth, y), Guide.IsTrialMode ? Color.Gray : Color.White, Color.Black, 2); 

                    y += _medFont.LineSpacing;

                    text = " Echo: " + (echoActive ? "On" : "Off");
                    size = _medFont.MeasureString(text);
                    aspectScale = size.Y / ControllerImages.B.Height;
                    aspectWidth = (int)(ControllerImages.B.Width * aspectScale);
                    SpriteBatch.Draw(ControllerImages.B, new Rectangle(rect.X, y, aspectWidth, (int)size.Y), Color.White);
                    DrawingTools.DrawOutlinedText(SpriteBatch, _medFont, text, new Vector2(rect.X+aspectWidth, y), Guide.IsTrialMode ? Color.Gray : Color.White, Color.Black, 2);

                    y += _medFont.LineSpacing;
                    text = " Menu";
                    size = _medFont.MeasureString(text);
                    aspectScale = size.Y / ControllerImages.Start.Height;
                    aspectWidth = (int)(ControllerImages.Start.Width * aspectScale);
                    SpriteBatch.Draw(ControllerImages.Start, new Rectangle(rect.X, y, aspectWidth, (int)size.Y), Color.White);
                    DrawingTools.DrawOutlinedText(SpriteBatch, _medFont, text, new Vector2(rect.X+aspectWidth, y), Color.White, Color.Black, 2);

                    y += _medFont.LineSpacing;
                    text = " Hide Controls";
                    size = _medFont.MeasureString(text);
                    aspectScale = size.Y / ControllerImages.X.Height;
                    aspectWidth = (int)(ControllerImages.X.Width * aspectScale);
                    SpriteBatch.Draw(ControllerImages.X, new Rectangle(rect.X, y, aspectWidth, (int)size.Y), Color.White);
                    DrawingTools.DrawOutlinedText(SpriteBatch, _medFont, text, new Vector2(rect.X+aspectWidth, y), Color.White, Color.Black, 2);                    

                    y = rect.Top;
                    text = getScoreText();
                    float x = rect.Left;
                    DrawingTools.DrawOutlinedText(SpriteBatch, _largeFont, text, new Vector2(x, y), Color.White, Color.Black, 2);

                    // The details timer is advanced here, in the draw handler, so the ten seconds
                    // are counted only while this overlay is being drawn.
                    songDetailsTimer.Update(e.GameTime.ElapsedGameTime);
                    if (!songDetailsTimer.Expired)
                    {
                        text = _selectedSong.SongName;
                        size = _medFont.MeasureString(text);
                        y = _medFont.LineSpacing;
                        DrawingTools.DrawOutlinedText(SpriteBatch, _medFont, text, new Vector2(rect.Left, rect.Bottom - y * 4), Color.White, Color.Black, 2);
                        // The performer line reads the gamertag of the selected player, which
                        // expects that player to still be signed in.
                        text = "Performed by " + Gamer.SignedInGamers[Screen.SelectedPlayer].Gamertag;
                        size = _medFont.MeasureString(text);
                        y = _medFont.LineSpacing;
                        DrawingTools.DrawOutlinedText(SpriteBatch, _medFont, text, new Vector2(rect.Left, rect.Bottom - y * 3), Color.White, Color.Black, 2);
                        text = _selectedSong.ArtistName;
                        size = _medFont.MeasureString(text);
                        y = _medFont.LineSpacing;
                        DrawingTools.DrawOutlinedText(SpriteBatch, _medFont, text, new Vector2(rect.Left, rect.Bottom - y * 2), Color.White, Color.Black, 2);
                        text = _selectedSong.AlbumName;
                        size = _medFont.MeasureString(text);
                        y = _medFont.LineSpacing;
                        DrawingTools.DrawOutlinedText(SpriteBatch, _medFont, text, new Vector2(rect.Left, rect.Bottom - y), Color.White, Color.Black, 2);
                    }

                }

                SpriteBatch.End();
            }
            else if (_currentGameMode == GameModes.Record || _currentGameMode == GameModes.PreRecord)
            {

                Viewport viewport = e.Device.Viewport;
                Rectangle rect = viewport.TitleSafeArea;               

                // Every image in this branch is scaled by viewport height over 1080, so art made
                // for 1080 lines is drawn at two thirds size on a 720-line display.
                float scale = (float)e.Device.Viewport.Height / 1080;
                float width;
                float height;
                Rectangle workingRect;

                SpriteBatch.Begin();

                if (drawRecord)
                {
                    width = _Rec.Width * scale;
                    height = _Rec.Height * scale;
                    workingRect = new Rectangle((int)(rect.Right - width), (int)(rect.Bottom - height), (int)width, (int)height);
                    SpriteBatch.Draw(_Rec, workingRect, Color.White);
                }

                width = _toneMeter.Width * scale;
                height = _toneMeter.Height * scale;
                Rectangle toneRect = new Rectangle((int)(rect.Center.X - width / 2), (int)(rect.Bottom - height), (int)width, (int)height);
                // Maps the average score in the 0 to 1 range onto a needle swing of minus to plus
                // 45 degrees: 0.5 points straight up, 1.0 gives +45 degrees and 0.0 gives −45
                // degrees.
                float needleAngle = (scoreBufferAverage * 2 - 1) * 45 * (float)Math.PI / 180;
                SpriteBatch.Draw(_toneMeter, toneRect, Color.White);
                // The origin is the bottom-centre of the needle texture, so it pivots on the
                // midpoint of the safe area's bottom edge.
                SpriteBatch.Draw(_pointer, new Vector2(rect.Center.X, rect.Bottom), null, Color.White, needleAngle, new Vector2(_pointer.Width / 2, _pointer.Height), scale, SpriteEffects.None, 0);

                float level = _rtLevels.PeakLevel;
                width = _vuMeter.Width * scale;
                height = level * _vuMeter.Height * scale;
                Rectangle vuRect = new Rectangle(toneRect.Right, (int)(rect.Bottom - height), (int)width, (int)height);
                // Both VU bars show only the bottom part of the meter image in proportion to the
                // peak level: with a level of 0.25 and a 400-pixel image, the source starts at row
                // 300 and is 100 rows tall, and the bars sit on either side of the tone meter.
                Rectangle source = new Rectangle(0, (int)(_vuMeter.Height * (1 - level)), _vuMeter.Width, (int)(level * _vuMeter.Height));
                SpriteBatch.Draw(_vuMeter, vuRect, source, Color.White);

                vuRect = new Rectangle((int)(toneRect.Left - width), (int)(rect.Bottom - height), (int)width, (int)height);
                SpriteBatch.Draw(_vuMeter, vuRect, source, Color.White);

                string text = "Sing Into Your Microphone";
                Vector2 size = _medFont.MeasureString(text);                
                int y = _medFont.LineSpacing;
                DrawingTools.DrawOutlinedText(SpriteBatch, _medFont, text, new Vector2(e.Device.Viewport.Width / 2 - size.X / 2, rect.Top), Color.White, Color.Black, 2);

                songDetailsTimer.Update(e.GameTime.ElapsedGameTime);
                if (!songDetailsTimer.Expired)
                {
                    text = _selectedSong.SongName;
                    size = _medFont.MeasureString(text);
                    y = _medFont.LineSpacing;
                    DrawingTools.DrawOutlinedText(SpriteBatch, _medFont, text, new Vector2(rect.Left, rect.Bottom - y * 4), Color.White, Color.Black, 2);
                    text = "Performed by " + Gamer.SignedInGamers[Screen.SelectedPlayer].Gamertag;
                    size = _medFont.MeasureString(text);
                    y = _medFont.LineSpacing;
                    DrawingTools.DrawOutlinedText(SpriteBatch, _medFont, text, new Vector2(rect.Left, rect.Bottom - y * 3), Color.White, Color.Black, 2);
                    text = _selectedSong.ArtistName;
                    size = _medFont.MeasureString(text);
                    y = _medFont.LineSpacing;
                    DrawingTools.DrawOutlinedText(SpriteBatch, _medFont, text, new Vector2(rect.Left, rect.Bottom - y * 2), Color.White, Color.Black, 2);
                    text = _selectedSong.AlbumName;
                    size = _medFont.MeasureString(text);
                    y = _medFont.LineSpacing;
                    DrawingTools.DrawOutlinedText(SpriteBatch, _medFont, text, new Vector2(rect.Left, rect.Bottom - y), Color.White, Color.Black, 2);
                }


                SpriteBatch.End();
            }
            else if (_currentGameMode == GameModes.PostRecord)
            {
                Rectangle rect = e.Device.Viewport.TitleSafeArea;
                string text = getScoreText();

                // Centres the grade text in the title-safe area both horizontally and vertically.
                float y = (rect.Center.Y - _largeFont.LineSpacing / 2);
                float x = (rect.Center.X - _largeFont.MeasureString(text).X / 2);

                SpriteBatch.Begin();
                DrawingTools.DrawOutlinedText(SpriteBatch, _largeFont, text, new Vector2(x, y), Color.White, Color.Black, 2);
                SpriteBatch.End();
            }
           }

        /// <summary>
        /// Once the game is no longer in trial mode, the upsell screen removes itself from the UI
        /// stack whenever it updates.
        /// </summary>
        void _upSellScreen_Updating(object sender, UpdateEventArgs e)
        {
            if (!Guide.IsTrialMode)
                _uiGroup.PopScreen();
        }

        /// <summary>
        /// On the ad screen Start exits the game, and Back puts the upsell and start screens back
        /// on top of it.
        /// </summary>
        void _adScreen_ProcessingInput(object sender, DRARAVAN.Input.InputEventArgs e)
        {
            if (e.InputManager.ButtonsPressed.Start)
            {
                Exit();
            }            
            if (e.InputManager.ButtonsPressed.Back)
            {
                _uiGroup.PushScreen(_upSellScreen);
                _uiGroup.PushScreen(_startScreen);
            }
        }

        /// <summary>
        /// On the upsell screen Start opens the marketplace, Back brings the start screen back on
        /// top, and B pops the top screen.
        /// </summary>
        void _upSellScreen_ProcessingInput(object sender, DRARAVAN.Input.InputEventArgs e)
        {
            if (e.InputManager.ButtonsPressed.Start)
            {
                Instance.DialogManager.ShowMarketPlace(Screen.SelectedPlayer);
            }
            if (e.InputManager.ButtonsPressed.Back)
                _uiGroup.PushScreen(_startScreen);
            
            if (e.InputManager.ButtonsPressed.B)
                _uiGroup.PopScreen();

        }
        
        /// <summary>
        /// Drops the purchase items once the game is no longer a trial, draws the small logo at the
        /// top centre, and for a full-mode player signed in to Live draws the promo code text at
        /// the bottom.
        /// </summary>
        void _mainMenu_BeforeDraw(object sender, DrawEventArgs e)
        {
            CheckTrialMode();

            Viewport viewport = e.Device.Viewport;
            Rectangle rect = viewport.TitleSafeArea;
            float scale = (float)e.Device.Viewport.Height / 1080;
            float imagaeWidth = _LogoSmall.Width * scale;
            float imageHeight = _LogoSmall.Height * scale;
            Rectangle imageRect = new Rectangle((int)(rect.Center.X - imagaeWidth / 2), rect.Top, (int)imagaeWidth, (int)imageHeight);
            
            SpriteBatch.Begin();
            SpriteBatch.Draw(_LogoSmall, imageRect, Color.White);

            if (Gamer.SignedInGamers[Screen.SelectedPlayer] != null &&
                Gamer.SignedInGamers[Screen.SelectedPlayer].IsSignedInToLive)
            {
                if (!Guide.IsTrialMode)
                {
                    string text = "CastleMiner Promo Code: " + CastleMinerPromoCode.UserCode;
                    Vector2 size = _medFont.MeasureString(text);
                    DrawingTools.DrawOutlinedText(SpriteBatch, _medFont, text, new Vector2(rect.Center.X - size.X / 2, rect.Bottom - size.Y), Color.White, Color.Black, 1);
                }
            }

            SpriteBatch.End();
        }

        /// <summary>
        /// Treats the selected microphone as connected only if reading its State does not throw;
        /// any exception, including one from a null microphone, reports it as disconnected.
        /// </summary>
        bool isMicConnected()
        {
            try
            {
                var t = _selectedMic.State;
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Removes each purchase menu item at most once, since the reference is cleared after
        /// removal; while the game is in trial mode nothing changes.
        /// </summary>
        void CheckTrialMode()
        {
            if (!Guide.IsTrialMode)
            {
                if (purchaseControl != null)
                {
                    _mainMenu.MenuItems.Remove(purchaseControl);
                    purchaseControl = null;
                }
                if (purchaseInGameControl != null)
                {
                    _inGameMenu.MenuItems.Remove(purchaseInGameControl);
                    purchaseInGameControl = null;
                }
            }
        }

        /// <summary>
        /// Dims the whole display with half-transparent black behind the in-game menu; without a
        /// microphone the resume, restart and replay items are greyed and a plug-in prompt is
        /// shown, otherwise only replay is greyed when no usable recording exists.
        /// </summary>
        void _inGameMenu_BeforeDraw(object sender, DrawEventArgs e)
        {
            CheckTrialMode();

            SpriteBatch.Begin();
            
            
            Rectangle size = new Rectangle(0, 0, e.Device.Viewport.Width, e.Device.Viewport.Height);
            SpriteBatch.Draw(DummyTexture, size, new Color(0, 0, 0, 0.5f));

            if (!isMicConnected())
            {
                resumeControl.TextColor = Color.Gray;
                restartControl.TextColor = Color.Gray;
                replayControl.TextColor = Color.Gray;

                string text = "Plug in your microphone now";
                Vector2 textSize = _largeFont.MeasureString(text);
                Viewport viewport = e.Device.Viewport;
                Rectangle rect = viewport.TitleSafeArea; 
                DrawingTools.DrawOutlinedText(SpriteBatch, _largeFont, text, new Vector2(e.Device.Viewport.Width / 2 - textSize.X / 2, rect.Top), Color.White, Color.Black, 2);
            }
            else
            {
                resumeControl.TextColor = Color.White;
                restartControl.TextColor = Color.White;
                if (IsReplayAvialible())
                    replayControl.TextColor = Color.White;
                else
                    replayControl.TextColor = Color.Gray;
            }
            
            SpriteBatch.End();
        }

        void _songSelection_BackClicked(object sender, SelectedEventArgs e)
        {
            _uiGroup.PopScreen();
        }

        void _inGameMenu_DeActivated(object sender, EventArgs e)
        {
            ResumeGame();
            inGameMenuActivated = false;
        }

        void _inGameMenu_Activated(object sender, EventArgs e)
        {
            PauseGame();
            inGameMenuActivated = true;
        }

        void _mainMenu_DeActivated(object sender, EventArgs e)
        {
            SetGameMode(GameModes.BeforeShow);
        }

        /// <summary>
        /// Stops the song and the running DSP but keeps both references, so a following
        /// StartPlayback can still use the old DSP's sample rate.
        /// </summary>
        void StopDSP()
        {
            if (_selectedSong != null)
            {
                _selectedSong.Stop();
            }

            if (_dsp != null)
                if (_dsp.Running)
                {
                    _dsp.Stop();
                }
        }

        #region Record Control

        /// <summary>
        /// Replay needs a recording larger than 50000 bytes, and it is not offered in PreRecord.
        /// </summary>
        public bool IsReplayAvialible()
        {
            if (_memoryRecord == null || _currentGameMode == GameModes.PreRecord)
                return false;

            return (_memoryRecord.BytesRecorded > 50000);
        }

        /// <summary>
        /// Builds a new playback chain from the last recording: the bytes are wrapped as mono
        /// 16-bit PCM at the sample rate of the previous DSP, which must be read before _dsp is
        /// replaced.
        /// </summary>
        void StartPlayback()
        {
            byte[] buffer = _memoryRecord.GetData();
            RawPCMData raw = new RawPCMData(1, _dsp.SampleRate, 16, buffer);

            _dsp = new DSP();

            outputSource = new SourceDataProcessor(raw);
            outputSource.Loop = false;
            // Playback of the recorded data starts at position 2200 rather than at the beginning,
            // and it does not loop, so the DSP stops when the data runs out, which
            // UpdateGameStates uses to end playback.
            outputSource.Position = 2200;
            _dsp.Processors.Add(outputSource);

            RawToRealProcessorGroup real = new RawToRealProcessorGroup();
            _dsp.Processors.Add(real);

            _rtLevels = new RealLevelsProcessor();

            spectralGroup = new RealToSpectralGroup();
            // The playback spectral group runs with an oversampling of 3 and 512-point transforms
            // and carries the auto tuner; the recording chain uses an oversampling of 1.
            spectralGroup.OverSampling = 3;
            spectralGroup.FFTSize = 512;

            tuner = new AutoTuner();

            real.Add(spectralGroup);
            spectralGroup.Add(tuner);

            real.Add(_rtLevels);

            // Echo stage: a 200 ms delay whose repeats decay by half; it and the tuner group start
            // with the player's current toggles.
            _delayProcessor = new DelayProcessor();
            _delayProcessor.Decay = 0.5f;
            _delayProcessor.Delay = TimeSpan.FromMilliseconds(200);
            real.Add(_delayProcessor);

            _delayProcessor.Active = echoActive;
            spectralGroup.Active = tunerActive;


            // The previous output processor is disposed before a new one replaces it, so each
            // replay holds only one output.
            if (_outputProcessor != null)
                _outputProcessor.Dispose();

            _outputProcessor = new OutputProcessor();
            _dsp.Processors.Add(_outputProcessor);
            _outputProcessor.WaitForOutput = true;

            // Only the song is started here; the DSP is started by the performance update on the
            // first frame the song is playing, which keeps the voice in step with the music.
            _selectedSong.Play();

            _musicStarted = false;

        }
        #endregion
        /// <summary>
        /// Applies stage lights, animation players, crowd, camera switching, avatar animation and
        /// audio for the requested mode, then records the mode last, so anything called inside a
        /// case still sees the previous mode.
        /// </summary>
        void SetGameMode(GameModes mode)
        {

            
            switch (mode)
            {
                // Resets the show: lights off, animations paused and rewound, crowd calm, avatar
                // removed from the scene and audio stopped.
                case GameModes.BeforeShow:
                    _lightsEntity.Visible = false;
                    _stagePlayer.Pause();
                    _lightsPlayer.Pause();
                    _cameraPlayer.Progress = 0;
                    _cameraPlayer.Pause();
                    _stageEntity.DoFlashes = false;
                    _stageEntity.SetFanExcitment(false);
                    SwitchCameras = false;

                    if (_avatar != null)
                    {
                        _avatar.RemoveFromParent();
                        _avatar = null;
                    }
                    StopDSP();
                    curCam = 0;
                    _performanceScreeen.DoUpdate = true;
                    break;
                // The first entry creates the avatar turned half a turn about the Y axis at stage
                // height and plays the walk-on once; UpdateGameStates switches it to the looping
                // idle when the walk-on finishes. A later entry plays the idle directly. The
                // chosen song is cleared here.
                case GameModes.AvtarIdle:
                    _lightsEntity.Visible = true;
                    _stagePlayer.Pause();
                    _lightsPlayer.Pause();
                    _cameraPlayer.Progress = 0;
                    _cameraPlayer.Pause();
                    _stageEntity.SetFanExcitment(true);
                    _stageEntity.DoFlashes = true;
                    SwitchCameras = false;
                    if (_avatar == null)
                    {
                        _avatar = new Singer(Screen.SelectedPlayer, _shadowModel, _micModel);
                        _avatar.LocalRotation = Quaternion.CreateFromAxisAngle(new Vector3(0, 1, 0), (float)Math.PI);

                        _stageScene.Children.Add(_avatar);
                        _avatar.LocalPosition = new Vector3(0, StageHeight, 0);                                                
                        _avatarAnimator = _avatar.Animations.Play("WalkOn");
                    }
                    else
                    {
                        _avatarAnimator = _avatar.Animations.Play("StageIdle");
                        _avatarAnimator.Looping = true;
                    }
                    StopDSP();
                    _selectedSong = null;
                    
                    break;
                // Every mode from PreRecord onward uses _avatar without a null check, so it relies
                // on AvtarIdle having created it first.
                case GameModes.PreRecord:
                    // Fills the score ring with the neutral 0.5 so the needle starts centred and a
                    // new take is not coloured by the previous one.
                    for (int i = 0; i < scoreBuffer.Length; i++)
                        scoreBuffer[i] = 0.5f;

                    scoreBufferAverage = 0.5f;

                    _lightsEntity.Visible = true;
                    _stagePlayer.Play();                    
                    _lightsPlayer.Play();
                    _cameraPlayer.Progress = 0;
                    _cameraPlayer.Pause();
                    _stageEntity.SetFanExcitment(true);
                    _stageEntity.DoFlashes = true;
                    SwitchCameras = false;

                    _avatarAnimator = _avatar.Animations.Play("StageIdle");
                    _avatarAnimator.Looping = true;
                    // Recording begins three seconds after entering this mode, unless the in-game
                    // menu is open at that moment.
                    _idleTimer.MaxTime = TimeSpan.FromSeconds(3);
                    _idleTimer.Reset();

                    StopDSP();                    
                    _stageEntity.DoEmit();

                    songDetailsTimer.Reset();

                    totalScore = 0;
                    scoreSamples = 0;
                    break;
                case GameModes.Record:
                    _lightsEntity.Visible = true;
                    _stagePlayer.Play();                    
                   
                    _lightsPlayer.Play();
                    _cameraPlayer.Progress = 0;
                    _cameraPlayer.Play();
                    _stageEntity.SetFanExcitment(true);
                    _stageEntity.DoFlashes = true;
                    SwitchCameras = true;

                    _avatarAnimator = _avatar.Animations.Play("Dance");
                    _avatarAnimator.Looping = true; 
                    
                    // Starts the microphone chain and the song; recording takes place only in this
                    // mode.
                    StartRecord();
                    break;

                case GameModes.PostRecord:
                    _lightsEntity.Visible = true;
                    _stagePlayer.Pause();
                    _lightsPlayer.Pause();
                    _cameraPlayer.Progress = 0;
                    _cameraPlayer.Play();
                    _stageEntity.SetFanExcitment(true);
                    // The bow lasts five seconds before the replay is prepared.
                    _idleTimer.MaxTime = TimeSpan.FromSeconds(5);
                    _idleTimer.Reset();
                    _stageEntity.DoFlashes = true;
                    SwitchCameras = true;

                    _avatarAnimator = _avatar.Animations.Play("Bow");
                    _stageEntity.DoEmit();
                    _avatarAnimator.Looping = true;
                    StopDSP();

                    break;
                case GameModes.PrePlayback:
                    _lightsEntity.Visible = true;
                    _stagePlayer.Play();
                    _lightsPlayer.Play();
                    _cameraPlayer.Progress = 0;
                    _cameraPlayer.Pause();
                    _stageEntity.SetFanExcitment(true);
                    _stageEntity.DoFlashes = true;
                    SwitchCameras = true;


                    _avatarAnimator = _avatar.Animations.Play("Bow");
                    _avatarAnimator.Looping = true;
                    _idleTimer.MaxTime = TimeSpan.FromSeconds(3);
                    _idleTimer.Reset();
                    StopDSP();
                    _stageEntity.DoEmit();

                    songDetailsTimer.Reset();
                break;
                
                case GameModes.Playback:
                    _lightsEntity.Visible = true;
                    _stagePlayer.Play();
                    _lightsPlayer.Play();
                    _cameraPlayer.Progress = 0;
                    _cameraPlayer.Play();
                    _stageEntity.SetFanExcitment(true);
                    _stageEntity.DoFlashes = true;
                    SwitchCameras = true;

                    _avatarAnimator = _avatar.Animations.Play("Dance");
                    _avatarAnimator.Looping = true;

                    // Starts the replay chain; it reads the last recording and the song selected
                    // for that take.
                    StartPlayback();
                break;                      
                case GameModes.PostPlayback:
                    _lightsEntity.Visible = true;
                    _stagePlayer.Pause();
                    _lightsPlayer.Pause();
                    _cameraPlayer.Progress = 0;
                    _cameraPlayer.Play();
                    _stageEntity.SetFanExcitment(true);
                    _stageEntity.DoFlashes = true;
                    SwitchCameras = true;

                    _avatarAnimator = _avatar.Animations.Play("Bow");
                    _avatarAnimator.Looping = true;
                    StopDSP();
                break;
            }

            _currentGameMode = mode;
        }

        /// <summary>
        /// Checks first whether the microphone was unplugged or the guide opened, then lets Start
        /// open the in-game menu; A, B and X toggles work only during PrePlayback and Playback.
        /// </summary>
        void _inGameScreen_ProcessingPlayerInput(object sender, ControllerInputEventArgs e)
        {
            CheckMicDisconnect();

            if (e.Controller.PressedButtons.Start)
                _uiGroup.PushScreen(_inGameMenu);
            

            if (_currentGameMode == GameModes.Playback || _currentGameMode == GameModes.PrePlayback)
            {
                if (e.Controller.PressedButtons.A)
                {
                    if (!Guide.IsTrialMode)
                    {
                        // The tuner and echo toggles are always stored, but they reach the live
                        // processors only during Playback, because in PrePlayback the chain does
                        // not exist yet and StartPlayback copies the stored values.
                        tunerActive = !tunerActive;
                        if (_currentGameMode == GameModes.Playback)
                            spectralGroup.Active = tunerActive;
                    }
                    else
                    {
                        _uiGroup.PushScreen(_inGameMenu);
                        ShowPurchaseWarning();
                    }
                }

                if (e.Controller.PressedButtons.B)
                {
                    if (!Guide.IsTrialMode)
                    {
                        echoActive = !echoActive;
                        if (_currentGameMode == GameModes.Playback)
                            _delayProcessor.Active = echoActive;
                    }
                    else
                    {
                        _uiGroup.PushScreen(_inGameMenu);
                        ShowPurchaseWarning();
                    }
                }


                if (e.Controller.PressedButtons.X)
                {
                    controlsActive = !controlsActive;
                }
            }
        }

        /// <summary>
        /// Handles in-game menu items; every item except Purchase pops the menu, which resumes the
        /// game through the Poped handler, but only when the microphone can be read.
        /// </summary>
        void _inGameMenu_MenuItemSelected(object sender, SelectedMenuItemArgs e)
        {
            InGameMenuItems item = (InGameMenuItems)e.MenuItem.Tag;

            switch (item)
            {
                default:
                    return;
                // Pops the menu and the in-game screen, leaving the main menu on top, and returns
                // the avatar to idle.
                case InGameMenuItems.Quit:
                    _uiGroup.PopScreen();
                    _uiGroup.PopScreen();
                    SetGameMode(GameModes.AvtarIdle);
                    break;
                case InGameMenuItems.Purchase:
                    ShowMarketPlace(Screen.SelectedPlayer);
                    break;
                case InGameMenuItems.Replay:
                    if (isMicConnected())
                    {
                        if (IsReplayAvialible())
                        {
                            _uiGroup.PopScreen();
                            SetGameMode(GameModes.PrePlayback);
                        }
                    }
                    else
                        showMessageBoxMicrophoneRequired();
                    break;
                case InGameMenuItems.Restart:
                    if (isMicConnected())
                    {
                        _uiGroup.PopScreen();
                        SetGameMode(GameModes.PreRecord);
                    }
                    else
                        showMessageBoxMicrophoneRequired();
                    break;
                case InGameMenuItems.Return:
                    if (isMicConnected())
                    {
                        _uiGroup.PopScreen();
                    }
                    else
                        showMessageBoxMicrophoneRequired();
                    break;
            }
        }

        /// <summary>
        /// Replaces the song list with the in-game screen, keeps the chosen song and starts the
        /// PreRecord countdown.
        /// </summary>
        void _songSelection_SongSelected(object sender, SongSelectScreen.SongSelectedEventArgs e)
        {
            _uiGroup.PopScreen(_songSelection);
            _uiGroup.PushScreen(_inGameScreen);
            _selectedSong = e.Song;
            
            SetGameMode(GameModes.PreRecord);
        }

        /// <summary>
        /// Prefers a microphone that the player's gamer profile reports as its headset; if that one
        /// throws NoMicrophoneConnectedException the search stops and falls back to the system
        /// default, which is returned only if it can be read and is itself a headset. Otherwise the
        /// result is null.
        /// </summary>
        static Microphone GetMic(PlayerIndex playerIndex)
        {
            SignedInGamer gamer = Gamer.SignedInGamers[playerIndex];
            

            if (gamer != null)
            {
                foreach (Microphone mic in Microphone.All)
                    if (gamer.IsHeadset(mic))
                    {
                        try
                        {
                            var t = mic.State;
                        }
                        catch (NoMicrophoneConnectedException)
                        {
                            break;
                        }
                        return mic;
                    }
            }
            try
            {
                var t = Microphone.Default.State;
            }
            catch
            {
                return null;
            }
            if (Microphone.Default != null && Microphone.Default.IsHeadset)
            {
                return Microphone.Default;
            }
            
            return null;

        }

        /// <summary>
        /// Opens the in-game menu and pauses when the selected microphone can no longer be read,
        /// and also when the system guide is showing and the menu is not already up.
        /// </summary>
        void CheckMicDisconnect()
        {

            try
            {
                var t = _selectedMic.State;
            }
            catch
            {
                _uiGroup.PushScreen(_inGameMenu);
                PauseGame();
            }
            if (Guide.IsVisible && !_uiGroup.Contains(_inGameMenu))
            {
                _uiGroup.PushScreen(_inGameMenu);
                PauseGame();
            }
        }

        /// <summary>
        /// Opens a Yes/No box without blocking; the callback opens the marketplace only when button
        /// index 0, "Yes", was chosen, and a dismissed box yields no value and does nothing.
        /// </summary>
        public void ShowPurchaseWarning()
        {

            PlayerIndex index = Screen.SelectedPlayer;
            string title = "Full Mode Only";
            string desc = "This feature is only available in the full mode. Would you like to purchase Avatar Superstar now?" + "\n\nIn the full mode you can sing along with your own music and sound like a Superstar with SuperTune technology.";
            Guide.BeginShowMessageBox(index, title, desc, new string[] { "Yes", "No" }, 0, MessageBoxIcon.Warning, (result) =>
            {
                int? resultInt = Guide.EndShowMessageBox(result);

                if (resultInt.HasValue)
                {
                    if (resultInt == 0)
                    {
                        ShowMarketPlace(Screen.SelectedPlayer);
                    }
                }

            }, null);
        }
        private void showMessageBoxMicrophoneRequired()
        {

            PlayerIndex index = Screen.SelectedPlayer;
            string title = "Microphone required";
            string desc = "Avatar Superstar uses your microphone to let you sing along with your own music. Make sure your Headset or Kinect microphone is plugged in and try again.";
            Guide.BeginShowMessageBox(index, title, desc, new string[] { "Ok" }, 0, MessageBoxIcon.Warning, null, null);
        }

        PromoCode.PromoCodeManager promoCodeManager;
        PromoCode CastleMinerPromoCode;

        /// <summary>
        /// Stops the menu music and plays the start sounds. Without a signed-in player it asks for
        /// sign-in and stays on the start screen; without a microphone it shows the message and
        /// stays there too. Otherwise it replaces the microphone input, loads the promo code and
        /// brings the avatar on stage under the main menu.
        /// </summary>
        void _startScreen_OnStartPressed(object sender, EventArgs e)
        {
            if (_menuMusic.IsPlaying)
                _menuMusic.Stop(AudioStopOptions.AsAuthored);

            SoundManager.Instance.PlayInstance("Shorty");
            SoundManager.Instance.PlayInstance("CrowdCheerApplause");

            SignedInGamer gamer = Gamer.SignedInGamers[Screen.SelectedPlayer];
            if (gamer == null)
            {

                ShowSignIn();
            }
            else
            {
                _selectedMic = GetMic(Screen.SelectedPlayer);
                if (_selectedMic == null)
                {
                    showMessageBoxMicrophoneRequired();
                    return;
                }

                // The old microphone input is disposed before a new one is made, so only one
                // processor holds the selected microphone.
                if (_micInputProcessor != null)
                    _micInputProcessor.Dispose();

                _micInputProcessor = new MicInputProcessor(_selectedMic);

                promoCodeManager = new PromoCode.PromoCodeManager(gamer);
                CastleMinerPromoCode = promoCodeManager.GetDisplayCode("CastleCraftAvatarSuperStarBlock", "Free block in CastleMiner", null);
               
                SetGameMode(GameModes.AvtarIdle);
                _uiGroup.PushScreen(_mainMenu);
            }
        }

        void _mainMenu_MenuItemSelected(object sender, SelectedMenuItemArgs e)
        {
            MainMenuItems item = (MainMenuItems)e.MenuItem.Tag;
            switch (item)
            {
                default:
                    break;
                case MainMenuItems.Purchase:
                    ShowMarketPlace(Screen.SelectedPlayer);
                    break;

                case MainMenuItems.Play:
                    _uiGroup.PushScreen(_songSelection);
                    break;

                case MainMenuItems.Exit:
                    _uiGroup.PopScreen();
                    break;
            }
        }

        /// <summary>
        /// Show sequence driven by SetGameMode and UpdateGameStates: BeforeShow, AvtarIdle, then
        /// PreRecord, Record, PostRecord, PrePlayback and Playback, with PostPlayback looping back
        /// to PrePlayback.
        /// </summary>
        enum GameModes
        {
            BeforeShow,
            AvtarIdle,
            PreRecord,
            Record,
            PostRecord,
            PrePlayback,
            Playback,
            PostPlayback
        }

        enum InGameMenuItems
        {
            Return,
            Restart,
            Replay,
            Purchase,
            Quit

        }
        enum MainMenuItems
        {
            Play,
            Purchase,
            Exit
        }

        void _upSellScreen_AfterDraw(object sender, DrawEventArgs e)
        {
            Viewport viewport = e.Device.Viewport;
            Rectangle rect = viewport.TitleSafeArea;
            float scale = (float)e.Device.Viewport.Height / 1080;
            float imagaeWidth = _UpSellImg.Width * scale;
            float imageHeight = _UpSellImg.Height * scale;
            Rectangle imageRect = new Rectangle((int)(rect.Center.X - imagaeWidth / 2), (int)(rect.Center.Y - imageHeight / 2), (int)imagaeWidth, (int)imageHeight);
            SpriteBatch.Begin();
            SpriteBatch.Draw(_UpSellImg, imageRect, Color.White);

            SpriteBatch.End();
        }

        /// <summary>
        /// Draws the advert over a fixed 1280 by 720 rectangle, whatever the viewport size.
        /// </summary>
        void _adScreen_AfterDraw(object sender, DrawEventArgs e)
        {
            SpriteBatch.Begin();
            SpriteBatch.Draw(_Advert, new Rectangle(0, 0, 1280, 720), Color.White);
            SpriteBatch.End();
        }

        void _startScreen_AfterDraw(object sender, DrawEventArgs e)
        {
            Viewport viewport = e.Device.Viewport;
            Rectangle rect = viewport.TitleSafeArea;
            float scale = (float)e.Device.Viewport.Height / 1080;
            float imagaeWidth = _StartScreenImg.Width * scale;
            float imageHeight = _StartScreenImg.Height * scale;
            Rectangle imageRect = new Rectangle((int)(rect.Center.X - imagaeWidth / 2), (int)(rect.Center.Y - imageHeight / 2), (int)imagaeWidth, (int)imageHeight);
            SpriteBatch.Begin();
            SpriteBatch.Draw(_StartScreenImg, imageRect, Color.White);
            SpriteBatch.End();
        }

        #region Events

        /// <summary>
        /// Fills the display with stage screen 0 cropped to the viewport's aspect: a 1024 by 512
        /// texture on a 1280 by 720 viewport gives a crop width of 512 × 1280 / 720 = 910 and a
        /// left offset of (1024 − 910) / 2 = 57, so the sides are cut instead of the image being
        /// stretched.
        /// </summary>
        void mainView_AfterDraw(object sender, DrawEventArgs e)
        {
            e.Device.Clear(ClearOptions.Target, Color.Black, 0, 0);

            int viewportWidth = e.Device.Viewport.Width;
            int viewportHeight = e.Device.Viewport.Height;

            Texture2D t = _stageEntity.Screens[0];
            Rectangle rect = new Rectangle(0, 0, viewportWidth, viewportHeight);

            int cropWidth = t.Height * viewportWidth / viewportHeight;
            Rectangle cropRect = new Rectangle((t.Width - cropWidth) / 2, 0, cropWidth, t.Height);

            SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);

            SpriteBatch.Draw(t, rect, cropRect, Color.White);

            SpriteBatch.End();
        }
        #endregion

        /// <summary>
        /// During Record or Playback stops the DSP and pauses the song; in every mode it also
        /// freezes performance-screen updates, which halts the mode timers.
        /// </summary>
        private void PauseGame()
        {
            if (_currentGameMode == GameModes.Record || _currentGameMode == GameModes.Playback)
            {
                if (_dsp.Running)
                {
                    _dsp.Stop();
                }
                _selectedSong.Pause();
            }
            _performanceScreeen.DoUpdate = false;
        }

        /// <summary>
        /// Restarts the DSP and resumes the song during Record or Playback; if the microphone is
        /// gone it returns false before unfreezing, so the stage stays paused under the menu.
        /// </summary>
        private bool ResumeGame()
        {
            if (_currentGameMode == GameModes.Record || _currentGameMode == GameModes.Playback)
            {
                try
                {
                    if (!_dsp.Running)
                    {
                        _dsp.Start();
                    }
                        
                }
                catch (NoMicrophoneConnectedException)
                {
                    return false;
                }
                _selectedSong.Resume();

            }
            _performanceScreeen.DoUpdate = true;
            return true;
        }

        /// <summary>
        /// Replaces any previous DSP, ignoring errors from stopping it, with a chain of microphone
        /// input, a 20000000-capacity memory recorder, a level meter and a spectral analyser, then
        /// starts recording and the song.
        /// </summary>
        void StartRecord()
        {

            if (_dsp != null)
            {
                try
                {
                    _dsp.Stop();
                }
                catch
                {
                }
                _dsp = null;
            }
            _dsp = new DSP();

            _dsp.Processors.Add(_micInputProcessor);

            _memoryRecord = new MemoryRecordProcessor(20000000);
            _dsp.Processors.Add(_memoryRecord);

            RawToRealProcessorGroup real = new RawToRealProcessorGroup();
            _dsp.Processors.Add(real);

            _rtLevels = new RealLevelsProcessor();
            real.Add(_rtLevels);

            RealToSpectralGroup spectral = new RealToSpectralGroup();
            spectral.OverSampling = 1;
            spectral.FFTSize = 512;

            real.Add(spectral);
            spectral.Add(_anaylyze);
                        
            _memoryRecord.StartRecord();
            
            // As with playback, the DSP itself is started by the performance update once the song
            // is actually playing.
            _selectedSong.Play();

            _musicStarted = false;
        }

        /// <summary>
        /// Advances the shared idle timer and performs the timed or event-driven transition for the
        /// current mode; it runs only while the performance screen is updating, so nothing advances
        /// while paused.
        /// </summary>
        void UpdateGameStates(TimeSpan elaspedTime)
        {
            _idleTimer.Update(elaspedTime);
            switch (_currentGameMode)
            {
                case GameModes.AvtarIdle:

                    if (_avatarAnimator.Finished)
                    {
                        _avatarAnimator = _avatar.Animations.Play("StageIdle");
                        _avatarAnimator.Looping = true;
                    }

                    break;
                case GameModes.PreRecord:
                    if (_idleTimer.Expired)
                    {
                        // Holds PreRecord while the in-game menu is open; the expired timer stays
                        // expired, so recording starts on the first update after the menu closes.
                        if (!inGameMenuActivated)
                        SetGameMode(GameModes.Record);
                    }
                    break;
                case GameModes.Record:
                    // A take ends when the song has started and is no longer playing.
                    if (_musicStarted && !_selectedSong.IsPlaying)
                        SetGameMode(GameModes.PostRecord);                    
                    break;
                case GameModes.PostRecord:
                    if (_idleTimer.Expired)
                    {
                        SetGameMode(GameModes.PrePlayback);
                    }
                    break;
                case GameModes.PrePlayback:
                    if (_idleTimer.Expired)
                        SetGameMode(GameModes.Playback);
                    break;
                case GameModes.Playback:

                    // A replay ends when the DSP stops on its own after the recorded data runs
                    // out, once the music has started.
                    if (_musicStarted && !_dsp.Running)
                        SetGameMode(GameModes.PostPlayback);
                    break;
                case GameModes.PostPlayback:
                    // After a replay the next one is queued and the in-game menu opens, so play
                    // pauses until the player chooses.
                    if (_idleTimer.Expired)
                    {
                        SetGameMode(GameModes.PrePlayback);
                        _uiGroup.PushScreen(_inGameMenu);
                        
                    }
                    break;
            }
        }

        /// <summary>
        /// With switching on, each stage screen changes to a random camera when its timer expires
        /// and then waits 3 to 6 seconds; with switching off, screens 0, 1 and 2 are pinned to
        /// cameras 0, 1 and 2, which needs at least three of each.
        /// </summary>
        void UpdateCameraViews(TimeSpan elaspedTime)
        {
            if (SwitchCameras)
            {
                for (int i = 0; i < cameraSwitchTimers.Count; i++)
                {
                    var timer = cameraSwitchTimers[i];

                    timer.Update(elaspedTime);

                    if (timer.Expired)
                    {
                        timer.MaxTime = TimeSpan.FromSeconds(3 + rand.NextDouble() * 3);
                        timer.Reset();

                        if (i == 0)
                        {
                            curCam = rand.Next(_cameras.cameras.Count);
                            screenViews[0].Camera = _cameras.cameras[curCam];
                        }
                        else
                        {
                            screenViews[i].Camera = _cameras.cameras[rand.Next(_cameras.cameras.Count)];
                        }
                    }
                }
            }
            else
            {
                curCam = 0;
                screenViews[0].Camera = _cameras.cameras[curCam];
                screenViews[1].Camera = _cameras.cameras[1];
                screenViews[2].Camera = _cameras.cameras[2];
            }

            // Fans face one way while camera 0 drives the main screen and the other way for any
            // other camera.
            _stageEntity.SetFanFacing(!(curCam == 0));
        }

        /// <summary>
        /// Per-frame stage logic: mode transitions, camera choice, then, in Record or Playback
        /// only, DSP start-up, tempo matching, pitch scoring, mouth shape and loudness-triggered
        /// effects.
        /// </summary>
        void _performanceScreen_Updating(object sender, UpdateEventArgs e)
        {
            UpdateGameStates(e.GameTime.ElapsedGameTime);

            UpdateCameraViews(e.GameTime.ElapsedGameTime);
                        
            if (_currentGameMode == GameModes.Playback ||  _currentGameMode == GameModes.Record)
            {
                if (_selectedSong.IsPlaying)
                    _musicStarted = true;
                
                // Starts the DSP on the first frame the song turns from not playing to playing,
                // using the previous frame's state, so both start together.
                if (!_lastPlayState && _selectedSong.IsPlaying && !_dsp.Running)
                {
                    _dsp.Start();
                }

                if (_selectedSong is MediaPlayerSong)
                {
                    MediaPlayer.GetVisualizationData(visData);
                    beatFinder.Update(visData, e.GameTime.ElapsedGameTime);

                    // Only a tempo between 50 and 200 BPM is accepted; 120 BPM gives 120 / 60 ×
                    // 0.45 = 0.9, which sets the speed of the camera, avatar and fans. Other song
                    // types run them at the normal speed of 1.
                    if (beatFinder.AverageBMP < 200 && beatFinder.AverageBMP > 50)
                    {
                        float scale = beatFinder.AverageBMP / 60.0f * 0.45f;
                        _cameraPlayer.Speed = scale;

                        _avatarAnimator.Speed = scale;
                        _stageEntity.SetFanSpeed(scale);
                    }
                }
                else
                {
                    float scale = 1.0f;
                    _cameraPlayer.Speed = scale;

                    _avatarAnimator.Speed = scale;
                    _stageEntity.SetFanSpeed(scale);

                }


                if (_memoryRecord.Recording && _currentGameMode == GameModes.Record)
                {
                    float levelScore = 0.5f;
                    Tone tone = Tone.FromFrequency(_anaylyze.PrimaryFrequency.Value);
                    

                    // The average is taken over the ring before this frame's score is added, and
                    // only frames whose primary frequency magnitude is above 2 count toward the
                    // final grade.
                    scoreBufferAverage = 0;
                    for (int i = 0; i < scoreBuffer.Length; i++)
                        scoreBufferAverage += scoreBuffer[i];

                    scoreBufferAverage /= scoreBuffer.Length;

                    if (_anaylyze.PrimaryFrequency.Magnitude > 2)
                    {
                        totalScore += scoreBufferAverage;
                        scoreSamples++;

                        // A detune from 0 to 1 is folded into a distance from the nearest end and
                        // inverted: 0.1 gives 0.2 and a score of 0.8, 0.9 also gives 0.8, and 0.5
                        // gives 0; weak or out-of-range frames store the neutral 0.5.
                        if ((tone.Detune >= 0 && tone.Detune <= 1))
                        {
                            float level = Math.Abs(tone.Detune);
                            if (level > 0.5)
                                level = 1 - level;
                            level = level * 2;
                            immediateScore = 1 - level;
                            levelScore = immediateScore;
                        }
                    }
                    scoreBuffer[scoreBufferIndex++] = levelScore;
                    scoreBufferIndex %= scoreBuffer.Length;
                }

                float micLevel = _rtLevels.PeakLevel;
                // Maps the peak level onto the four faces at twice the rate: 0.2 gives index 1,
                // 0.4 gives 3.2 and so 3, and anything from 0.5 upward is clamped to the last
                // face.
                int mouthIndex = (int)(micLevel * mouthLevels.Length * 2);
                if (mouthIndex >= mouthLevels.Length)
                    mouthIndex = mouthLevels.Length - 1;

                _avatar.Expression = mouthLevels[mouthIndex];

                // Emits once for every full second the level stays above 0.5; a frame where the
                // level was below 0.5 restarts the count at the next loud frame.
                if (micLevel > 0.5f)
                {
                    if (preMicLevel < 0.5f)
                        timeAtPeekLevel = TimeSpan.Zero;

                    timeAtPeekLevel += e.GameTime.ElapsedGameTime;
                    if (timeAtPeekLevel > TimeSpan.FromSeconds(1))
                    {
                        timeAtPeekLevel = TimeSpan.Zero;

                        _stageEntity.DoEmit();
                    }
                }

                preMicLevel = micLevel;

            }
            else
            {
                if (_avatar != null)
                    _avatar.Expression = mouthLevels[0];
            }

            // Stores this frame's play state for the next frame's start-edge check; with no song
            // it is false, so the next song's start is seen as an edge.
            if (_selectedSong != null)
            {
                _lastPlayState = _selectedSong.IsPlaying;
            }
            else
            {
                _lastPlayState = false;
            }
        }

        #region draw support
        bool _lastPlayState = false;
        #endregion
    }
}
