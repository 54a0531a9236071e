/*
 * Tests of song selection: the demo and library lists inside the running game, plus the list
 * control and the artist lookup queue on their own. The demo tests run on the trial fixture and
 * expect the library entry to refuse with a purchase warning. The library test runs on the full
 * fixture, whose music folder holds two tagged tone files, and expects their titles and artists to
 * be listed and the first song to play. Constructors open song selection with My Music selected,
 * so each key sequence starts from there.
 */
using System;
using System.Diagnostics;
using System.IO;
using DRARAVAN.AvatarSuperstar;
using DRARAVAN.Drawing;
using DRARAVAN.Drawing.UI;
using DRARAVAN.Input;
using Microsoft.Xna.Framework;
using Xunit;

namespace DRARAVAN.Tests
{
    [Collection("Game")]
    public class DemoSongTests
    {
        private GameFixture _game;

        public DemoSongTests(GameFixture game)
        {
            _game = game;
            Reach.OpenSongSelection(game);
        }

        [Fact]
        public void PickedDemoSongStartsPreRecord()
        {
            // Down to Demo Music, A to open it, Down to the second demo song, A to pick it.
            // Picking it must put the game in PreRecord on the in-game screen.
            _game.Press("Down");
            _game.Press("A");
            _game.Press("Down");
            _game.Press("A");
            Assert.Equal("PreRecord", _game.Mode);
            Assert.Same(_game.Game._inGameScreen, _game.Top);
            Assert.Equal("Baby Your Mine", _game.Field<SuperstarSong>("_selectedSong").SongName);
        }

        [Fact]
        public void BackStepsBackToTheMainMenu()
        {
            SongSelectScreen songs = (SongSelectScreen)_game.Top;
            _game.Press("Down");
            _game.Press("A");
            LongListScreen demoSongs = (LongListScreen)_game.Get(() => songs.CurrentScreen);
            // The demo list must hold four entries. The first B returns to the previous inner
            // screen, and the second leaves song selection for the main menu.
            Assert.Equal(4, demoSongs.MenuItems.Count);
            _game.Press("B");
            Assert.NotSame(demoSongs, _game.Get(() => songs.CurrentScreen));
            _game.Press("B");
            Assert.IsType<MenuScreen>(_game.Top);
        }

        [Fact]
        public void MyMusicInTrialGivesThePurchaseWarning()
        {
            // The purchase warning is checked in the text written to standard output, so the
            // console is captured around the press; the previous writer is put back even if the
            // press throws.
            StringWriter console = new StringWriter();
            TextWriter old = Console.Out;
            Console.SetOut(console);
            try
            {
                _game.Press("A");
            }
            finally
            {
                Console.SetOut(old);
            }
            Assert.Contains("Full Mode Only", console.ToString());
            // After the refusal, the song select screen must still show a long list.
            Assert.IsType<LongListScreen>(_game.Get(() => ((SongSelectScreen)_game.Top).CurrentScreen));
        }
    }

    [Collection("Full game")]
    public class MyMusicTests
    {
        private FullGameFixture _game;

        public MyMusicTests(FullGameFixture game)
        {
            _game = game;
            Reach.OpenSongSelection(game);
        }

        [Fact]
        public void LibrarySongsAreListedWithArtistsAndPlay()
        {
            // A on My Music, then A again, lead to the library list. Rows and artist names may
            // appear over several frames, so the test waits first for two rows and then for every
            // artist name to be filled in.
            _game.Press("A");
            _game.Press("A");
            SongSelectScreen songs = (SongSelectScreen)_game.Top;
            Assert.True(_game.FramesUntil(() => songs.CurrentScreen is LongListScreen && ((LongListScreen)songs.CurrentScreen).MenuItems.Count == 2, 20));
            LongListScreen list = (LongListScreen)_game.Get(() => songs.CurrentScreen);
            Assert.True(_game.FramesUntil(() => list.MenuItems.TrueForAll(i => ((SongSelectScreen.SongSelectMenuSongItem)i).ArtistName != ""), 20));
            Assert.Equal("Test Artist", ((SongSelectScreen.SongSelectMenuSongItem)list.MenuItems[0]).ArtistName);

            // Picking the first row must start recording with a library song named by its title
            // tag.
            _game.Press("A");
            Assert.True(_game.FramesUntil(() => _game.Mode == "Record", 20));
            SuperstarSong song = _game.Field<SuperstarSong>("_selectedSong");
            Assert.IsType<MediaPlayerSong>(song);
            Assert.Equal("Tone A440", song.SongName);
            Assert.True(_game.FramesUntil(() => song.IsPlaying, 5));
        }
    }

    public class SongListTests
    {
        /// <summary>
        /// A minimal row 10 pixels tall, so scroll values can be worked out by hand.
        /// </summary>
        class Row : LongListScreen.MenuItem
        {
            public Row() : base(null) { }
            public override Vector2 Measure() { return new Vector2(100, 10); }
        }

        /// <summary>
        /// The buttons are held for exactly one ProcessInput call and then released, so each call
        /// counts as a single press.
        /// </summary>
        static void Press(LongListScreen screen, InputManager input, ControllerButtons down)
        {
            Screen.SelectedPlayer = PlayerIndex.One;
            input.Controllers[0].Update(down);
            screen.ProcessInput(input);
            input.Controllers[0].Update(new ControllerButtons());
        }

        [Fact]
        public void SelectionStaysInTheListAndScrollsIntoView()
        {
            LongListScreen screen = new LongListScreen(false);
            InputManager input = new InputManager();
            for (int i = 0; i < 6; i++)
                screen.MenuItems.Add(new Row());
            ControllerButtons up = new ControllerButtons(), down = new ControllerButtons();
            up.Up = true;
            down.Down = true;

            // Up at the top stays at 0, and eight Downs stop on the last of six rows, so the
            // selection is clamped rather than wrapped. With 30 pixels of view (three rows), row 5
            // gives a scroll of 3 (6 rows minus 3 visible); back at row 0 the scroll returns to 0.
            Press(screen, input, up);
            Assert.Equal(0, screen.SelectedIndex);
            for (int i = 0; i < 8; i++)
                Press(screen, input, down);
            Assert.Equal(5, screen.SelectedIndex);
            Assert.Equal(3, screen.Scroll(30));
            for (int i = 0; i < 5; i++)
                Press(screen, input, up);
            Assert.Equal(0, screen.Scroll(30));
        }

        [Fact]
        public void DrawnItemMovesToTheFrontOfTheArtistQueue()
        {
            // The queue and its lookup are static, so they are cleared before and after the test
            // to keep it independent of other tests.
            SongSelectScreen._artistList.Clear();
            SongSelectScreen._artistLookUp.Clear();
            SongSelectScreen.SongSelectMenuSongItem a = new SongSelectScreen.SongSelectMenuSongItem(null, null, null, null);
            SongSelectScreen.SongSelectMenuSongItem b = new SongSelectScreen.SongSelectMenuSongItem(null, null, null, null);
            SongSelectScreen.SongSelectMenuSongItem c = new SongSelectScreen.SongSelectMenuSongItem(null, null, null, null);
            // Three items queued in the order a, b, c must end up ordered c, a, b, and c has no
            // artist name yet.
            a.QueueForInfoDownload();
            b.QueueForInfoDownload();
            c.QueueForInfoDownload();
            Assert.Equal("", c.ArtistName);
            Assert.Equal(new[] { c, a, b }, SongSelectScreen._artistList);
            SongSelectScreen._artistList.Clear();
            SongSelectScreen._artistLookUp.Clear();
        }
    }
}
