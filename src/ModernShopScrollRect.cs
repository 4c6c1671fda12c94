/*
 * Closes the injected hint status whenever OnScroll is called, ignoring the scroll value; the null
 * check covers the case where nothing was injected.
 */
using Survival.Views.HintStatus;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace DefaultNamespace.ModernShop
{
    [RequireComponent(typeof(ScrollRect))]
    public class ModernShopScrollRect : MonoBehaviour
    {
        [Inject] private HintStatusManager _hintStatus;

        public void OnScroll(Vector2 len)
        {
            if (_hintStatus != null)
            {
                _hintStatus.Close();
            }
        }
    }
}
