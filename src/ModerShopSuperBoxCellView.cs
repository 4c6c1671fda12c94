/*
 * Superbox offer cell: after the base cell's shared fields, it sets the icon sprite and shows the
 * always-open mark when IsAlwaysOpen is true.
 */
using DefaultNamespace.ModernShop;
using Other.UISupport;
using UnityEngine;
using UnityEngine.UI;

namespace ModernShop.Cells
{
    public class ModerShopSuperBoxCellView : ModernShopBaseCellView
    {
        [SerializeField]
        private Image _image;
        [SerializeField]
        private GameObject _alwaysOpen;

        protected override void Set(Data data)
        {
            UISupport.SetSprite(_image, data.Icon);
            _alwaysOpen.SetActive(data.IsAlwaysOpen);
        }
    }
}
