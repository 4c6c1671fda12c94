// Stand-in for the survival game around the shop (Survival.*): the player, health, pause, the
// backpack with limited room, the hint, and the popup windows with their values.
using System;
using System.Collections.Generic;
using Containers.Models;
using Survival.Controllers.InventoryObserver;

namespace Survival.Interfaces
{
    public interface IHealth
    {
        bool isHPMax();

        void HPMax();
    }
}

namespace Survival.Controllers
{
    public class PlayerJson
    {
        public int Level;
    }

    public class PlayerManager
    {
        private readonly PlayerJson _json;

        public PlayerManager(int level)
        {
            _json = new PlayerJson { Level = level };
        }

        public PlayerJson GetPlayerJson()
        {
            return _json;
        }
    }

    public class HealthManager : Interfaces.IHealth
    {
        public static HealthManager instence;
        public int Health;
        public readonly int MaxHealth;

        public HealthManager(int health, int maxHealth)
        {
            Health = health;
            MaxHealth = maxHealth;
        }

        public bool isHPMax()
        {
            return Health >= MaxHealth;
        }

        public void HPMax()
        {
            Health = MaxHealth;
            Console.WriteLine($"[health] restored to {Health}");
        }
    }
}

namespace Survival.Controllers.InventoryObserver
{
    /// <summary>
    /// Cells to put into a container, and what runs when they fit or are buffered.
    /// </summary>
    public class Data
    {
        public Cell[] Cells;
        public string ContainerId;
        public string Placement;
        public Action OnSpaceEnough;
        public Action BufferedAction;
    }
}

namespace Survival.Signals
{
    public class PauseSettings
    {
        public bool Paused { get; private set; }

        public void Fire(bool pause)
        {
            Console.WriteLine(pause ? "[pause] game paused" : "[pause] game resumed");
            Paused = pause;
        }
    }

    /// <summary>
    /// Puts cells into the backpack while it has free cells; else they wait in the buffer.
    /// </summary>
    public class AddItemGroup
    {
        public int FreeCells;
        public readonly List<Cell> Backpack = new List<Cell>();
        public readonly List<Cell> Buffer = new List<Cell>();

        public AddItemGroup(int freeCells)
        {
            FreeCells = freeCells;
        }

        public void Fire(Data data)
        {
            if (data.Cells.Length <= FreeCells)
            {
                FreeCells -= data.Cells.Length;
                Backpack.AddRange(data.Cells);
                Console.WriteLine($"[backpack] {data.Cells[0].Item.Uid.Uid} x{data.Cells[0].Count} added ({data.Placement}), {FreeCells} free");
                data.OnSpaceEnough?.Invoke();
                return;
            }
            Buffer.AddRange(data.Cells);
            Console.WriteLine($"[backpack] full: {data.Cells[0].Item.Uid.Uid} x{data.Cells[0].Count} buffered");
            data.BufferedAction?.Invoke();
        }
    }

    public class AddPurchasedItems
    {
    }
}

namespace Survival.Views.HintStatus
{
    public class HintStatusManager
    {
        public bool Open = true;

        public void Close()
        {
            Console.WriteLine("[hint] closed");
            Open = false;
        }
    }
}

namespace Survival.Windows
{
    public class YesNoPopupManager
    {
        public class Data
        {
            public string Uid;
            public Action OnYes;
        }
    }

    public class PurchaseDonePopupManager
    {
    }

    public class PurchasePopupManager
    {
        public class PurchasePopupValue
        {
            public readonly bool IsCurrency;
            public readonly bool IsSeveral;
            public readonly string Icon;
            public readonly bool IsFree;
            public readonly int Quantity;

            public PurchasePopupValue(bool isCurrency, bool isSeveral, string icon, bool isFree = false, int quantity = 0)
            {
                IsCurrency = isCurrency;
                IsSeveral = isSeveral;
                Icon = icon;
                IsFree = isFree;
                Quantity = quantity;
            }
        }
    }
}

namespace Survival.Windows.Panels
{
    public class SuperboxManager
    {
        public enum TypeSuperbox
        {
            Ordinary,
            Go
        }

        public class SuperboxWindowValue
        {
            public readonly TypeSuperbox Type;

            public SuperboxWindowValue(TypeSuperbox type)
            {
                Type = type;
            }
        }
    }
}
