/*
 * Drives the shop end to end through ShopHost. Each test opens the shop, sends commands such as
 * "click FREE", then checks three things: the hierarchy printed by Engine.Render, the services
 * resolved from the host's container, and the last window opened. xUnit builds a new ShopTests,
 * and so a new host, for each test. The statics the tests change (the requested rubric, the
 * superbox quest, the sandbox flag, the active scene, the health instance) live on between tests,
 * so tests in this assembly run one at a time. In the printed text, each depth adds two spaces of
 * indent, texts are quoted, sprite names sit in angle brackets and buttons in square brackets.
 * Inactive objects and childless empty texts are left out, so a line such as "selected" appears
 * only while its object is active.
 */
using System;
using System.Linq;
using Acme.Analytics;
using Acme.Cloud.DataService.Interfaces;
using Acme.Gui.Controllers;
using Acme.Market;
using Acme.Merchant;
using Advertising;
using DefaultNamespace.ModernShop;
using DefaultNamespace.ModernShop.Mail;
using Dublons.Signals;
using Example;
using Quests;
using Save;
using Survival.Controllers;
using Survival.Signals;
using Survival.Views.HintStatus;
using Survival.Windows;
using Survival.Windows.Panels;
using Things.Models;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The jobs of the shop, driven through the example's host as a player or the game drives them.
    /// </summary>
    public class ShopTests
    {
        /// <summary>
        /// A fresh host and container for every test; only static state carries over from earlier
        /// tests.
        /// </summary>
        private readonly ShopHost _host = new ShopHost();

        private string Screen => Engine.Render(_host.Canvas);

        /// <summary>
        /// By the container's Resolve, this is the last bound instance that fits T, or null when
        /// none fits.
        /// </summary>
        private T Get<T>() => _host.Container.Resolve<T>();

        private void Do(params string[] commands) => Array.ForEach(commands, _host.Command);

        /// <summary>
        /// Tabs are the children of the shop view's first child; rendering one tab keeps a check
        /// for "selected" from matching another tab.
        /// </summary>
        private string Tab(int index) => Engine.Render(Get<ModernShopView>().transform.GetChild(0).GetChild(index).gameObject);

        /// <summary>
        /// Tests cast this to the window type they expect, so a different window fails the test
        /// with a cast error.
        /// </summary>
        private object LastWindow => Get<WindowsController>().Opened.Last();

        [Fact]
        public void OpenShowsTabsAndTheLastRubric()
        {
            // The message is put in the mail before opening, which is why the fourth tab's counter
            // reads 1.
            Get<MailManager>().PutMessage(new MailMessage("Wood", 3));
            _host.Open();
            Assert.Equal(_host.Canvas.transform, Get<ModernShopView>().transform.parent);
            Assert.True(Get<PauseSettings>().Paused);
            Assert.Equal(4, Get<ModernShopView>().transform.GetChild(0).childCount);
            // line_bottom and selected print as bare names, and selected shows only because its
            // object is active, which is what marks the chosen tab.
            Assert.Contains("tab <rubric_best> [button]\n  name \"BEST\"\n  line_bottom\n  selected", Tab(0));
            Assert.Contains("red_mark", Tab(1));
            Assert.Contains("soon \"SOON\"", Tab(2));
            Assert.Contains("line_top\n  counter \"1\"", Tab(3));
            Assert.Contains("ModernShopSmallCellView width=401", Screen);
            Assert.Contains("ModernShopOneItemCellView width=816", Screen);
        }

        [Fact]
        public void OpenTakesAKnownRequestedRubricAndClearsAnyRequest()
        {
            _host.Open("Free");
            Assert.Contains("selected", Tab(1));
            Assert.Equal(string.Empty, ModernShopManager.NeedOpenRubric);
            // An unknown rubric name leaves the selection where the previous open put it, on tab
            // 1, and the request is still cleared.
            _host.Open("Nowhere");
            Assert.Contains("selected", Tab(1));
            Assert.Equal(string.Empty, ModernShopManager.NeedOpenRubric);
        }

        [Fact]
        public void ClickingATabSwitchesRubric()
        {
            var rubrics = Get<ModernShopData>().Rubrics;
            // These two lines move the last rubric to index 1 and push the others back, e.g. [A,
            // B, C] becomes [A, C, B, C], then [A, C, B].
            rubrics.Insert(1, rubrics.Last());
            rubrics.RemoveAt(rubrics.Count - 1);
            _host.Open();
            Do("click FREE");
            Assert.Contains("selected", Tab(1));
            Assert.DoesNotContain("selected", Tab(0));
            Assert.DoesNotContain("OFFER.DUBLONS_SMALL", Screen);
            Assert.Contains("OFFER.DUBLONS_VIDEO", Screen);
            // Clicking EVENTS must leave the printed screen unchanged, character for character.
            var before = Screen;
            Do("click EVENTS");
            Assert.Equal(before, Screen);
            // After the Free rubric has been visited once, reopening no longer puts the red mark
            // on tab 1.
            _host.Open();
            Assert.DoesNotContain("red_mark", Tab(1));
        }

        [Fact]
        public void RubricShowsItsOffersLineByLine()
        {
            _host.Open();
            // Rows sit three levels deep (six spaces) and print as "line". Splitting on them puts
            // the text before the first row at index 0 and one row at each later index.
            var lines = Screen.Split("      line\n");
            Assert.Contains("image <icon_dublon>\n          counter \"100\"\n          button [button]\n          price \"$0.99\"", lines[1]);
            Assert.Contains("maxhealth_image\n          button [button]\n          price \"15\"", lines[1]);
            Assert.Contains("image <iap_starter>", lines[2]);
            Assert.DoesNotContain("BIG_PACK", Screen);
            Assert.DoesNotContain("video", Screen);
            Do("click FREE");
            Assert.Contains("OFFER.DUBLONS_VIDEO\"\n          video", Screen);
            Assert.Contains("buttonName \"Watch\"\n          button [button]", Screen);
            Assert.Contains("alwaysOpen", Screen);
        }

        [Fact]
        public void RowsArePaddedToFourUnitsAndUnknownOffersSkipped()
        {
            _host.Open();
            var lines = Screen.Split("      line\n");
            // Pieces minus one counts mock cells per row: a row with one mock cell splits into two
            // pieces and gives 1, so the three rows hold 1, 0 and 2.
            Assert.Equal(new[] { 1, 0, 2 }, lines.Skip(1).Select(l => l.Split("ModernShopMockCellView").Length - 1));
            Assert.DoesNotContain("OLD_OFFER", Screen);
        }

        [Fact]
        public void AppwallIsLockedBelowLevelFour()
        {
            // Level 3 is below the level 4 that the locked appwall names in its description.
            Get<PlayerManager>().GetPlayerJson().Level = 3;
            _host.Open("Free");
            Assert.Contains("description \"From level 4\"", Screen);
            Assert.Contains("buttonName \"Locked\"\n          button [button, disabled]", Screen);
            // Engine.Click finds the disabled button but does not invoke it, so no analytics event
            // is logged.
            Do("click Locked");
            Assert.Empty(Get<AnalyticsManager>().Events);
        }

        [Fact]
        public void FreeSuperboxNeedsQuestNoSandboxAndAnotherScene()
        {
            _host.Open("Free");
            Assert.Contains("OFFER.SUPERBOX_FREE", Screen);
            // The quest, the sandbox flag and the scene are broken one at a time, each after the
            // previous one is restored, and the free superbox must vanish each time.
            QuestManager.IsNowSuperboxQuestActive = null;
            _host.Open("Free");
            Assert.DoesNotContain("OFFER.SUPERBOX_FREE", Screen);
            Assert.DoesNotContain("red_mark", Tab(1));
            QuestManager.IsNowSuperboxQuestActive = new Quest();
            SaveGameManager.SandboxEnabled = true;
            _host.Open("Free");
            Assert.DoesNotContain("OFFER.SUPERBOX_FREE", Screen);
            SaveGameManager.SandboxEnabled = false;
            SceneManager.SetActiveScene("Island", 3);
            _host.Open("Free");
            Assert.DoesNotContain("OFFER.SUPERBOX_FREE", Screen);
        }

        [Fact]
        public void MailRubricShowsMessagesOrEmptyText()
        {
            _host.Open("Mail");
            Assert.Contains("mail_empty \"NO MAIL\"", Screen);
            Get<MailManager>().PutMessage(new MailMessage("Wood", 3));
            _host.Open("Mail");
            Assert.Contains("mail_cell <icon_wood>\n        name \"Wood\"\n        amount \"3\"\n        take [button]", Screen);
            SceneManager.SetActiveScene("Menu", 0);
            _host.Open("Mail");
            Assert.DoesNotContain("take", Screen);
        }

        [Fact]
        public void TakingMailPutsItInTheBackpackOrBuffer()
        {
            var mail = Get<MailManager>();
            mail.PutMessage(new MailMessage("Wood", 3));
            mail.PutMessage(new MailMessage("Stone", 2));
            mail.PutMessage(new MailMessage("Axe", 1));
            _host.Open("Mail");
            // The click finds the text Wood, climbs to its mail cell and presses the take button,
            // which Engine.Click finds among an ancestor's active children.
            Do("click Wood");
            Assert.Equal("Wood", Get<AddItemGroup>().Backpack.Single().Item.Uid.Uid);
            Assert.DoesNotContain("Wood", Screen);
            Assert.Contains("counter \"2\"", Tab(3));
            // With no free cells, a one-cell item fails AddItemGroup's check (1 <= 0 is false) and
            // goes to the buffer.
            Get<AddItemGroup>().FreeCells = 0;
            Do("click Stone");
            Assert.Equal("Stone", Get<AddItemGroup>().Buffer.Single().Item.Uid.Uid);
            // Only the untouched Axe message is left, so a taken message is removed whether its
            // item went to the backpack or to the buffer.
            Assert.Equal("Axe", mail.GetMessages().Single().Item);
        }

        [Fact]
        public void PaidPurchaseGrantsRewardsOnceAndUnpaidOnlyStopsLoading()
        {
            _host.Open();
            var calls = 0;
            // Before Answer is set to Ok, the purchase goes unpaid: loading stops, the balance
            // stays at its starting 20 and nothing is mailed. The callback passed to the next Buy
            // does not run either.
            Do("click $4.99");
            _host.Shop.Buy("starter_pack", () => calls++);
            Assert.False(Get<global::Other.Loading>().Running);
            Assert.Equal(20, Get<DublonSignals>().Balance);
            Assert.Equal(0, Get<MailManager>().CountMessages());
            Get<MarketController>().Answer = Response.Ok;
            Do("click $0.99");
            Assert.Equal(0, calls);
            // Only this paid Buy runs its callback, taking calls from 0 to 1.
            _host.Shop.Buy("starter_pack", () => calls++);
            _host.Shop.Buy("dublons_small");
            Assert.Equal(1, calls);
            Assert.False(Get<global::Other.Loading>().Running);
            Assert.Equal(270, Get<DublonSignals>().Balance);
            Assert.Equal("Axe", Get<MailManager>().GetMessages().Single().Item);
            Assert.True(Get<AdvertiseShow>().Disabled);
            Assert.True(((PurchasePopupManager.PurchasePopupValue)LastWindow).IsCurrency);
        }

        [Fact]
        public void VideoOfferGrantsRewardsAfterYes()
        {
            _host.Open("Free");
            Do("click OFFER.DUBLONS_VIDEO");
            // The balance stays at 20 while the yes/no window is open and rises by 20, to 40, only
            // after yes; unlike a paid purchase, this leaves ads on.
            Assert.Equal("DublonsForVideo", ((YesNoPopupManager.Data)LastWindow).Uid);
            Assert.Equal(20, Get<DublonSignals>().Balance);
            Do("yes");
            Assert.Equal(40, Get<DublonSignals>().Balance);
            Assert.False(Get<AdvertiseShow>().Disabled);
        }

        [Fact]
        public void FreeDublonsStartTheCooldown()
        {
            _host.Open("Free");
            Do("click OFFER.FREE_DUBLONS");
            // Free dublons add 5 at once, 20 to 25, with no yes/no step.
            Assert.Equal(25, Get<DublonSignals>().Balance);
            Assert.IsType<Goods>(LastWindow);
            // The end time is stored in DateTime ticks (100 ns each); the range allows for the
            // time the test itself takes.
            var left = Get<IDataService>().GetLong("EndTimer.FreeDublons") - DateTime.Now.Ticks;
            Assert.InRange(left, TimeSpan.FromMinutes(29).Ticks, TimeSpan.FromMinutes(30).Ticks);
        }

        [Fact]
        public void TimerCellShowsTimeLeftThenTheFreeClaim()
        {
            _host.Open();
            var cell = Get<ModernShopView>().Create<ModernShopTimerCellView>(0);
            cell.MainSet(new ModernShopBaseCellView.Data { Items = Get<Items>().All, Quantity = { 5 } });
            // 3725 s is 1 h 2 min 5 s, printed as 01:02:05. The extra half second leaves room for
            // the time spent before the frame runs.
            Get<IDataService>().SetLong("EndTimer.FreeDublons", DateTime.Now.AddSeconds(3725.5).Ticks);
            Engine.Frame(1);
            Assert.Contains("timer \"01:02:05\"", Engine.Render(cell.gameObject));
            Assert.DoesNotContain("button", Engine.Render(cell.gameObject));
            // An end time one tick in the past counts as expired, so the FREE button replaces the
            // timer.
            Get<IDataService>().SetLong("EndTimer.FreeDublons", DateTime.Now.Ticks - 1);
            Engine.Frame(1);
            Assert.Contains("button [button]\n  price \"FREE\"", Engine.Render(cell.gameObject));
            Assert.DoesNotContain("timer", Engine.Render(cell.gameObject));
        }

        [Fact]
        public void AppwallCreditsItsDublons()
        {
            _host.Open("Free");
            Do("click Watch");
            // The appwall adds 30 dublons, 20 to 50, and logs exactly one analytics event.
            Assert.Equal(50, Get<DublonSignals>().Balance);
            Assert.Equal("ad.appwall.coins.get", Get<AnalyticsManager>().Events.Single());
        }

        [Fact]
        public void RandomResourcesMailTheDrawnPick()
        {
            Get<IAPsDataBase>().Items.Add(new IAPItem { Uid = "axe_video", Type = IAPsType.ResourcesFree, name_lang_key = "Offer.axe_video", Icon_id = "iap_axe", Rewards = { new Valuable { Product = new Product("Axe"), Amount = 1 } } });
            Get<ModernShopData>().Rubrics[1].Cells.Add(new ModernShopCell { Uid = "axe_video", Type = TypeModernShopCell.RandomSmall, Line = 1 });
            _host.Open("Free");
            Do("click OFFER.RESOURCES_VIDEO");
            Assert.Equal("ResourcesForVideo", ((YesNoPopupManager.Data)LastWindow).Uid);
            // Twenty rounds answer yes, reopen Free and click the offer again; the popup from the
            // last click stays unanswered.
            for (var i = 0; i < 20; i++)
            {
                Do("yes", "click FREE", "click OFFER.RESOURCES_VIDEO");
            }
            var picks = Get<MailManager>().GetMessages();
            // Each pick holds 1 to 10 Wood or 1 to 8 of the other item. Two distinct items and
            // more than two distinct quantities show that the draw varies.
            Assert.All(picks, x => Assert.InRange(x.Quantity, 1, x.Item == "Wood" ? 10 : 8));
            Assert.Equal(2, picks.Select(x => x.Item).Distinct().Count());
            Assert.True(picks.Select(x => x.Quantity).Distinct().Count() > 2);
        }

        [Fact]
        public void SuperboxOffersOpenTheSuperboxWindow()
        {
            _host.Open();
            Do("click OFFER.SUPERBOX");
            Assert.Equal(SuperboxManager.TypeSuperbox.Ordinary, ((SuperboxManager.SuperboxWindowValue)LastWindow).Type);
            Do("click FREE", "click OFFER.SUPERBOX_FREE");
            Assert.Equal(SuperboxManager.TypeSuperbox.Go, ((SuperboxManager.SuperboxWindowValue)LastWindow).Type);
        }

        [Fact]
        public void SubscriptionDisablesAdsOnlyWhenPaid()
        {
            _host.Open();
            // Unpaid by default, the subscription leaves ads on; once the subscription manager
            // answers Ok, the same click turns them off.
            Do("click $2.99");
            Assert.False(Get<AdvertiseShow>().Disabled);
            Get<SubscriptionManager>().Answer = Response.Ok;
            Do("click $2.99");
            Assert.True(Get<AdvertiseShow>().Disabled);
        }

        [Fact]
        public void HealthIsBoughtForFifteenDublons()
        {
            _host.Open();
            Do("click 15");
            Assert.Equal("HealthForDublons", ((YesNoPopupManager.Data)LastWindow).Uid);
            // Yes spends 15 of the 20 dublons, leaving 5, and restores health to its maximum.
            Do("yes");
            Assert.Equal(5, Get<DublonSignals>().Balance);
            Assert.True(HealthManager.instence.isHPMax());
            HealthManager.instence.Health = 1;
            // A second try with only 5 dublons, fewer than 15, leaves health at 1.
            Do("click 15", "yes");
            Assert.Equal(1, HealthManager.instence.Health);
        }

        [Fact]
        public void AddItemsCreditsDublonsAndMailsTheRest()
        {
            _host.Open();
            var exchange = new ItemsExchange();
            exchange.Put("Dublon", 7);
            exchange.Put("Wood", 4);
            // Dublons among the items are credited directly (20 + 7 = 27), while Wood goes to the
            // mail, which the mail tab counts as 1.
            _host.Shop.AddItems(exchange);
            Assert.Equal(27, Get<DublonSignals>().Balance);
            Assert.Equal("Wood", Get<MailManager>().GetMessages().Single().Item);
            Assert.Contains("counter \"1\"", Tab(3));
        }

        [Fact]
        public void RewardsAndCostOfAnOffer()
        {
            var rewards = _host.Shop.GetRewards("wood_pack");
            // Each reward prints as item uid and quantity; an unknown uid gives an empty list, not
            // null.
            Assert.Equal(new[] { "Wood 20", "Stone 10" }, rewards.Select(x => x.Item.Uid.Uid + " " + x.Quantity));
            Assert.Equal("$1.99", _host.Shop.GetCost("wood_pack"));
            Assert.Empty(_host.Shop.GetRewards("nothing"));
        }

        [Fact]
        public void AnotherWindowsRowsGetTheRubricsOffers()
        {
            _host.Open();
            var rows = new[] { new GameObject("row") };
            // The second width, 140, is what the small cells in the given rows take.
            _host.Shop.SetWidthCells(300, 140);
            _host.Shop.OpenRubricWithPurchases(0, rows);
            Assert.Contains("ModernShopSmallCellView width=140", Engine.Render(rows[0]));
            Assert.Equal(4, rows[0].transform.childCount);
        }

        [Fact]
        public void CloseHidesTheShopAndResumes()
        {
            _host.Open();
            Get<global::Other.Loading>().Run();
            Do("close");
            // The listener is invoked directly because Engine.Click cannot reach the shop once it
            // is inactive and off the canvas. After closing, pressing the tab selects nothing.
            Get<ModernShopView>().transform.GetChild(0).GetChild(1).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            // Tab still renders, since Render checks only each object's own active flag and not
            // its parents'.
            Assert.DoesNotContain("selected", Tab(1));
            Assert.Null(Get<ModernShopView>().transform.parent);
            Assert.False(Get<ModernShopView>().gameObject.activeSelf);
            Assert.False(Get<PauseSettings>().Paused);
            Assert.False(Get<global::Other.Loading>().Running);
        }

        [Fact]
        public void ScrollingClosesTheHint()
        {
            _host.Open();
            Do("scroll");
            Assert.False(Get<HintStatusManager>().Open);
        }
    }
}
