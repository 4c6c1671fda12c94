/*
 * Fills a small shop cell from its data. The icon "max_health" shows a separate image and hides
 * the regular one, though the sprite is still set on the regular image.
 */
using Other.UISupport;
using UnityEngine;
using UnityEngine.UI;

namespace DefaultNamespace.ModernShop
{
    public class ModernShopSmallCellView : ModernShopBaseCellView
    {
        [SerializeField]
        private Image _maxhealth_image;
        [SerializeField] 
        private Image _image;
        [SerializeField] 
        private Text _counter;

        protected override void Set(Data data)
        {
            if (data.Icon.Equals("max_health"))
            {
                _maxhealth_image.gameObject.SetActive(true);
                _image.gameObject.SetActive(false);
            }
            else
            {
                _maxhealth_image.gameObject.SetActive(false);
                _image.gameObject.SetActive(true);
            }
            UISupport.SetSprite(_image, data.Icon);
            // Only the first quantity is read; a value of 0 or less leaves the counter blank
            // instead of showing a number.
            _counter.text = data.Quantity[0] > 0 ? data.Quantity[0].ToString() : string.Empty;
        }
    }
}
