/*
 * Appwall offer cell: after the base fields, it sets the icon and the button caption from
 * ButtonName, and the button can be pressed only while Enabled is true.
 */
using DefaultNamespace.ModernShop;
using Other.UISupport;
using UnityEngine;
using UnityEngine.UI;

namespace ModernShop.Cells
{
    public class ModernShopAppwallCellView : ModernShopBaseCellView
    {
        [SerializeField]
        private Image _image;
        [SerializeField]
        private Text _buttonName;

        protected override void Set(Data data)
        {
            UISupport.SetSprite(_image, data.Icon);
            _buttonName.text = data.ButtonName;
            _button.interactable = data.Enabled;
        }
    }
}
