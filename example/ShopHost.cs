/*
 * Builds everything the shop manager needs inside one container, then lets the container create
 * the manager. The constructor sets some process-wide statics, fills the item, offer and goods
 * catalogs, binds the texts and services, loads the rubric layout from ModernShopData.json, and
 * creates and injects the view before the manager. Open must follow construction: it attaches the
 * shop under Canvas and subscribes it. Command then turns each typed line into a click, a "yes"
 * answer to the newest yes/no popup, a half-way scroll or a close, which reverses Open.
 */
using System;
using System.IO;
using System.Linq;
using Acme.Analytics;
using Acme.Cloud.DataService;
using Acme.Gui;
using Acme.Gui.Controllers;
using Acme.Gui.Modules.Localization;
using Acme.Localization.Controllers;
using Acme.Market;
using Advertising;
using Advertising.Controllers;
using DefaultNamespace.ModernShop;
using DefaultNamespace.ModernShop.Mail;
using DefaultNamespace.ModernShop.Other;
using Dublons.Signals;
using Quests;
using Save;
using Survival.Controllers;
using Survival.Signals;
using Survival.Views.HintStatus;
using Survival.Windows;
using Things.Models;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zenject;

namespace Example
{
    /// <summary>
    /// The game's part around the shop: its bindings, catalog and state, the shop built as the
    /// game builds it, and the player's typed commands.
    /// </summary>
    public class ShopHost
    {
        /// <summary>
        /// Every instance below is bound here, and the view and the shop manager take their
        /// dependencies from it.
        /// </summary>
        public readonly DiContainer Container = new DiContainer();
        /// <summary>
        /// The root that the shop is attached under, that Program renders after each command and
        /// that clicks are searched in.
        /// </summary>
        public readonly GameObject Canvas = new GameObject("canvas");
        public readonly ModernShopManager Shop;

        /// <summary>
        /// Kept so Offer adds to the same catalog instances that are bound in the container.
        /// </summary>
        private readonly IAPsDataBase _iaps;
        private readonly GoodsDataBase _goods;

        public ShopHost()
        {
            // These statics are shared by the whole process, so they are set before anything is
            // built. The "superbox" quest counts as a superbox quest under way, and
            // FreeRubricClicked starts false, so the Free rubric's red mark is not held hidden.
            SceneManager.SetActiveScene("Game", 1);
            QuestManager.IsNowSuperboxQuestActive = new Quest { Uid = "superbox" };
            SaveGameManager.SandboxEnabled = false;
            RedMarkerForModernShopManager.FreeRubricClicked = false;
            UIHudInterface.Width = 1920;
            HealthManager.instence = new HealthManager(40, 100);

            var items = Container.BindInstance(new Items());
            // Each item's icon is "icon_" plus its lower-cased uid, so "Axe" gets "icon_axe".
            foreach (var uid in new[] { "Dublon", "Wood", "Stone", "Axe" })
            {
                items.All.Add(new Item(uid, "icon_" + uid.ToLower()));
            }
            _iaps = Container.BindInstance(new IAPsDataBase());
            _goods = Container.BindInstance(new GoodsDataBase());
            // Each offer goes into both catalogs under the same uid. With the market's GetPrice,
            // 0.99 is shown as "$0.99". Offers with no rewards, such as no_ads, get an empty
            // reward list.
            Offer("dublons_small", IAPsType.Purchase, "iap_dublons", 0.99f, ("Dublon", 100));
            Offer("wood_pack", IAPsType.Purchase, "iap_wood", 1.99f, ("Wood", 20), ("Stone", 10));
            Offer("random_simple_resources", IAPsType.Purchase, "max_health", 0, ("Wood", 5), ("Stone", 5));
            Offer("starter_pack", IAPsType.Purchase, "iap_starter", 4.99f, ("Axe", 1), ("Dublon", 50));
            Offer("no_ads", IAPsType.Subscription, "iap_no_ads", 2.99f);
            Offer("big_pack", IAPsType.Purchase, "iap_big", 9.99f, ("Dublon", 1000));
            Offer("superbox", IAPsType.SuperBox, "iap_superbox", 0);
            Offer("dublons_video", IAPsType.Video, "iap_video", 0, ("Dublon", 20));
            Offer("resources_video", IAPsType.ResourcesFree, "iap_resources", 0, ("Wood", 10), ("Stone", 8));
            Offer("free_dublons", IAPsType.DublonsFree, "iap_free", 0, ("Dublon", 5));
            Offer("appwall", IAPsType.Appwall, "iap_appwall", 0);
            Offer("superbox_free", IAPsType.SuperBox, "iap_superbox_free", 0);

            // The table has no Offer.* keys. LocalizationManager.Get returns the key itself for a
            // missing key, so an offer name looked up by its name_lang_key stays, for example,
            // "Offer.wood_pack".
            var texts = Container.BindInstance(new LocalizationTable
            {
                ["Rubric.Best"] = "Best", ["Rubric.Free"] = "Free", ["Rubric.Events"] = "Events",
                ["Rubric.Mail"] = "Mail", ["Rubric.Soon"] = "Soon", ["Mail.Empty"] = "No mail",
                ["Bank.Iap.Free"] = "Free", ["Bank.Iap.VideoButton"] = "Watch", ["AppWall.Button"] = "Locked",
                ["AppWall.BlockLevel"] = "From level 4", ["Wood.Name"] = "Wood", ["Stone.Name"] = "Stone", ["Axe.Name"] = "Axe"
            });
            Container.BindInstance(new LocalizationManager(texts));
            // Gets the same goods catalog that Offer fills, so its prices and rewards match the
            // offers.
            Container.BindInstance(new MarketController(_goods));
            Container.BindInstance(new SubscriptionManager());
            Container.BindInstance(new MailManager());
            Container.BindInstance(new AdvertiseShow());
            Container.BindInstance(new global::Other.Loading());
            Container.BindInstance(new AddPurchasedItems());
            Container.BindInstance(new WindowsController());
            Container.BindInstance(new AddItemGroup(2));
            Container.BindInstance(new BackpackExtender());
            Container.BindInstance(new MemoryDataService());
            // The appwall reports 30 dublons as its reward.
            Container.BindInstance(new AdvertiseManager(new AdSDKController { AppwallDublons = 30 }));
            Container.BindInstance(new PlayerManager(5));
            // The wallet starts at 20 dublons, so a spend of 30 goes to its onFail path.
            Container.BindInstance(new DublonSignals(20));
            Container.BindInstance(new PauseSettings());
            Container.BindInstance(new AnalyticsManager());
            Container.BindInstance(new HintStatusManager());
            Container.Instantiate<ModernShopManager.Transitions>();

            // The layout file has to sit beside the executable. If it is missing, File.ReadAllText
            // throws and no shop is built.
            var json = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ModernShopData.json"));
            Container.BindInstance(JsonUtility.FromJson<ModernShopData>(json));
            // The view is bound first and then injected, so fields such as its container are
            // filled before the manager that uses the view is created.
            var view = Container.BindInstance(new GameObject("ModernShopView").AddComponent<ModernShopView>());
            Container.InjectGameObject(view.gameObject);
            // Created last, once every dependency above is bound.
            Shop = Container.Instantiate<ModernShopManager>();
        }

        /// <summary>
        /// What the game does to open the shop, asking for a rubric when one is given.
        /// </summary>
        public void Open(string rubric = null)
        {
            // The requested rubric, or null for none, is in place before the shop is attached and
            // starts listening.
            ModernShopManager.NeedOpenRubric = rubric;
            Shop.Attach(Canvas.transform);
            Shop.Listen();
        }

        /// <summary>
        /// One typed command, delivered as the engine's input would deliver it.
        /// </summary>
        public void Command(string command)
        {
            var windows = Container.Resolve<WindowsController>();
            // The newest open YesNoPopupManager.Data is the question that "yes" answers. It is
            // null when no such popup is open.
            var question = windows.Opened.OfType<YesNoPopupManager.Data>().LastOrDefault();
            if (command.StartsWith("click "))
            {
                // Substring(6) drops "click ", so "click Free" looks for "Free".
                if (!Engine.Click(Canvas, command.Substring(6)))
                {
                    Console.WriteLine("nothing clickable shows " + command.Substring(6));
                }
            }
            else if (command == "yes")
            {
                // The popup leaves the opened list before its OnYes runs. With no question,
                // Remove(null) finds nothing and ?. skips OnYes.
                windows.Opened.Remove(question);
                question?.OnYes();
            }
            else if (command == "scroll")
            {
                // Moves the first scroll area under the canvas to the left edge and half way down.
                Canvas.GetComponentInChildren<ScrollRect>().normalizedPosition = new Vector2(0, 0.5f);
            }
            else if (command == "close")
            {
                // Stops listening before detaching, which is the reverse of the order used in
                // Open.
                Shop.Unlisten();
                Shop.Detach();
            }
            else
            {
                Console.WriteLine("commands: click TEXT, yes, scroll, close");
            }
        }

        private void Offer(string uid, IAPsType type, string icon, float price, params (string Item, int Amount)[] rewards)
        {
            // Each (item, amount) pair becomes one Valuable; for example ("Wood", 20), ("Stone",
            // 10) gives two. The IAP entry gets a list built from the array, while the goods entry
            // keeps the array itself.
            var reward = rewards.Select(x => new Valuable { Product = new Product(x.Item), Amount = x.Amount }).ToArray();
            _iaps.Items.Add(new IAPItem { Uid = uid, Type = type, name_lang_key = "Offer." + uid, Icon_id = icon, Rewards = reward.ToList() });
            _goods.All.Add(new Goods(uid, price, true, reward));
        }
    }
}
