// Stand-in for the rest of the game (Things.Models, Containers.Models, Quests, Save,
// Dublons.Signals, Other, Other.UISupport, and the loose D and UIUpgradableResultSlot): small
// working replacements that keep their state and print what they do.
using System;
using System.Collections.Generic;
using Acme.Market;
using Things.Models;
using UnityEngine;
using UnityEngine.UI;

public static class D
{
    public static void Log(string message)
    {
        Console.WriteLine(message);
    }
}

/// <summary>
/// Shows an item's icon and amount.
/// </summary>
public class UIUpgradableResultSlot : MonoBehaviour
{
    [SerializeField] private Image _icon;
    [SerializeField] private Text _amount;

    public void Set(Item item, int quantity, bool upgraded)
    {
        Other.UISupport.UISupport.SetSprite(_icon, item.Icon);
        _amount.text = quantity.ToString();
    }
}

namespace Things.Models
{
    public class Item
    {
        public readonly Product Uid;
        public readonly string Icon;

        public Item(string uid, string icon)
        {
            Uid = new Product(uid);
            Icon = icon;
        }
    }

    public class Items
    {
        public readonly List<Item> All = new List<Item>();

        public Item Get(string uid)
        {
            return All.Find(x => x.Uid.Uid == uid);
        }
    }
}

namespace Containers.Models
{
    public class Cell
    {
        public Item Item;
        public int Count;

        public void Set(Item item, int count, int durability)
        {
            Item = item;
            Count = count;
        }
    }
}

namespace Quests
{
    public class Quest
    {
        public string Uid;
    }

    public static class QuestManager
    {
        /// <summary>
        /// The superbox quest under way, or null.
        /// </summary>
        public static Quest IsNowSuperboxQuestActive;
    }
}

namespace Save
{
    public static class SaveGameManager
    {
        public static bool SandboxEnabled;
    }
}

namespace Dublons.Signals
{
    /// <summary>
    /// The dublon wallet and the signals that change it.
    /// </summary>
    public class DublonSignals
    {
        public int Balance;
        public readonly AddSignal DublonAdd;
        public readonly SubtractSignal DublonSubtract;

        public DublonSignals(int balance)
        {
            Balance = balance;
            DublonAdd = new AddSignal(this);
            DublonSubtract = new SubtractSignal(this);
        }

        public class AddSignal
        {
            private readonly DublonSignals _wallet;

            public AddSignal(DublonSignals wallet)
            {
                _wallet = wallet;
            }

            public void Fire(int amount, string place)
            {
                _wallet.Balance += amount;
                Console.WriteLine($"[wallet] +{amount} dublons ({place}), {_wallet.Balance} now");
            }
        }

        public class SubtractSignal
        {
            private readonly DublonSignals _wallet;

            public SubtractSignal(DublonSignals wallet)
            {
                _wallet = wallet;
            }

            public void Fire(int amount, Action onSuccess, Action onFail, string place)
            {
                if (_wallet.Balance < amount)
                {
                    Console.WriteLine($"[wallet] {amount} dublons ({place}) not covered by {_wallet.Balance}");
                    onFail?.Invoke();
                    return;
                }
                _wallet.Balance -= amount;
                Console.WriteLine($"[wallet] -{amount} dublons ({place}), {_wallet.Balance} now");
                onSuccess?.Invoke();
            }
        }
    }
}

namespace Other
{
    public class Loading
    {
        public bool Running { get; private set; }

        public void Run()
        {
            Console.WriteLine("[loading] shows");
            Running = true;
        }

        public void Stop()
        {
            Console.WriteLine("[loading] stops");
            Running = false;
        }
    }
}

namespace Other.UISupport
{
    public static class UISupport
    {
        /// <summary>
        /// In place of loading the sprite of that name.
        /// </summary>
        public static void SetSprite(Image image, string name)
        {
            image.sprite = new Sprite { name = name };
        }
    }
}
