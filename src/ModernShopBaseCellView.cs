/*
 * Base of every offer cell. MainSet writes the shared texts, the width and the price-or-video
 * choice, then calls the subclass's Set for its own parts, and returns the cell so the call can be
 * chained. Listen ties the cell's button to a callback, with the offer uid fixed when Listen is
 * called.
 */
using System;
using System.Collections.Generic;
using Things.Models;
using UnityEngine;
using UnityEngine.UI;

namespace DefaultNamespace.ModernShop
{
    /// <summary>
    /// What every offer cell shows: name, description, price or video mark, and its width.
    /// </summary>
    [RequireComponent(typeof(LayoutElement))]
    public abstract class ModernShopBaseCellView : MonoBehaviour
    {
        [SerializeField]
        protected Button _button;
        [SerializeField]
        protected Text _price;
        [SerializeField]
        private Text _name;
        [SerializeField]
        private Text _description;
        [SerializeField]
        private GameObject _video;

        public ModernShopBaseCellView MainSet(Data data)
        {
            // Null texts are shown as empty.
            _name.text = data.Name ?? string.Empty;
            _description.text = data.Description ?? string.Empty;
            _price.text = data.Price ?? string.Empty;
            // ForVideo picks exactly one of the two: the price text or the video mark.
            _price.gameObject.SetActive(!data.ForVideo);
            _video.SetActive(data.ForVideo);
            // RequireComponent ensures the LayoutElement exists, so GetComponent finds it here.
            GetComponent<LayoutElement>().preferredWidth = data.Width;
            // Runs last, so a subclass can override shared state; the appwall cell, for example,
            // sets _button.interactable.
            Set(data);
            return this;
        }

        protected virtual void Set(Data data)
        {
        }

        public void Listen(Action<string> onClick, string uid)
        {
            // Adds a listener and never removes one, so a second call makes one click fire twice.
            _button.onClick.AddListener(() => onClick(uid));
        }

        public class Data
        {
            public string Name;
            public string Description;
            public string Icon;
            public List<Item> Items;
            /// <summary>
            /// Starts with a single 0 in it, not empty.
            /// </summary>
            public List<int> Quantity = new List<int> { 0 };
            public string Price;
            public bool ForVideo;
            public float Width;
            public string ButtonName;
            public bool Enabled;
            public bool IsAlwaysOpen;
        }
    }
}
