/*
 * Single-item offer cell: besides the base fields, it sets only the icon sprite.
 */
using DefaultNamespace.ModernShop;
using Other.UISupport;
using UnityEngine;
using UnityEngine.UI;

namespace ModernShop.Cells
{
    public class ModernShopOneItemCellView : ModernShopBaseCellView
    {
        [SerializeField]
        private Image _image;

        protected override void Set(Data data)
        {
            UISupport.SetSprite(_image, data.Icon);
        }
    }
}
