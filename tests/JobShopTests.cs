using System;
using Microsoft.Xna.Framework.GamerServices;
using Noodles.FengShui;
using Noodles.Game;
using Noodles.IO;
using ShuffleBowling;
using ShuffleBowling.Menu;
using Xunit;

namespace Tests
{
    // Jobs 12-15 (issue 10): the shop, the options, the achievements and leaderboards with nobody
    // signed in, the cash toast and the about screen. One game for all of them, driven by taps and
    // the Back key from the main menu, the tests in the order written.
    [Collection("Graphics")]
    [TestCaseOrderer("Tests.WrittenOrder", "Tests")]
    public class JobShopTests : IClassFixture<GameDriver>
    {
        readonly GameDriver m_game;

        public JobShopTests(GameDriver game)
        {
            m_game = game;
        }

        // Each test starts and ends on the main menu.
        void MainMenu()
        {
            m_game.WaitForMenu("mainmenu", 1500);
        }

        void WaitShown(string itemName)
        {
            m_game.WaitFor(() => m_game.Item(itemName).IsShown() && m_game.Item(itemName).state == MenuItemState.Normal, 60, itemName);
        }

        // The texture asset a model draws under that texture name.
        static string Texture(Noodles.N3D.N3DModel model, string textureName)
        {
            return model.GetTexture(textureName).GetTexId().Name;
        }

        // The shop's row for a catalogue key, in the list of the category shown.
        MenuItem Row(string key)
        {
            MenuItem scrollbox = m_game.Item("items").children["scrollbox"];
            for (int i = 0; i < scrollbox.children.Count; i++)
            {
                if (scrollbox.children[i].Tag is ShopItem && ((ShopItem)scrollbox.children[i].Tag).Key == key)
                {
                    return scrollbox.children[i];
                }
            }
            Assert.Fail("no shop row " + key);
            return null;
        }

        // Job 12 =======================================================================

        [Fact]
        public void ShopBrowsesPreviewsBuysWithCashAndEquips()
        {
            MainMenu();
            // The stand-in answers trial (unpaid); the shop sells for the game's own cash all the same.
            Assert.True(Guide.IsTrialMode);
            Assert.True(XnaGame.IsTrialMode());
            Assert.Equal(0, PersistentSettings.GetInt("cash"));

            m_game.Tap("btn_shop");
            m_game.WaitForMenu("shop");
            Assert.Equal("$0", m_game.Item("cash").text);

            // The five categories, each listed from the catalogue, one row under the other; picking
            // a row previews it on the scene (misc items have nothing to preview).
            string[] buttons = { "pucks", "icon_pins", "icon_tables", "icon_frames", "icon_misc" };
            string[] titles = { "SHOP_PUCKS", "SHOP_PINS", "SHOP_TABLES", "SHOP_FRAMES", "SHOP_MISC" };
            Func<string>[] scene =
            {
                () => Texture(BowlingShell.PuckModel, "puck_texture"),
                () => Texture(BowlingShell.PinModel, "pin_texture"),
                () => Texture(BowlingShell.TableSurface, "table"),
                () => Texture(BowlingShell.Environment.Model, "tableframe"),
                () => null,
            };
            string[] standard = { "Models/puck_standard", "Models/pins_standard", "Models/table_standard", "Models/frame_standard", null };
            for (int c = 0; c < buttons.Length; c++)
            {
                m_game.Tap(buttons[c]);
                m_game.Frames(1);
                WaitShown("items");
                Assert.False(m_game.Item("categories").IsShown());
                Assert.Equal(BowlingShell.Text[titles[c]], m_game.Item("items").children["title"].text);
                ShopCategoryItem category = BowlingShell.StoreData.Categories[c];
                for (int i = 0; i < category.Items.Count; i++)
                {
                    MenuItem row = Row(category.Items[i].Key);
                    Assert.Equal(4 + i * (64 + 12), row.y);
                    Assert.Equal(BowlingShell.Text[category.Items[i].Key], row.children["name"].text);
                }
                if (c > 0)
                {
                    // Another category puts the last preview back to the equipped theme.
                    Assert.Equal(standard[c - 1], scene[c - 1]());
                }

                string dear = category.Items[category.Items.Count - 1].Key;
                m_game.Tap(Row(dear));
                Assert.True(Row(dear).children["highlight"].visible);
                Assert.Equal(BowlingShell.Text["BUTTON_PURCHASE"], m_game.Item("btn_item").children["text"].text);
                if (scene[c]() != null)
                {
                    Assert.Equal("Models/" + dear, scene[c]());
                }
            }

            // Preview hides the shop to look at the scene; Back brings the shop back.
            m_game.Tap("btn_preview");
            WaitShown("preview_ui");
            Assert.False(m_game.Item("shop_ui").IsShown());
            m_game.Back();
            WaitShown("shop_ui");
            Assert.Equal("shop", m_game.MenuName);

            // The red puck with no cash: the popup says so and offers only OK.
            m_game.Tap("icon_pucks");
            m_game.Frames(1);
            WaitShown("items");
            m_game.Tap(Row("puck_red"));
            m_game.Tap("btn_item");
            WaitShown("confirm_ui");
            MenuItem confirm = m_game.Item("confirm_ui");
            Assert.Equal(BowlingShell.Text["TXT_NOMONEY"], confirm.children["message"].text);
            Assert.True(confirm.children["btn_ok"].visible);
            Assert.False(confirm.children["btn_yes"].visible);
            m_game.Tap("btn_ok");
            m_game.WaitFor(() => !confirm.visible, 60, "the popup to close");
            Assert.False(PersistentSettings.GetBool("puck_red"));
            Assert.Equal("puck_standard", PersistentSettings.GetString("selected_puck"));

            // Cash earned (as the games award it) buys it: price off, owned, equipped, payday.
            BowlingShell.AwardCash(150);
            m_game.Tap("btn_item");
            WaitShown("confirm_ui");
            Assert.Equal(BowlingShell.Text["TXT_PURCHASE_CONFIRM"], confirm.children["message"].text);
            Assert.Equal("$100", confirm.children["price"].text);
            Assert.False(confirm.children["btn_ok"].visible);
            m_game.Tap("btn_yes");
            m_game.WaitFor(() => !confirm.visible, 60, "the popup to close");
            Assert.Equal(50, PersistentSettings.GetInt("cash"));
            Assert.Equal("$50", m_game.Item("cash").text);
            Assert.True(PersistentSettings.GetBool("puck_red"));
            Assert.Equal("puck_red", PersistentSettings.GetString("selected_puck"));
            Assert.Equal(BowlingShell.Text["SHOP_SELECTED"], Row("puck_red").children["status"].text);
            Assert.Equal(BowlingShell.Text["BUTTON_EQUIP"], m_game.Item("btn_item").children["text"].text);
            Assert.True(InternalPersistentSettings.GetBool("ach_payday"));

            // Owned items equip without a popup, and cost nothing again.
            m_game.Tap(Row("puck_standard"));
            m_game.Tap("btn_item");
            Assert.False(confirm.visible);
            Assert.Equal("puck_standard", PersistentSettings.GetString("selected_puck"));
            m_game.Tap(Row("puck_red"));
            m_game.Tap("btn_item");
            Assert.False(confirm.visible);
            Assert.Equal("puck_red", PersistentSettings.GetString("selected_puck"));
            Assert.Equal(50, PersistentSettings.GetInt("cash"));

            // Leaving shows the equipped themes: the red puck, the standard table.
            m_game.Tap(Row("puck_gold"));
            Assert.Equal("Models/puck_gold", Texture(BowlingShell.PuckModel, "puck_texture"));
            m_game.Back();
            MainMenu();
            Assert.Equal("Models/puck_red", Texture(BowlingShell.PuckModel, "puck_texture"));
            Assert.Equal("Models/table_standard", Texture(BowlingShell.TableSurface, "table"));
        }

        // Job 13 =======================================================================

        [Fact]
        public void OptionsToggleSoundKeptInStorageAndResetAllClearsTheProgress()
        {
            MainMenu();
            BowlingShell.AwardCash(40);
            BowlingShell.AwardAchievement("x_marks_the_spot");
            PersistentSettings.SetBool("puck_red", true);
            PersistentSettings.SetString("selected_puck", "puck_red");
            PersistentSettings.Syncronize();

            m_game.Tap("btn_options");
            m_game.WaitForMenu("help_options");
            Assert.True(m_game.Item("calibrate").visible);
            Assert.Equal(BowlingShell.Text["MENU_ON"], m_game.Item("btn_sound").children["value"].text);

            m_game.Tap("btn_sound");
            Assert.False(PersistentSettings.GetBool("sound"));
            Assert.Equal(BowlingShell.Text["MENU_OFF"], m_game.Item("btn_sound").children["value"].text);
            // Kept across a restart: the start reads the settings back from storage.
            PersistentSettings.Initialize(BowlingShell.Instance());
            Assert.False(PersistentSettings.GetBool("sound"));
            m_game.Back();
            MainMenu();
            m_game.Tap("btn_options");
            m_game.WaitForMenu("help_options");
            Assert.Equal(BowlingShell.Text["MENU_OFF"], m_game.Item("btn_sound").children["value"].text);

            // Reset asks first; Back closes the question and nothing is lost.
            m_game.Tap("reset");
            WaitShown("reset_ui");
            m_game.Back();
            m_game.WaitFor(() => !m_game.Item("reset_ui").visible, 60, "the question to close");
            Assert.Equal("help_options", m_game.MenuName);
            Assert.True(PersistentSettings.GetBool("puck_red"));

            // Yes wipes cash, purchases and choices back to the first-run defaults; achievements
            // earned offline stay with the engine's own settings. Yes leaves the options.
            m_game.Tap("reset");
            WaitShown("reset_ui");
            m_game.Tap("btn_yes");
            MainMenu();
            PersistentSettings.Initialize(BowlingShell.Instance());
            Assert.Equal(0, PersistentSettings.GetInt("cash"));
            Assert.False(PersistentSettings.GetBool("puck_red"));
            Assert.Equal("puck_standard", PersistentSettings.GetString("selected_puck"));
            Assert.True(PersistentSettings.GetBool("sound"));
            Assert.True(PersistentSettings.GetBool("is_initialized"));
            Assert.Equal("Models/puck_standard", Texture(BowlingShell.PuckModel, "puck_texture"));
            Assert.True(InternalPersistentSettings.GetBool("ach_x_marks_the_spot"));

            // Back in, the options show the sound on again and no question.
            m_game.Tap("btn_options");
            m_game.WaitForMenu("help_options");
            Assert.Equal(BowlingShell.Text["MENU_ON"], m_game.Item("btn_sound").children["value"].text);
            Assert.False(m_game.Item("reset_ui").visible);
            m_game.Back();
            MainMenu();
        }

        // Job 14 =======================================================================

        [Fact]
        public void AchievementsAndLeaderboardsSayNoLiveWhenNobodySignsIn()
        {
            MainMenu();
            Assert.Empty(Gamer.SignedInGamers);

            // An award with nobody signed in is kept offline, in the engine's settings file.
            BowlingShell.AwardAchievement("hanger");
            InternalPersistentSettings.Initialize(BowlingShell.Instance());
            Assert.True(InternalPersistentSettings.GetBool("ach_hanger"));

            m_game.Tap("btn_achievements");
            m_game.WaitForMenu("achievements");
            Assert.True(m_game.Item("error").visible);
            Assert.Equal(string.Format(BowlingShell.Text["ACH_UNLOCKED"], 0, 0), m_game.Item("achievements").text);
            Assert.Equal(0, m_game.Item("scrollbox").children.Count);
            m_game.Tap("btn_back");
            MainMenu();

            // Each board answers at once with the "no LIVE" text, without waiting for the timeout.
            m_game.Tap("btn_leaderboards");
            m_game.WaitForMenu("leaderboards");
            MenuItem boards = m_game.Item("leaderboards");
            foreach (string name in new[] { "bowling", "shuffleboard", "challenge" })
            {
                MenuItem board = boards.children[name];
                Assert.True(board.children["error"].visible);
                Assert.Equal(BowlingShell.Text["ERROR_NOLIVE"], board.children["error"].text);
                Assert.False(board.children["spinner"].visible);
                Assert.Equal(1, board.children["scrollbox"].children.Count);
            }

            // The arrows cycle the boards: right brings in challenge, left goes back to bowling.
            m_game.Tap("btn_right");
            m_game.Frames(20);
            Assert.True(boards.children["challenge"].visible);
            Assert.Equal(0, boards.children["challenge"].x);
            m_game.Tap("btn_left");
            m_game.Frames(20);
            Assert.Equal(0, boards.children["bowling"].x);

            // A finger dragged a quarter of the screen to the left brings in the next board.
            m_game.Flick(420, 400, 60, 400, 12);
            m_game.Frames(20);
            Assert.True(boards.children["shuffleboard"].visible, "bowling x " + boards.children["bowling"].x);
            Assert.Equal(0, boards.children["shuffleboard"].x);
            m_game.Back();
            MainMenu();
        }

        // Job 15 =======================================================================

        [Fact]
        public void EarnedCashShowsTheToastAndTheAboutScreenShowsTheVersion()
        {
            MainMenu();
            int cash = PersistentSettings.GetInt("cash");
            MenuItem toast = m_game.Menus.toaster.Items["toaster"];
            Assert.False(toast.visible);

            BowlingShell.AwardCash(25);
            m_game.Frames(1);
            Assert.True(toast.visible);
            Assert.Equal("25", toast.children["value"].text);
            Assert.Equal(cash + 25, PersistentSettings.GetInt("cash"));
            // It slides away by itself after a second or so.
            m_game.WaitFor(() => !toast.visible, 90, "the toast to go");

            // The total is capped.
            BowlingShell.AwardCash(BowlingShell.MAX_CASH_AMOUNT);
            Assert.Equal(BowlingShell.MAX_CASH_AMOUNT, PersistentSettings.GetInt("cash"));

            m_game.Tap("btn_about");
            m_game.WaitForMenu("about");
            Assert.Equal(BowlingShell.Substitute(BowlingShell.Text["ABOUT_TEXT"], BowlingShell.ApplicationVersion), m_game.Item("text").text);
            Assert.Contains("1.3.0.0", m_game.Item("text").text);
            Assert.True(m_game.Item("logos").y > m_game.Item("text").getHeight());
            m_game.Back();
            MainMenu();
        }
    }
}
