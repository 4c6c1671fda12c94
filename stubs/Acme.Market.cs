// Stand-in for the store (Acme.Market, Acme.Merchant): the offer catalogs the host fills, and a
// market and subscriptions that answer unpaid unless a test's own call sets Answer.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Acme.Market
{
    public enum IAPsType
    {
        Purchase,
        Video,
        DublonsFree,
        Appwall,
        ResourcesFree,
        SuperBox,
        Subscription
    }

    public enum Response
    {
        Ok,
        Fail
    }

    public class Product
    {
        public readonly string Uid;

        public Product(string uid)
        {
            Uid = uid;
        }
    }

    public class Valuable
    {
        public Product Product;
        public int Amount;
    }

    public class IAPItem
    {
        public string Uid;
        public IAPsType Type;
        public string name_lang_key;
        public string Text;
        public string Icon_id;
        public List<Valuable> Rewards = new List<Valuable>();
    }

    public class IAPsDataBase
    {
        public readonly List<IAPItem> Items = new List<IAPItem>();

        public IAPItem Get(string uid)
        {
            return Items.Find(x => x.Uid == uid);
        }
    }

    public class Goods
    {
        public readonly string Uid;
        public readonly float Price;
        public readonly bool Consumable;
        public readonly Valuable[] Reward;

        public Goods(string uid, float price, bool consumable, Valuable[] reward)
        {
            Uid = uid;
            Price = price;
            Consumable = consumable;
            Reward = reward;
        }
    }

    public class GoodsDataBase
    {
        public readonly List<Goods> All = new List<Goods>();
    }

    public class MarketController
    {
        private readonly GoodsDataBase _goods;

        public MarketController(GoodsDataBase goods)
        {
            _goods = goods;
        }

        /// <summary>
        /// What the store answers: unpaid, unless a test's own call sets it.
        /// </summary>
        public Response Answer { get; set; } = Response.Fail;

        public string GetPrice(string uid)
        {
            var goods = _goods.All.Find(x => x.Uid == uid);
            return goods == null ? null : "$" + goods.Price.ToString("0.00", CultureInfo.InvariantCulture);
        }

        public void Buy(Goods goods, Action<Goods, Response> onComplete)
        {
            Console.WriteLine($"[market] buy {goods.Uid}: {Answer}");
            onComplete(goods, Answer);
        }
    }

    public class Subscription
    {
        public string Uid;
    }

    public class SubscriptionManager
    {
        /// <summary>
        /// What the store answers: unpaid, unless a test's own call sets it.
        /// </summary>
        public Response Answer { get; set; } = Response.Fail;

        public void Subscribe(string uid, Action<Subscription, Response> onComplete)
        {
            Console.WriteLine($"[market] subscribe {uid}: {Answer}");
            onComplete(new Subscription { Uid = uid }, Answer);
        }
    }
}

namespace Acme.Merchant
{
    /// <summary>
    /// Items and their amounts, side by side.
    /// </summary>
    public class ItemsExchange
    {
        public readonly List<string> Items = new List<string>();
        public readonly List<int> Quantity = new List<int>();

        public void Put(string item, int quantity)
        {
            Items.Add(item);
            Quantity.Add(quantity);
        }
    }
}
