// Stand-in for the maker's GUI framework (Acme.Gui.*): the panel and bank interfaces the game
// calls, the HUD width, the windows (opening one prints it and keeps its value) and the
// localized texts table.
using System;
using System.Collections.Generic;
using System.Linq;
using Acme.Gui.Signals;
using UnityEngine;

namespace Acme.Gui
{
    public static class UIHudInterface
    {
        public static float Width = 1920;
    }
}

namespace Acme.Gui.Interfaces
{
    public interface IPanel
    {
        string Uid { get; }

        void Attach(Transform parent);

        void Detach();

        void Listen();

        void Unlisten();
    }

    public interface IBank
    {
        void Buy(string marketUid, Action onSuccesful = null);

        string GetCost(string marketUid);
    }
}

namespace Acme.Gui.Signals
{
    public class OpenSignal<TWindow, TValue>
    {
        private readonly List<object> _opened;

        public OpenSignal(List<object> opened)
        {
            _opened = opened;
        }

        public void Fire(TValue value)
        {
            var fields = value.GetType().GetFields().Where(f => !typeof(Delegate).IsAssignableFrom(f.FieldType));
            Console.WriteLine($"[window] {typeof(TWindow).Name} opens: " + string.Join(", ", fields.Select(f => f.Name + "=" + f.GetValue(value))));
            _opened.Add(value);
        }
    }
}

namespace Acme.Gui.Controllers
{
    public class WindowsController
    {
        /// <summary>
        /// The value of each window opened, the last one last.
        /// </summary>
        public readonly List<object> Opened = new List<object>();

        public OpenSignal<TWindow, TValue> Window<TWindow, TValue>()
        {
            return new OpenSignal<TWindow, TValue>(Opened);
        }
    }
}

namespace Acme.Gui.Modules.Localization
{
    /// <summary>
    /// The localized texts, by key, as the host fills them.
    /// </summary>
    public class LocalizationTable : Dictionary<string, string>
    {
    }
}

namespace Acme.Localization.Interfaces
{
    public interface ILocalization
    {
        string Get(string key);
    }
}

namespace Acme.Localization.Controllers
{
    public class LocalizationManager : Acme.Localization.Interfaces.ILocalization
    {
        private readonly Acme.Gui.Modules.Localization.LocalizationTable _table;

        public LocalizationManager(Acme.Gui.Modules.Localization.LocalizationTable table)
        {
            _table = table;
        }

        /// <summary>
        /// A missing key gives the key itself.
        /// </summary>
        public string Get(string key)
        {
            return _table.TryGetValue(key, out var text) ? text : key;
        }

        public string Get(string section, string key)
        {
            return Get(section + "." + key);
        }
    }
}
