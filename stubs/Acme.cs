// Stand-in for the rest of the maker's framework: analytics (prints each event), the cloud data
// service (kept in memory), time formatting, and the Activate/Deactivate helpers.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Acme.Analytics
{
    public class AnalyticsManager
    {
        public readonly List<string> Events = new List<string>();

        public void Event(string name)
        {
            Console.WriteLine("[analytics] " + name);
            Events.Add(name);
        }
    }
}

namespace Acme.Cloud.DataService.Interfaces
{
    public interface IDataService
    {
        long GetLong(string key);

        void SetLong(string key, long value);
    }
}

namespace Acme.Cloud.DataService
{
    public class MemoryDataService : Interfaces.IDataService
    {
        private readonly Dictionary<string, long> _values = new Dictionary<string, long>();

        public long GetLong(string key)
        {
            return _values.TryGetValue(key, out var value) ? value : 0;
        }

        public void SetLong(string key, long value)
        {
            Console.WriteLine($"[data] {key} = {value}");
            _values[key] = value;
        }
    }
}

namespace Acme.Utils
{
    public static class TimeUtil
    {
        public static string GetHMSFromSecons(long seconds)
        {
            return $"{seconds / 3600:00}:{seconds / 60 % 60:00}:{seconds % 60:00}";
        }
    }
}

namespace Acme.Helpers
{
    public static class ComponentExtensions
    {
        public static void Activate(this Component component)
        {
            component.gameObject.SetActive(true);
        }

        public static void Deactivate(this Component component)
        {
            component.gameObject.SetActive(false);
        }
    }
}
