/*
 * Shows the free-dublon timer cell. Set puts the first reward item and amount into the slot, and
 * Update polls the end time stored under "EndTimer.FreeDublons". Once that time has passed, it
 * shows the button with the localized free price; before then it hides the button and shows the
 * time left.
 */
using Acme.Cloud.DataService.Interfaces;
using Acme.Gui.Modules.Localization;
using Acme.Helpers;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using TimeUtil = Acme.Utils.TimeUtil;

namespace DefaultNamespace.ModernShop
{
    public class ModernShopTimerCellView : ModernShopBaseCellView
    {
        [SerializeField] 
        private UIUpgradableResultSlot _slot;

        [SerializeField] private Text _timer;

        [Inject]
        private IDataService _dataService;

        [Inject]
        private Acme.Localization.Interfaces.ILocalization _localization;
        
        private float _updateTime;

        protected override void Set(Data data)
        {
            _slot.Set(data.Items[0], data.Quantity[0], false);
        }

        private void Update()
        {
            // _updateTime starts at 0, so the first Update checks at once; each check then pushes
            // the next one 0.5 s ahead.
            if (_updateTime - Time.time < 0)
            {
                var time = _dataService.GetLong("EndTimer.FreeDublons");
                // Both values are DateTime ticks of 100 ns, and the end time is written by the
                // manager's free-dublon purchase.
                var difference = time - System.DateTime.Now.Ticks;
                if (difference < 0)
                {
                    _timer.Deactivate();
                    _button.Activate();
                    _price.text = _localization.Get("Bank.Iap.Free").ToUpper();
                }
                else
                {
                    _timer.Activate();
                    _button.Deactivate();
                    // Dividing ticks by TicksPerSecond gives whole seconds; e.g. 9,000,000,000
                    // ticks left is 900 s, or 15 minutes.
                    var text = TimeUtil.GetHMSFromSecons(difference / System.TimeSpan.TicksPerSecond);
                    _timer.text = text;
                }

                _updateTime = Time.time + 0.5f;
            }
        }
    }
}
