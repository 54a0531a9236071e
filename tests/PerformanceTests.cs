/*
 * Reflection helpers let the game-driving tests read and write the game's private fields and call
 * its private methods. Two menu walks bring the shared game from the start screen to song
 * selection or into a demo song. The test classes then check the in-game pause menu, the stage's
 * particles, cameras and fans, and a full record, grade and replay pass. Every step goes through
 * the fixture's Run, Get, Press and Frames on the game thread, so state carries over between
 * tests, and constructors that need a particular screen first walk the menus back to it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using DRARAVAN.Audio.SignalProcessing;
using DRARAVAN.Audio.SignalProcessing.Processors;
using DRARAVAN.AvatarSuperstar;
using DRARAVAN.Drawing;
using DRARAVAN.Drawing.Particles;
using DRARAVAN.Drawing.UI;
using DRARAVAN.Timers;
using Microsoft.Xna.Framework;
using Xunit;

namespace DRARAVAN.Tests
{
    static class Reach
    {
        /// <summary>
        /// Only non-public instance fields declared on the runtime type are found, so a private
        /// field declared on a base class is not. A name that is not found gives null here, and Get
        /// or Set then throws NullReferenceException.
        /// </summary>
        static FieldInfo Field(object owner, string name)
        {
            return owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
        }

        public static T Get<T>(object owner, string name)
        {
            return (T)Field(owner, name).GetValue(owner);
        }

        public static void Set(object owner, string name, object value)
        {
            Field(owner, name).SetValue(owner, value);
        }

        /// <summary>
        /// Methods are looked up the same way; GetMethod throws AmbiguousMatchException when the
        /// name is overloaded.
        /// </summary>
        public static object Call(object owner, string name, params object[] args)
        {
            return owner.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, args);
        }

        /// <summary>
        /// Start, Play, then back to the library choice with My Music selected.
        /// </summary>
        public static void OpenSongSelection(GameFixture game)
        {
            // Reset leaves the start screen on top. Start opens the main menu (Play, Purchase,
            // Exit), and two Ups land on Play.
            game.Reset();
            game.Press("Start");
            game.Press("Up");
            game.Press("Up");
            game.Press("A");
            SongSelectScreen songs = (SongSelectScreen)game.Top;
            // B is pressed until the song select screen's first inner screen, the library choice,
            // is current again, however many lists deep it opened. Up then selects My Music.
            LongListScreen first = Get<LongListScreen>(songs, "_demoSelectScreen");
            while (game.Get(() => songs.CurrentScreen) != first)
                game.Press("B");
            game.Press("Up");
        }

        /// <summary>
        /// Demo Music, then a demo song.
        /// </summary>
        public static void StartDemoSong(GameFixture game)
        {
            OpenSongSelection(game);
            // Down moves to Demo Music, the first A opens its list, and the second A picks the
            // first demo song.
            game.Press("Down");
            game.Press("A");
            game.Press("A");
        }
    }

    [Collection("Game")]
    public class InGameMenuTests
    {
        private GameFixture _game;

        /// <summary>
        /// Each test begins with a demo song picked, before recording has started.
        /// </summary>
        public InGameMenuTests(GameFixture game)
        {
            _game = game;
            Reach.StartDemoSong(game);
        }

        [Fact]
        public void MenuPausesAndResumesThePerformanceAndQuitsToTheMainMenu()
        {
            _game.Press("Start");
            // The third pause-menu item is expected gray at this point, one frame after the menu
            // opened.
            MenuScreen menu = (MenuScreen)_game.Top;
            _game.Frames(1);
            Assert.Equal(Color.Gray, menu.MenuItems[2].TextColor);
            // A on the first item returns to the in-game screen; recording and the DSP are then
            // given ten seconds to start.
            _game.Press("A");
            Assert.Same(_game.Game._inGameScreen, _game.Top);
            Assert.True(_game.FramesUntil(() => _game.Mode == "Record", 10));
            Assert.True(_game.FramesUntil(() => _game.Field<DSP>("_dsp").Running, 10));

            // Pausing mid-take must freeze the performance screen and stop the DSP. Resuming must
            // restart both while the song keeps playing.
            _game.Press("Start");
            Assert.False(_game.Game._performanceScreeen.DoUpdate);
            Assert.False(_game.Field<DSP>("_dsp").Running);
            _game.Press("A");
            Assert.True(_game.Game._performanceScreeen.DoUpdate);
            Assert.True(_game.Field<DSP>("_dsp").Running);
            Assert.True(_game.Field<SuperstarSong>("_selectedSong").IsPlaying);

            // Four Downs reach the quit item. Quitting must stop the DSP, return the show to the
            // AvtarIdle mode and put the main menu back on top.
            _game.Press("Start");
            for (int i = 0; i < 4; i++)
                _game.Press("Down");
            _game.Press("A");
            Assert.Equal("AvtarIdle", _game.Mode);
            Assert.False(_game.Field<DSP>("_dsp").Running);
            Assert.Same(_game.Field<MenuScreen>("_mainMenu"), _game.Top);
        }
    }

    [Collection("Game")]
    public class StageShowTests
    {
        private GameFixture _game;

        public StageShowTests(GameFixture game)
        {
            _game = game;
        }

        [Fact]
        public void EmittersSprayForThreeSecondsAfterDoEmit()
        {
            // The test runs directly on the game thread and drives the stage with hand-made
            // GameTime values, without running any frames.
            _game.Run(() =>
            {
                StageEntity stage = Reach.Get<StageEntity>(_game.Game, "_stageEntity");
                List<ParticleEmitter> emitters = Reach.Get<List<ParticleEmitter>>(stage, "_emitters");
                // Half a second after DoEmit, every emitter must be spraying and have live
                // particles. Six more half-second updates bring the total to 3.5 s, past the three
                // seconds, so none may still be emitting.
                stage.DoEmit();
                stage.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.5)));
                Assert.True(emitters.TrueForAll(e => e.Emitting && e.ActiveParticles > 0));
                for (int i = 0; i < 6; i++)
                    stage.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.5)));
                Assert.True(emitters.TrueForAll(e => !e.Emitting));
            });
        }

        [Fact]
        public void ScreensSwitchCamerasOnTheirTimersOnlyWhileSwitching()
        {
            // UpdateCameraViews is called with 6 s elapsed. With switching on, every timer must
            // have been restarted with a length between 3 and 6 s. With switching off, each view
            // must show the rig camera with the same index.
            _game.Run(() =>
            {
                AvatarSuperstarGame g = _game.Game;
                List<CameraView> views = Reach.Get<List<CameraView>>(g, "screenViews");
                List<OneShotTimer> timers = Reach.Get<List<OneShotTimer>>(g, "cameraSwitchTimers");
                CamerasRig rig = Reach.Get<CamerasRig>(g, "_cameras");
                g.SwitchCameras = true;
                Reach.Call(g, "UpdateCameraViews", TimeSpan.FromSeconds(6));
                Assert.True(timers.TrueForAll(t => !t.Expired && t.MaxTime.TotalSeconds >= 3 && t.MaxTime.TotalSeconds <= 6));
                g.SwitchCameras = false;
                Reach.Call(g, "UpdateCameraViews", TimeSpan.FromSeconds(6));
                for (int i = 0; i < views.Count; i++)
                    Assert.Same(rig.cameras[i], views[i].Camera);
            });
        }

        [Fact]
        public void FansStandOffTheStageFloor()
        {
            _game.Run(() =>
            {
                StageEntity stage = Reach.Get<StageEntity>(_game.Game, "_stageEntity");
                // For each fan spot, a ray is cast straight down from y = 100. A hit on any
                // extracted floor triangle would mean the fan stands on the stage.
                List<Triangle3D> floor = StageEntity.ExtractModelTris(stage.Model, true);
                Assert.NotEmpty(floor);
                foreach (Vector3 spot in Reach.Get<Vector3[]>(stage, "_fanLocations"))
                    Assert.True(floor.TrueForAll(t => !t.Intersects(new Ray(new Vector3(spot.X, 100, spot.Z), Vector3.Down)).HasValue));
            });
        }

        [Fact]
        public void ExcitedFansPickExcitedClips()
        {
            _game.Run(() =>
            {
                // An excited fan is updated one second at a time. A new animationPlayer object
                // marks a fresh clip pick, whose name is recorded. Up to 200 updates are allowed
                // to gather ten picks, and every pick must be one of the listed clip names.
                Fan fan = new Fan();
                fan.Excited = true;
                List<string> picks = new List<string>();
                for (int i = 0; i < 200 && picks.Count < 10; i++)
                {
                    object before = Reach.Get<object>(fan, "animationPlayer");
                    fan.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1)));
                    if (Reach.Get<object>(fan, "animationPlayer") != before)
                        picks.Add(Reach.Get<string>(fan, "animName"));
                }
                Assert.Equal(10, picks.Count);
                Assert.All(picks, p => Assert.Contains(p, new[] { "Stand0", "Stand1", "Celebrate", "Clap", "Shocked", "Laugh", "Surprised", "Wave" }));
            });
        }
    }

    [Collection("Full game")]
    public class RecordAndReplayTests
    {
        private FullGameFixture _game;

        public RecordAndReplayTests(FullGameFixture game)
        {
            _game = game;
            Reach.StartDemoSong(game);
        }

        [Fact]
        public void SungTakeIsGradedThenReplayedWithSuperTuneAndEcho()
        {
            // With the fixture's audio input feeding the take, the game must reach PostRecord
            // within a minute, with a score text and a positive sample count.
            Assert.True(_game.FramesUntil(() => _game.Mode == "PostRecord", 60));
            Assert.StartsWith("Score: ", _game.Get(() => (string)Reach.Call(_game.Game, "getScoreText")));
            Assert.True(_game.Field<int>("scoreSamples") > 0);
            MemoryRecordProcessor take = _game.Field<MemoryRecordProcessor>("_memoryRecord");

            Assert.True(_game.FramesUntil(() => _game.Mode == "PrePlayback", 10));
            // A then B on the pre-playback menu lead into playback, where the spectral group and
            // the delay processor must both be active.
            _game.Press("A");
            _game.Press("B");
            Assert.True(_game.FramesUntil(() => _game.Mode == "Playback", 10));
            Assert.True(_game.Field<RealToSpectralGroup>("spectralGroup").Active);
            Assert.True(_game.Field<DelayProcessor>("_delayProcessor").Active);
            // The expected replay length counts the recorded bytes as 16-bit samples, subtracts
            // 2200 samples and divides by the sample rate. For example, 441000 bytes at 22050 Hz
            // gives (220500 - 2200) / 22050 ≈ 9.9 s, and the replay must end within 3 s of that.
            double seconds = (take.BytesRecorded / 2 - 2200) / (double)_game.Field<DSP>("_dsp").SampleRate;
            Stopwatch replay = Stopwatch.StartNew();
            // The wait allows 20 s beyond the expected length, so a late end is caught by the
            // InRange check below rather than by a timeout.
            Assert.True(_game.FramesUntil(() => _game.Mode != "Playback", seconds + 20));
            Assert.InRange(replay.Elapsed.TotalSeconds, seconds - 3, seconds + 3);

            Assert.True(_game.FramesUntil(() => _game.Mode == "PrePlayback", 10));
            Assert.Same(_game.Field<MenuScreen>("_inGameMenu"), _game.Top);

            // Each grade has its own band: 48 % is a B-.
            int samples = _game.Field<int>("scoreSamples");
            // The score is forced through the private field and read back with getScoreText, both
            // on the game thread.
            _game.Run(() => Reach.Set(_game.Game, "totalScore", 0.48f * samples));
            Assert.Equal("Score: B- Great", _game.Get(() => (string)Reach.Call(_game.Game, "getScoreText")));
        }
    }
}
