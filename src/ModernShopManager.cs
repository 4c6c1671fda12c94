/*
 * Runs the in-game shop panel. It builds rubric buttons and rows of cells from ModernShopData,
 * fills each cell from the IAP database and localization, and routes cell clicks by IAP type to
 * market purchases, rewarded videos, free dublons, the app wall, superbox windows or
 * subscriptions. Listen must run first, because it sets _types, the mail and free indexes and the
 * cell widths that OpenRubric and the click handlers read. Purchases, videos and free dublons end
 * in OnBuyComplete, which adds dublons through dublon signals and sends every other reward item to
 * the mail rubric as messages; OnMailTakeClick later moves those messages into the backpack. The
 * static instence points at the last constructed manager, and the static NeedOpenRubric lets other
 * code choose the rubric shown on the next Listen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acme.Analytics;
using Acme.Gui;
using Acme.Gui.Interfaces;
using Acme.Localization.Controllers;
using Acme.Market;
using DefaultNamespace.ModernShop.Mail;
using Dublons.Signals;
using Quests;
using Save;
using Containers.Models;
using ModernShop.Cells;
using Survival.Controllers;
using Things.Models;
using UnityEngine;
using Item = Things.Models.Item;
using TimeUtil = Acme.Utils.TimeUtil;
using UnityEngine.SceneManagement;
using Survival.Signals;
using Acme.Gui.Signals;
using Advertising;
using Advertising.Controllers;
using Acme.Merchant;
using Survival.Controllers.InventoryObserver;
using Survival.Interfaces;
using Survival.Views.HintStatus;
using Survival.Windows;
using Survival.Windows.Panels;
using Zenject;
using Data = Survival.Windows.PurchasePopupManager.PurchasePopupValue;

namespace DefaultNamespace.ModernShop
{
    /// <summary>
    /// Serves as both a bank and a panel: Attach fires the pause setting with true, and Detach
    /// fires it with false after removing the view.
    /// </summary>
    public class ModernShopManager : IBank, IPanel
    {
        /// <summary>
        /// Holds the goods of the rewarded video now playing, because the video callbacks take no
        /// arguments; OnVideoOk sets it and Complete reads it.
        /// </summary>
        private Goods _goods;
        
        /// <summary>
        /// Set to this manager in the constructor, so it refers to the most recently constructed
        /// instance.
        /// </summary>
        public static ModernShopManager instence;      
        public static bool IsShopMarked;      
        /// <summary>
        /// Uid of a rubric to open on the next Listen; SetNeedRubric consumes it and resets it to
        /// empty whether or not the uid was found.
        /// </summary>
        public static string NeedOpenRubric;
        
        private readonly ModernShopView _view;
        private readonly ModernShopData _data;
        private readonly LocalizationManager _localization;
        private readonly IAPsDataBase _iaPsData;
        private readonly Items _itemsData;
        private readonly MarketController _market;
        private readonly MailManager _mailManager;
        private readonly AdvertiseShow _advertise;
        private readonly global::Other.Loading _loading;
        private readonly AddPurchasedItems _addPurchasedItems;
        private readonly Transitions _transitions;
        private readonly AddItemGroup _addItemGroup;
        private readonly DefaultNamespace.ModernShop.Other.BackpackExtender _backpackExtender;
        private readonly DublonSignals _dublonSignals;
        private readonly PauseSettings _pause;
        private readonly AnalyticsManager _analytics;
        private readonly Acme.Cloud.DataService.Interfaces.IDataService _dataService;
        private readonly AdvertiseManager _advertiseManager;
        private readonly SubscriptionManager _subscriptionManager;
        private readonly PlayerManager _player;
        /// <summary>
        /// Copy of every goods entry taken at construction; OnCellClick looks goods up here by
        /// market uid.
        /// </summary>
        public readonly List<Goods> _myGoods = new List<Goods>();
        
        /// <summary>
        /// Data index, not button index, of the rubric to open; it is kept across Listen calls, so
        /// the shop reopens on the rubric last shown.
        /// </summary>
        private int _lastOpenRubric;
        /// <summary>
        /// Data indexes of the mail rubric and of the rubric named "Free"; -1 means no such rubric
        /// was created.
        /// </summary>
        private int _indexMailButton = -1;
        private int _indexFreeButton = -1;
        
        /// <summary>
        /// Filled by ScoreWidthCells or SetWidthCells; a big cell is as wide as two small cells
        /// plus a 14-unit gap.
        /// </summary>
        private float _smallCellWidth;
        private float _bigCellWidth;
        
        /// <summary>
        /// Rubric types in data order, indexed in step with the rubric names and icons, ShopInCraft
        /// entries included.
        /// </summary>
        private List<TypeModernShopRubric> _types;
        /// <summary>
        /// IAP of the last clicked cell; OnBuyComplete uses its icon for the result popup and falls
        /// back to a default icon when it is null.
        /// </summary>
        public Acme.Market.IAPItem _lastIap;
        /// <summary>
        /// Random reward drawn for each uid by GenerateRandomThing; each new draw replaces the
        /// earlier one for the same uid.
        /// </summary>
        private readonly Dictionary<string, ModernShopView.Thing> _things = new Dictionary<string, ModernShopView.Thing>();
        private Action _succesfulBuy;

        public ModernShopManager(ModernShopView view, ModernShopData data, LocalizationManager localization, IAPsDataBase iaPsData,
            Items itemsData, MarketController market,
            MailManager mailManager, AdvertiseShow advertise, global::Other.Loading loading, AddPurchasedItems addPurchasedItems,
            Transitions transitions, AddItemGroup addItemGroup, GoodsDataBase goods, Other.BackpackExtender backpackExtender, 
            Acme.Cloud.DataService.Interfaces.IDataService dataService, AdvertiseManager advertiseManager, SubscriptionManager subscriptionManager,
            PlayerManager player, DublonSignals dublonSignals, PauseSettings pause, AnalyticsManager analytics)
        {
            _view = view;
            _data = data;
            _localization = localization;
            _iaPsData = iaPsData;
            _itemsData = itemsData;
            _market = market;
            
            _mailManager = mailManager;
            _advertise = advertise;
            _loading = loading;
            _addPurchasedItems = addPurchasedItems;
            _transitions = transitions;
            _addItemGroup = addItemGroup;
            _backpackExtender = backpackExtender;
            _dublonSignals = dublonSignals;
            _pause = pause;
            _analytics = analytics;
            _dataService = dataService;
            _advertiseManager = advertiseManager;
            _subscriptionManager = subscriptionManager;
            _player = player;
            
            // Builds a new list from the goods database, replacing the empty list from the field
            // initializer.
            _myGoods = goods.All.ToList();
            // The static instance is published only after every dependency is assigned.
            instence = this;
        }

        public string Uid => "RegularIAPs";
        
        public void Attach(Transform parent)
        {
            _view.Attach(parent);
            _pause.Fire(true);
        }
        
        public void Detach()
        {
            _view.Detach();
            // Stops the loading indicator that a pending purchase may have started, so it does not
            // stay up after the panel closes.
            _loading.Stop();
            _pause.Fire(false);
        }

        #region Public

        /// <summary>
        /// Order matters: CreateRubrics fills _types and the mail and free indexes that
        /// SetMailCounter, the name filter and OpenRubric read, and the widths must exist before
        /// OpenRubric builds cells. The names handed to the view leave out ShopInCraft rubrics so
        /// they line up with the buttons that were created.
        /// </summary>
        public void Listen()
        {
            CreateRubrics();
            SetMailCounter();
            ScoreWidthCells();
            _view.Listen(OnRubricClick, _data.GetRubricNames().Where((x, i) => _types[i] != TypeModernShopRubric.ShopInCraft).ToList());
            SetNeedRubric();
            OpenRubric(_lastOpenRubric);
        }

        private void ScoreWidthCells()
        {
            // Splits the HUD width, minus 250 and 38 units, between two big cells; e.g. a width of
            // 1920 gives (1920 - 288) / 2 = 816 for a big cell and (816 - 14) / 2 = 401 for a
            // small one, and 2 × 401 + 14 = 816.
            _bigCellWidth = (UIHudInterface.Width - 250 - 38) / 2;
            _smallCellWidth = (_bigCellWidth - 14) / 2;
        }

        /// <summary>
        /// Replaces the computed widths; a later Listen recomputes them through ScoreWidthCells.
        /// </summary>
        public void SetWidthCells(float big, float small)
        {
            _bigCellWidth = big;
            _smallCellWidth = small;
        }

        private void SetNeedRubric()
        {
            // A uid that is not found (-1) leaves the last rubric unchanged, but the request is
            // still cleared.
            if (!string.IsNullOrEmpty(NeedOpenRubric))
            {
                var index = _data.GetRubricPosition(NeedOpenRubric);
                if (index != -1)
                {
                    _lastOpenRubric = index;
                }
                NeedOpenRubric = string.Empty;
            }
        }

        private void OnRubricClick(string uid)
        {
            // Maps the clicked button's uid back to its data index, which OpenRubric and the
            // stored indexes use.
            var index = _data.GetRubricPosition(uid);
            OpenRubric(index);
        }

        private void OpenRubric(int index)
        {
            // Soon rubrics are shown but do nothing when opened, so the current rubric and its
            // cells stay.
            if (_types[index] == TypeModernShopRubric.Soon)
            {
                return;
            }

            // Opening the free rubric sets a static flag, so the red mark also stays off when
            // SetRubricImprovements runs on later rubric builds.
            if (index == _indexFreeButton)
            {
                RedMarkerForModernShopManager.FreeRubricClicked = true;
                _view.SetRedMarkOnRubric(ButtonIndex(index), false);
            }
            _lastOpenRubric = index;
            // The view is addressed by button index, which skips ShopInCraft rubrics, while the
            // data keeps using the data index.
            _view.SelectRubric(ButtonIndex(index));
            // Old cells are destroyed before either kind of rubric fills the view.
            _view.DestroyCells();
            if (index == _indexMailButton)
            {
                OpenMailRubric();
            }
            else
            {
                OpenRubricWithPurchases(index);
            }
        }

        private void OpenMailRubric()
        {
            Debug.Log("this is SPARTA");
            
            _view.DestroyLines();
            
            // Each mail cell is given its list position i, which OnMailTakeClick uses to find the
            // message again.
            var messages = _mailManager.GetMessages();
            if (_mailManager.CountMessages() == 0)
            {
                _view.CreateEmptyMailCell(_localization.Get("Mail", "Empty").ToUpper());
                
            }
            else
            {
                for (var i = 0; i < _mailManager.CountMessages(); i++)
                {
                    var item = _itemsData.Get(messages[i].Item);
                    var name = _localization.Get(messages[i].Item, "Name");
                    var inGame = SceneManager.GetActiveScene().name == "Game";
                    _view.CreateMailCell(item, messages[i].Quantity, name, OnMailTakeClick, i, inGame);
                }
            }
        }

        /// <summary>
        /// Fires the item-group signal to put the message's item and quantity into the Backpack
        /// container, tagged "from_mail". Two callbacks go with it: OnSpaceEnough removes the
        /// message and rebuilds the mail cells and counter, so the remaining cells are renumbered
        /// after the removal; BufferedAction only removes the message.
        /// </summary>
        public void OnMailTakeClick(int index)
        {
            Debug.Log("Get mail " + index);
            var message = _mailManager.GetMessages()[index];
            var data = new global::Survival.Controllers.InventoryObserver.Data()
            {
                Cells = new Cell[1]
            };
            data.Cells[0] = new Cell();
            data.Cells[0].Set(_itemsData.Get(message.Item), message.Quantity, 0);
            data.ContainerId = "Backpack";
            data.Placement = "from_mail";

            data.OnSpaceEnough = () =>
            {
                _mailManager.RemoveMessage(index);
                _view.DestroyCells();
                SetMailCounter();
                OpenMailRubric();
            };
            data.BufferedAction = () =>
            {
                _mailManager.RemoveMessage(index);
            };
            _addItemGroup.Fire(data);
        }

        /// <summary>
        /// Builds one row per line, taking the line count from data or using the line objects the
        /// caller passes in. Each row counts its room in small-cell units, a small cell taking 1
        /// and a wide cell 2, and is padded with mock cells up to 4.
        /// </summary>
        public void OpenRubricWithPurchases(int index, GameObject[] lines = null)
        {
            int amountLines;
            if (lines == null)
            {
                amountLines = _data.GetAmountLinesInRubric(index);
                _view.CreateLines(amountLines);
            }
            else
            {
                amountLines = lines.Length;
                _view.RecieveLines(lines);
            }

            for (var i = 0; i < amountLines; i++)
            {
                var amountCellInThisRow = 0;
                var cellsData = _data.GetCells(index, i);
                for (var j = 0; j < cellsData.Count; j++)
                {
                    // Cells whose uid is missing from the IAP database are logged and skipped, and
                    // they take no room in the row.
                    var iap = _iaPsData.Get(cellsData[j].Uid);
                    if (iap == null)
                    {
                        Debug.LogError("не найден uid покупки таблицы Iapdatabase " + cellsData[j].Uid);
                        continue;
                    }

                    var typeModernCell = cellsData[j].Type;
                    // The free superbox is shown only while a superbox quest is active and sandbox
                    // mode is off, and never in the scene with build index 3.
                    if (typeModernCell == TypeModernShopCell.SuperBoxFree 
                        && (QuestManager.IsNowSuperboxQuestActive == null || SaveGameManager.SandboxEnabled))
                    {
                        continue;
                    }
                    if (SceneManager.GetActiveScene().buildIndex == 3 && typeModernCell == TypeModernShopCell.SuperBoxFree)
                    {
                        continue;
                    }

                    // Timer cells are not built in this loop and take no room.
                    if (typeModernCell == TypeModernShopCell.Timer)
                    {
                        continue;
                    }

                    // Reward items and amounts are kept in two lists with matching positions, so
                    // the k-th amount belongs to the k-th item.
                    List<Item> items = new List<Item>();
                    List<int> quantity = new List<int>();
                    for (int k = 0; k < iap.Rewards.Count; k++)
                    {
                        items.Add(_itemsData.Get(iap.Rewards[k].Product.Uid));
                        quantity.Add(iap.Rewards[k].Amount);
                    }

                    var name = _localization.Get(iap.name_lang_key).ToUpper();
                    // An IAP with no text gets an empty description instead of a localization
                    // lookup.
                    var description = string.IsNullOrEmpty(iap.Text) ? string.Empty : _localization.Get(iap.Text);
                    var forVideo = iap.Type == IAPsType.Video;
                    var ribbon = cellsData[j].Ribbon;
                    var icon = iap.Icon_id;

                    // Matched by uid before the type switch, so this offer is always a small cell
                    // whatever type the data gives it; its price "15" matches the 15 passed to
                    // DublonSubtract in OnCellClick, and it is never marked as a video offer.
                    if (cellsData[j].Uid.Equals("random_simple_resources"))
                    {
                        // This picks the random item stored under the offer's uid. A later
                        // ResourcesFree click on that uid grants what was picked on its last draw.
                        GenerateRandomThing(iap.Uid, items, quantity);
                        _view.Create<ModernShopSmallCellView>(i).MainSet(new ModernShopBaseCellView.Data()
                        {
                            Name = name,
                            Description = description,
                            Icon = icon,
                            ForVideo = false,
                            Width = _smallCellWidth,
                            Price = "15"
                        }).Listen(OnCellClick, iap.Uid);
                        amountCellInThisRow++;
                        continue;
                    }

                    switch (typeModernCell)
                    {
                        case TypeModernShopCell.Small:
                            // Takes the first reward's icon, so the IAP needs at least one reward.
                            _view.Create<ModernShopSmallCellView>(i).MainSet(new ModernShopBaseCellView.Data()
                            {
                                Name = name,
                                Description = description,
                                Icon = items[0].Icon,
                                Quantity = quantity,
                                Price = GetPrice(iap),
                                ForVideo = forVideo,
                                Width = _smallCellWidth
                            }).Listen(OnCellClick, iap.Uid);
                            amountCellInThisRow += 1;
                            break;
                        case TypeModernShopCell.Big:
                            break;
                        case TypeModernShopCell.OneItem:
                            _view.Create<ModernShopOneItemCellView>(i).MainSet(new ModernShopBaseCellView.Data()
                            {
                                Name = name,
                                Description = description,
                                Price = GetPrice(iap),
                                Icon = icon,
                                Width = _bigCellWidth
                            }).Listen(OnCellClick, iap.Uid);
                            amountCellInThisRow += 2;
                            break;
                        case TypeModernShopCell.Timer:
                            _view.Create<ModernShopTimerCellView>(i).MainSet(new ModernShopBaseCellView.Data()
                            {
                                Name = name,
                                Description = description,
                                Items = items,
                                Quantity =quantity,
                                Width = _smallCellWidth
                            }).Listen(OnCellClick, iap.Uid);
                            _view.DeactivateLast();
                            amountCellInThisRow++;
                            break;
                        case TypeModernShopCell.Appwall:
                            // The app wall unlocks at player level 4, the same limit OnCellClick
                            // checks; below that level the cell gets locked text and a different
                            // button name, and Enabled is left unset.
                            var cell = _view.Create<ModernShopAppwallCellView>(i);
                            if (_player.GetPlayerJson().Level >= 4)
                            {
                                var buttonName = _localization.Get("Bank.Iap", "VideoButton");
                                cell.MainSet(new ModernShopBaseCellView.Data()
                                {
                                    Name = name,
                                    Description = description,
                                    Icon = icon,
                                    Width = _bigCellWidth,
                                    ButtonName = buttonName,
                                    Enabled = true
                                }).Listen(OnCellClick, iap.Uid);
                            }
                            else
                            {
                                var buttonName = _localization.Get("AppWall", "Button");
                                description = _localization.Get("AppWall", "BlockLevel");
                                cell.MainSet(new ModernShopBaseCellView.Data()
                                {
                                    Name = name,
                                    Description = description,
                                    Icon = icon,
                                    Width = _bigCellWidth,
                                    ButtonName = buttonName,
                                }).Listen(OnCellClick, iap.Uid);
                            }
                            
                            amountCellInThisRow += 2;
                            break;
                        case TypeModernShopCell.RandomSmall:
                            // Like the offer above, a new reward is drawn every time the rubric is
                            // built, and the cell is shown as a video offer.
                            GenerateRandomThing(iap.Uid, items, quantity);
                            _view.Create<ModernShopSmallCellView>(i).MainSet(new ModernShopBaseCellView.Data()
                            {
                                Name = name,
                                Description = description,
                                Icon = icon,
                                ForVideo = true,
                                Width = _smallCellWidth
                            }).Listen(OnCellClick, iap.Uid);
                            amountCellInThisRow++;
                            break;
                        case TypeModernShopCell.SuperBox:
                            _view.Create<ModerShopSuperBoxCellView>(i).MainSet(new ModernShopBaseCellView.Data()
                            {
                                Name = name,
                                Description = description,
                                Icon = icon,
                                Width = _bigCellWidth
                            }).Listen(OnCellClick, iap.Uid);
                            amountCellInThisRow += 2;
                            break;
                        case TypeModernShopCell.SuperBoxFree:
                            // Clicks on the free superbox go to OnFreeSuperboxClick instead of the
                            // purchase path.
                            _view.Create<ModerShopSuperBoxCellView>(i).MainSet(new ModernShopBaseCellView.Data()
                            {
                                Name = name,
                                Description = description,
                                Icon = icon,
                                IsAlwaysOpen = true,
                                Width = _bigCellWidth
                            }).Listen(OnFreeSuperboxClick, iap.Uid);
                            amountCellInThisRow += 2;
                            break;
                        case TypeModernShopCell.SmallFree:
                            _view.Create<ModernShopSmallCellView>(i).MainSet(new ModernShopBaseCellView.Data()
                            {
                                Name = name,
                                Description = description,
                                Icon = items[0].Icon,
                                Quantity = quantity,
                                ForVideo = forVideo,
                                Width = _smallCellWidth
                            }).Listen(OnCellClick, iap.Uid);
                            amountCellInThisRow++;
                            break;
                    }
                }

                // Pads the row to 4 units with small mock cells; e.g. one wide cell (2) and one
                // small cell (1) start j at 3 and add one mock cell. A row already at 4 or more
                // gets none.
                for (var j = amountCellInThisRow; j < 4; j++)
                {
                    _view.Create<ModernShopMockCellView>(i).MainSet(new ModernShopBaseCellView.Data(){Width = _smallCellWidth});
                }
            }
        }

        /// <summary>
        /// Unity's integer Random.Range leaves out its maximum, so the index runs from 0 to Count -
        /// 1 and the amount from 1 to that item's full quantity; e.g. quantities [5, 3] with index
        /// 1 give an amount of 1 to 3. The lists must hold at least one reward.
        /// </summary>
        private void GenerateRandomThing(string uid, List<Item> items, List<int> quantity)
        {
            var index = UnityEngine.Random.Range(0, items.Count);
            var amount = UnityEngine.Random.Range(1, quantity[index] + 1);
            _things[uid] = new ModernShopView.Thing(items[index], amount);
        }

        private string GetPrice(Acme.Market.IAPItem iap)
        {
            return _market.GetPrice(iap.Uid);
        }

        /// <summary>
        /// The clicked uid is not used; every free superbox cell opens the superbox window in Go
        /// mode.
        /// </summary>
        private void OnFreeSuperboxClick(string uid)
        {
            _transitions.SuperBoxWindow.Fire(new SuperboxManager.SuperboxWindowValue(SuperboxManager.TypeSuperbox.Go));
        }

        /// <summary>
        /// The callback is stored and runs once, only on a successful OnBuyComplete, and is then
        /// cleared. A failed purchase clears it too.
        /// </summary>
        public void Buy(string marketUid, Action onSuccesful=null)
        {
            _succesfulBuy = onSuccesful;
            OnCellClick(marketUid);
        }

        public void OnCellClick(string marketUid)
        {
            // Find returns null when no goods entry has this uid; _lastIap is set before branching
            // so the completion popup can use its icon.
            var goods = _myGoods.Find(x => x.Uid == marketUid);
            _lastIap = _iaPsData.Get(marketUid);
            // This uid skips the IAP type: it opens a yes/no popup, and on yes, only when health
            // is not already at its maximum, fires a 15-dublon subtraction that passes the health
            // manager's HPMax.
            if (marketUid.Equals("random_simple_resources"))
            {
                var data = new YesNoPopupManager.Data()
                {
                    Uid = "HealthForDublons",
                    OnYes = () =>
                    {
                        if (!HealthManager.instence.isHPMax())
                        {
                            _dublonSignals.DublonSubtract.Fire(15, HealthManager.instence.HPMax, null, "resurrection");
                        }
                    }
                };
                _transitions.YesNo.Fire(data);
                return;
            }
            switch (_lastIap.Type)
            {
                case IAPsType.Purchase:
                    Debug.Log("[Raft] now buy " + goods.Uid);
                    // The loading indicator is shown only with an internet connection and a
                    // loading object; the market callback always reaches OnBuyComplete with the
                    // ads-disable flag set.
                    if (!AdvertiseShow.NoInternet() && _loading != null)
                    {
                        _loading.Run();
                    }
                    
                    _market.Buy(goods, (x, y) => { OnBuyComplete(x, true, y); });
                    break;
                case IAPsType.Video:
                    
                    // Video offers are confirmed in a yes/no popup before the video plays; see
                    // ForVideo.
                    ForVideo(goods, "DublonsForVideo", false);
                    
                    break;
                case IAPsType.DublonsFree:
                    
                    // Grants at once, then stores an end time 18,000,000,000 ticks ahead; at 100
                    // ns per tick that is 1,800 s, or 30 minutes, which the timer cell counts down
                    // from the same key.
                    ForFreeDublons(goods);
            
                    var finish = DateTime.Now.Ticks + 18000000000;
                    _dataService.SetLong("EndTimer.FreeDublons", finish);
                    break;
                case IAPsType.Appwall:
                    // Below level 4 the click does nothing, matching the locked app wall cell.
                    if (_player.GetPlayerJson().Level < 4)
                    {
                        return;
                    }
                    // The placement name comes from localization, and the app wall reports the
                    // dublons earned to OnAppWall.
                    var placement = _localization.Get("AppWall.Apps.Name");
                    ((AdSDKController) _advertiseManager.Controller).ShowAppwall(placement, OnAppWall);
                    break;
                case IAPsType.ResourcesFree:
                    // The reward is rebuilt from the random pick stored under its uid, not from the
                    // goods entry.
                    goods = new Goods(string.Empty, 0, true, new Valuable[]
                    {
                        new Valuable()
                        {
                            // The uid must already have a draw in _things from building its
                            // rubric; the dictionary indexer throws otherwise.
                            Product = new Product(_things[marketUid].Item.Uid.Uid),
                            Amount = _things[marketUid].Quantity
                        }
                    });
                    ForVideo(goods, "ResourcesForVideo", false);
                    break;
                case IAPsType.SuperBox:
                    _transitions.SuperBoxWindow.Fire(new SuperboxManager.SuperboxWindowValue(SuperboxManager.TypeSuperbox.Ordinary));
                    break;
                case IAPsType.Subscription:
                    // Subscription results go to OnSubscriptionComplete, not OnBuyComplete, so
                    // this path grants no rewards.
                    _subscriptionManager.Subscribe(marketUid, OnSubscriptionComplete);
                    break;
            }
        }

        /// <summary>
        /// Records an analytics event and adds the reported dublons with the "AppWall" source.
        /// </summary>
        private void OnAppWall(int dublons)
        {
            _analytics.Event("ad.appwall.coins.get");
            _dublonSignals.DublonAdd.Fire(dublons, "AppWall");
        }

        /// <summary>
        /// Free dublons never go through the market: they complete as an Ok purchase without
        /// disabling ads, then open the purchase-done window with the same goods.
        /// </summary>
        private void ForFreeDublons(Goods goods)
        {
            OnBuyComplete(goods, false, Response.Ok);
            _transitions.PurchaseDone.Fire(goods);
        }

        /// <summary>
        /// Wraps a rewarded video in a yes/no popup whose uid is the place; the video plays only
        /// after yes.
        /// </summary>
        public void ForVideo(Goods goods, string place, bool isAdCoins)
        {
            var data = new YesNoPopupManager.Data()
            {
                Uid = place,
                OnYes = () => { OnVideoOk(goods, place, isAdCoins); }
            };
            _transitions.YesNo.Fire(data);
        }

        public void OnVideoOk(Goods goods, string place, bool isAdCoins)
        {
            // The video SDK callbacks take no arguments, so the goods wait in _goods and the
            // isAdCoins flag is carried by the choice between CompleteTrue and CompleteFalse.
            _goods = goods;
            if (isAdCoins)
            {
                CytarenSdk.PlayVideo(CompleteTrue);
            }
            else
            {
                CytarenSdk.PlayVideo(CompleteFalse);
            }
        }
        

        private void CompleteTrue()
        {
            Complete(true);
        }

        private void CompleteFalse()
        {
            Complete(false);
        }

        /// <summary>
        /// Both completions finish as an Ok purchase without disabling ads; isAdCoins only changes
        /// which popup icon is shown when no items remain.
        /// </summary>
        private void Complete(bool isAdCoins)
        {
            OnVideoComplete(_goods, isAdCoins);
        }
        private void OnVideoComplete(Goods goods, bool isAdCoins)
        {
            OnBuyComplete(goods, false, Response.Ok, isAdCoins);
        }

        /// <summary>
        /// A successful subscription stops the loading indicator and disables ads; a failure goes
        /// through OnBuyFail.
        /// </summary>
        void OnSubscriptionComplete(Subscription subscription, Response response)
        {
            if (response != Response.Ok)
            {
                OnBuyFail();
                return;
            }
            D.Log("[Unity] [ModernShopManager] OnBuyComplete : подписано! " + subscription.Uid);
            _loading.Stop();
            _advertise.DisableAdvertise();
        }

        /// <summary>
        /// Last step of each granting path. A failed response goes to OnBuyFail. On success it
        /// stops loading, runs the Buy callback, copies the rewards into an ItemsExchange, disables
        /// ads for market purchases and adds dublons. It then strips dublons from the exchange and
        /// either shows a dublon-only popup or mails the remaining items and shows their popup.
        /// </summary>
        void OnBuyComplete(Goods goods, bool isAdvertiseDisable, Response response, bool isAdCoins=false)
        {
            if (response != Response.Ok)
            {
                OnBuyFail();
                return;
            }

            D.Log("[Unity] [ModernShopManager] OnBuyComplete : куплено! " + goods.Uid);
            _loading.Stop();

            if (_succesfulBuy != null)
            {
                _succesfulBuy();
            }
            
            // Cleared after running so that the callback from one Buy cannot fire for a later
            // purchase.
            _succesfulBuy = null;

            var data = new ItemsExchange();
            for (var i = 0; i < goods.Reward.Length; i++)
            {
                data.Put(goods.Reward[i].Product.Uid, goods.Reward[i].Amount);
            }

            if (isAdvertiseDisable)
            {
                _advertise.DisableAdvertise();
            }

            // Dublons are granted here from the goods rewards, so they are removed from the
            // exchange before AddItems, which would otherwise add them a second time.
            AddDublonsOnGameOver(goods);
            var exchange = RemoveDublonsFromData(data);

            // An empty exchange means the rewards were dublons only; the popup shows the default
            // icon for ad coins, and otherwise the last IAP's icon, or the default when there is
            // none.
            if (exchange.Items.Count == 0)
            {
                if (isAdCoins)
                {
                    _transitions.PurchasePopup.Fire(new Data(true, true, "iap_icon_01"));
                }
                else
                {
                    _transitions.PurchasePopup.Fire(new Data(true, true , _lastIap == null ? "iap_icon_01" : _lastIap.Icon_id));
                }
            }
            else
            {
                AddItems(exchange);
                
                // No popup follows the mailed items when _lastIap is null. A single item shows its
                // own icon and quantity, and several items show the IAP icon.
                if(exchange.Items != null && exchange.Items.Count > 0 && _lastIap != null)
                {
                    if (exchange.Items.Count == 1)
                    {
                        _transitions.PurchasePopup.Fire(new Data(false, false, _itemsData.Get(exchange.Items[0]).Icon, false, exchange.Quantity[0]));
                    }
                    else
                    {
                        _transitions.PurchasePopup.Fire(new Data(false, exchange.Items.Count != 1, _lastIap.Icon_id));
                    }   
                }
            }
        }

        /// <summary>
        /// Fires one DublonAdd with the "gameover.purchase" source for each Dublon reward; e.g.
        /// rewards of 100 and 50 dublons give two signals.
        /// </summary>
        private void AddDublonsOnGameOver(Goods obj)
        {
            foreach (var reward in obj.Reward)
            {
                if (reward.Product.Uid.Equals("Dublon"))
                {
                    _dublonSignals.DublonAdd.Fire(reward.Amount, "gameover.purchase");
                }
            }
        }

        /// <summary>
        /// Collects the positions of "Dublon" first, then removes them from the last position back
        /// so that earlier removals do not shift the ones still pending; e.g. [Dublon, Wood,
        /// Dublon] gives indexes [0, 2], and removing 2 then 0 leaves [Wood]. Items and Quantity
        /// stay aligned, and the same object is changed and returned.
        /// </summary>
        ItemsExchange RemoveDublonsFromData(ItemsExchange data)
        {
            var indexes = new List<int>();
            for (var i = 0; i < data.Items.Count; i++)
            {
                if (data.Items[i] == "Dublon")
                {
                    indexes.Add(i);
                }
            }

            for (var i = indexes.Count - 1; i >= 0; i--)
            {
                data.Items.RemoveAt(indexes[i]);
                data.Quantity.RemoveAt(indexes[i]);
            }
            return data;
        }

        /// <summary>
        /// Public entry point for granting an exchange: dublons are added through the dublon signal
        /// with the "purchase" source, every other item becomes one mail message, and the mail
        /// counter is refreshed. When called from OnBuyComplete, the exchange already has no
        /// dublons.
        /// </summary>
        public void AddItems(ItemsExchange data)
        {
            for (var i = 0; i < data.Items.Count; i++)
            {
                if (data.Items[i].Equals("Dublon"))
                {
                    _dublonSignals.DublonAdd.Fire(data.Quantity[i], "purchase");
                }
            }
            data = RemoveDublonsFromData(data);
            for (var i = 0; i < data.Items.Count; i++)
            {
                var message = new MailMessage(data.Items[i], data.Quantity[i]);
                _mailManager.PutMessage(message);
            }
            SetMailCounter();
        }

        /// <summary>
        /// Stops loading and drops the Buy callback so that a failed purchase never runs it later.
        /// </summary>
        void OnBuyFail()
        {
            Debug.Log("облом покупки");
            _loading.Stop();
            _succesfulBuy = null;
        }

        public void Unlisten()
        {
            _view.Unlisten();
        }

        #endregion
        #region Private
        
        /// <summary>
        /// Rebuilds every rubric button from data and refreshes _types; the mail rubric is found by
        /// type and the free one by the name "Free".
        /// </summary>
        private void CreateRubrics()
        {
            DestroyRubrics();
            
            var names = _data.GetRubricNames();
            var icons = _data.GetRubricIcons();
            _types = _data.GetRubricTypes();
            
            for (var i = 0; i < names.Count; i++)
            {
                // ShopInCraft rubrics get no button, but index i still counts them, so the view
                // is given ButtonIndex(i).
                if (_types[i] == TypeModernShopRubric.ShopInCraft)
                {
                    continue;
                }
                var name = _localization.Get("Rubric", names[i]).ToUpper();
                _view.CreateRubricButton(name, icons[i]);

                if (_types[i] == TypeModernShopRubric.Mail)
                {
                    _indexMailButton = i;
                }

                if (names[i] == "Free")
                {
                    _indexFreeButton = i;
                }
                
                SetRubricImprovements(ButtonIndex(i), names[i]);

                if (_types[i] == TypeModernShopRubric.Soon)
                {
                    _view.SetRubricSoon(ButtonIndex(i), _localization.Get("Rubric", "Soon").ToUpper());
                }
            }
        }

        /// <summary>
        /// Takes a button index. Best and Mail rubrics get their line flags, and Free gets a red
        /// mark only while a superbox quest is active and the free rubric has not been clicked.
        /// </summary>
        private void SetRubricImprovements(int index, string name)
        {
            switch (name)
            {
                case "Best":
                    _view.SetRubricLines(index, false, true);
                    break;
                case "Mail":
                    _view.SetRubricLines(index, true, false);
                    break;
                case "Free":
                    _view.SetRedMarkOnRubric(index, QuestManager.IsNowSuperboxQuestActive != null &&!RedMarkerForModernShopManager.FreeRubricClicked);
                    break;
            }
        }
        
        private void SetMailCounter()
        {
            // -1 means there is no mail rubric, so there is no counter to update.
            if (_indexMailButton == -1)
            {
                return;
            }
            _view.SetMailCounter(ButtonIndex(_indexMailButton), _mailManager.CountMessages());
        }
        
        /// <summary>
        /// Turns a data index into a button index by subtracting the ShopInCraft rubrics before it;
        /// e.g. with a ShopInCraft rubric at 1, data index 3 becomes button 2.
        /// </summary>
        private int ButtonIndex(int index)
        {
            return index - _types.Take(index).Count(x => x == TypeModernShopRubric.ShopInCraft);
        }

        private void DestroyRubrics()
        {
            _view.DestroyRubricButtons();
        }

        /// <summary>
        /// Lists an IAP's reward items with their amounts; an unknown uid gives an empty list.
        /// </summary>
        public List<ModernShopView.Thing> GetRewards(string marketUid)
        {
            var result = new List<ModernShopView.Thing>();
            var iap = _iaPsData.Get(marketUid);
            if (iap == null)
            {
                return result;
            }
            for (int i = 0; i < iap.Rewards.Count; i++)
            {
                result.Add(new ModernShopView.Thing(_itemsData.Get(iap.Rewards[i].Product.Uid), iap.Rewards[i].Amount));
            }
            return result;
        }

        /// <summary>
        /// The price text comes from the market, the same source GetPrice uses for cells.
        /// </summary>
        public string GetCost(string marketUid)
        {
            return _market.GetPrice(marketUid);
        }
        #endregion

        #region transitions
        /// <summary>
        /// Holds the four window-opening signals the shop fires, each taken once from the windows
        /// controller for its window and value type.
        /// </summary>
        public class Transitions
        {
            public readonly OpenSignal<YesNoPopupManager, YesNoPopupManager.Data> YesNo;
            public readonly OpenSignal<PurchaseDonePopupManager,Goods> PurchaseDone;
            public readonly OpenSignal<SuperboxManager, SuperboxManager.SuperboxWindowValue> SuperBoxWindow;
            public readonly OpenSignal<PurchasePopupManager,PurchasePopupManager.PurchasePopupValue> PurchasePopup;

            public Transitions(Acme.Gui.Controllers.WindowsController windows)
            {
                YesNo = windows.Window<YesNoPopupManager, YesNoPopupManager.Data>();
                PurchaseDone = windows.Window<PurchaseDonePopupManager, Goods>();
                SuperBoxWindow = windows.Window<SuperboxManager, SuperboxManager.SuperboxWindowValue>();
                PurchasePopup = windows.Window<PurchasePopupManager, PurchasePopupManager.PurchasePopupValue>();
            }
        }

        #endregion

    }	
}
