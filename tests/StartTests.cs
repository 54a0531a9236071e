/*
 * Checks the start-up screen stack and the main menu on the shared trial game. After loading, the
 * UI group holds the ad, up-sell and start screens, with start on top. Each test begins from
 * Reset, which puts the start screen back if needed and signs the gamer out and in again.
 */
using System;
using DRARAVAN.AvatarSuperstar;
using DRARAVAN.Drawing;
using DRARAVAN.Drawing.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace DRARAVAN.Tests
{
    [Collection("Game")]
    public class StartTests
    {
        private GameFixture _game;

        public StartTests(GameFixture game)
        {
            _game = game;
            _game.Reset();
        }

        [Fact]
        public void LoadingEndsOnTheStartScreenOverUpSellAndAd()
        {
            Assert.Same(_game.Game._startScreen, _game.Top);
            Assert.True(_game.Get(() => _game.Game.ScreenManager.CurrentScreen == _game.Game._uiGroup));
            // Popping screens directly exposes what lies beneath: first the up-sell screen, then
            // the ad screen, with the mode at BeforeShow.
            _game.Run(() => _game.Game._uiGroup.PopScreen());
            Assert.Same(_game.Game._upSellScreen, _game.Top);
            _game.Run(() => _game.Game._uiGroup.PopScreen());
            Assert.Same(_game.Game._adScreen, _game.Top);
            Assert.Equal("BeforeShow", _game.Mode);
        }

        [Fact]
        public void StartBringsTheMainMenuWithTheAvatarAndExitReturns()
        {
            _game.Press("Start");
            MenuScreen menu = _game.Top as MenuScreen;
            Assert.NotNull(menu);
            // The main menu must list Play, Purchase and Exit. Opening it puts the show in
            // AvtarIdle with an avatar created and a promo code holding a user code.
            Assert.Equal(new[] { "Play", "Purchase", "Exit" }, _game.Get(() => menu.MenuItems.ConvertAll(i => i.Text).ToArray()));
            Assert.Equal("AvtarIdle", _game.Mode);
            Assert.NotNull(_game.Field<Singer>("_avatar"));
            Assert.NotNull(_game.Field<PromoCode>("CastleMinerPromoCode").UserCode);

            // Two Downs reach Exit. Exiting must return to the start screen in BeforeShow mode and
            // drop the avatar.
            _game.Press("Down");
            _game.Press("Down");
            _game.Press("A");
            Assert.Same(_game.Game._startScreen, _game.Top);
            Assert.Equal("BeforeShow", _game.Mode);
            Assert.Null(_game.Field<Singer>("_avatar"));
        }

        [Fact]
        public void PlayOpensSongSelection()
        {
            _game.Press("Start");
            _game.Press("Up");
            _game.Press("Up");
            _game.Press("A");
            Assert.IsType<SongSelectScreen>(_game.Top);
            _game.Press("B");
            Assert.IsType<MenuScreen>(_game.Top);
        }

        [Fact]
        public void UpSellAndAdScreensAnswerTheirKeys()
        {
            // Back on the start screen reveals the up-sell screen, and Back there returns. A
            // further Back and then B reach the ad screen; Back from it returns to the start
            // screen, while the up-sell screen stays in the stack.
            _game.Press("Back");
            Assert.Same(_game.Game._upSellScreen, _game.Top);
            _game.Press("Back");
            Assert.Same(_game.Game._startScreen, _game.Top);
            _game.Press("Back");
            _game.Press("B");
            Assert.Same(_game.Game._adScreen, _game.Top);
            _game.Press("Back");
            Assert.Same(_game.Game._startScreen, _game.Top);
            Assert.True(_game.Get(() => _game.Game._uiGroup.Contains(_game.Game._upSellScreen)));
        }

        [Fact]
        public void SigningOutRebuildsTheStackAndResetsTheShow()
        {
            _game.Press("Start");
            // The sign-out is applied directly and one frame lets the game react. Signing back in
            // at the end leaves a signed-in gamer for later tests.
            _game.Run(() => Gamer.SignedInGamers.SignOut(PlayerIndex.One));
            _game.Frames(1);
            Assert.Same(_game.Game._startScreen, _game.Top);
            Assert.Equal("BeforeShow", _game.Mode);
            Assert.Null(_game.Field<Singer>("_avatar"));
            _game.Run(() => Gamer.SignedInGamers.SignIn(PlayerIndex.One));
        }
    }
}
