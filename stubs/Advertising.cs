// Stand-in for the ad services (Advertising, Advertising.Controllers): nothing is shown; a video
// ends at once and the appwall reports the dublons the host set.
using System;

namespace Advertising
{
    public class AdvertiseShow
    {
        public bool Disabled { get; private set; }

        /// <summary>
        /// This machine counts as online.
        /// </summary>
        public static bool NoInternet()
        {
            return false;
        }

        public void DisableAdvertise()
        {
            Console.WriteLine("[ads] disabled");
            Disabled = true;
        }
    }

    public static class CytarenSdk
    {
        public static void PlayVideo(Action onComplete)
        {
            Console.WriteLine("[ads] video played");
            onComplete();
        }
    }
}

namespace Advertising.Controllers
{
    public class AdSDKController
    {
        public int AppwallDublons;

        public void ShowAppwall(string placement, Action<int> onReward)
        {
            Console.WriteLine($"[ads] appwall {placement} gives {AppwallDublons}");
            onReward(AppwallDublons);
        }
    }

    public class AdvertiseManager
    {
        public AdvertiseManager(AdSDKController controller)
        {
            Controller = controller;
        }

        public object Controller { get; }
    }
}
