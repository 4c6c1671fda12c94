/*
 * Builds the shop panel in code and keeps track of what it built. Each tab gets its child objects
 * in a fixed order, so tab parts are later found by child index. Offer rows are children of the
 * offers area, and cells go under a row, or straight under the offers area for mail. Every cell
 * made through AddCell is tracked in _cells, so DestroyCells can remove them together, while rows
 * are tracked in _lines, which can also be set from outside. Attach and Detach move the panel
 * under a parent and back while switching it on and off.
 */
using System;
using System.Collections.Generic;
using Other.UISupport;
using Things.Models;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace DefaultNamespace.ModernShop
{
    /// <summary>
    /// The shop panel on screen: a tab per rubric and the offers area with its rows of cells.
    /// Each tab holds, in order, its name, the Soon label, the top and bottom lines, the red mark,
    /// the mail counter and the selection mark.
    /// </summary>
    public class ModernShopView : MonoBehaviour
    {
        /// <summary>
        /// Child indexes within a tab. Index 0 is the name, which is made first. These must match
        /// the order of the loop in CreateRubricButton.
        /// </summary>
        private const int Soon = 1, TopLine = 2, BottomLine = 3, RedMark = 4, Counter = 5, Selected = 6;

        [SerializeField]
        private Transform _tabs;
        [SerializeField]
        private ModernShopScrollRect _offers;

        /// <summary>
        /// Filled when the host injects this view's game object. Create needs it to inject each new
        /// cell.
        /// </summary>
        [Inject]
        private DiContainer _container;

        private readonly List<Button> _rubricButtons = new List<Button>();
        private readonly List<GameObject> _cells = new List<GameObject>();
        /// <summary>
        /// Starts empty, so DestroyLines works before any CreateLines.
        /// </summary>
        private GameObject[] _lines = new GameObject[0];

        public void Attach(Transform parent)
        {
            transform.SetParent(parent);
            gameObject.SetActive(true);
        }

        public void Detach()
        {
            gameObject.SetActive(false);
            transform.SetParent(null);
        }

        /// <summary>
        /// A clicked tab hands on the rubric uid at its position.
        /// </summary>
        public void Listen(Action<string> onClick, List<string> rubrics)
        {
            // Runs over the tabs, so rubrics needs at least as many uids as there are tabs or it
            // throws; extra uids are ignored. Copying the uid inside the loop gives each listener
            // its own value.
            for (var i = 0; i < _rubricButtons.Count; i++)
            {
                var uid = rubrics[i];
                _rubricButtons[i].onClick.AddListener(() => onClick(uid));
            }
            _offers.GetComponent<ScrollRect>().onValueChanged.AddListener(_offers.OnScroll);
        }

        public void Unlisten()
        {
            // Removes every listener on each tab, including any not added by Listen.
            _rubricButtons.ForEach(x => x.onClick.RemoveAllListeners());
            _offers.GetComponent<ScrollRect>().onValueChanged.RemoveAllListeners();
        }

        public void CreateRubricButton(string name, string icon)
        {
            // The tab's own Image holds the icon. Child 0 is the name, followed by the six parts,
            // all hidden at first.
            var tab = AddChild(_tabs, "tab");
            UISupport.SetSprite(tab.AddComponent<Image>(), icon);
            AddChild(tab.transform, "name").AddComponent<Text>().text = name;
            foreach (var part in new[] { "soon", "line_top", "line_bottom", "red_mark", "counter", "selected" })
            {
                AddChild(tab.transform, part).SetActive(false);
            }
            // The Button is added last. Tab order in this list is creation order, and that is the
            // rubric index used by the methods below.
            _rubricButtons.Add(tab.AddComponent<Button>());
        }

        public void DestroyRubricButtons()
        {
            _rubricButtons.ForEach(x => Destroy(x.gameObject));
            _rubricButtons.Clear();
        }

        public void SetRubricSoon(int index, string text)
        {
            SetTabPart(index, Soon, true, text);
        }

        public void SetRubricLines(int index, bool top, bool bottom)
        {
            SetTabPart(index, TopLine, top);
            SetTabPart(index, BottomLine, bottom);
        }

        public void SetRedMarkOnRubric(int index, bool active)
        {
            SetTabPart(index, RedMark, active);
        }

        public void SetMailCounter(int index, int count)
        {
            // The counter shows only for a positive count, but its text is set either way; a count
            // of 0 leaves it hidden with "0".
            SetTabPart(index, Counter, count > 0, count.ToString());
        }

        public void SelectRubric(int index)
        {
            // Selects exactly one tab; an index outside the range leaves none selected.
            for (var i = 0; i < _rubricButtons.Count; i++)
            {
                SetTabPart(i, Selected, i == index);
            }
        }

        public void CreateLines(int amount)
        {
            // Old rows are removed before new ones are made.
            DestroyLines();
            _lines = new GameObject[amount];
            for (var i = 0; i < amount; i++)
            {
                _lines[i] = AddChild(_offers.transform, "line");
            }
        }

        public void RecieveLines(GameObject[] lines)
        {
            // Whether DestroyLines later removes these rows depends only on whether their parent
            // is the offers area.
            _lines = lines;
        }

        /// <summary>
        /// Only the rows made here go; rows received from another window stay.
        /// </summary>
        public void DestroyLines()
        {
            Array.ForEach(Array.FindAll(_lines, x => x.transform.parent == _offers.transform), Destroy);
            _lines = new GameObject[0];
        }

        public void DestroyCells()
        {
            // Removes every tracked cell, both row cells and mail cells. The rows themselves are
            // left to DestroyLines.
            _cells.ForEach(Destroy);
            _cells.Clear();
        }

        public T Create<T>(int line) where T : ModernShopBaseCellView
        {
            // The cell object is named after its type, for example ModernShopAppwallCellView. line
            // must be below the number of rows.
            var cell = AddCell(_lines[line].transform, typeof(T).Name).AddComponent<T>();
            _container.InjectGameObject(cell.gameObject);
            return cell;
        }

        public void DeactivateLast()
        {
            // Hides the most recently created cell; with no cells, this throws.
            _cells[_cells.Count - 1].SetActive(false);
        }

        public void CreateEmptyMailCell(string text)
        {
            AddCell(_offers.transform, "mail_empty").AddComponent<Text>().text = text;
        }

        /// <summary>
        /// The take button shows only when inGame is true. The index is fixed when the cell is
        /// built, so it matches the message list only until that list changes.
        /// </summary>
        public void CreateMailCell(Item item, int quantity, string name, Action<int> onTake, int index, bool inGame)
        {
            var cell = AddCell(_offers.transform, "mail_cell");
            UISupport.SetSprite(cell.AddComponent<Image>(), item.Icon);
            AddChild(cell.transform, "name").AddComponent<Text>().text = name;
            AddChild(cell.transform, "amount").AddComponent<Text>().text = quantity.ToString();
            var take = AddChild(cell.transform, "take");
            take.SetActive(inGame);
            take.AddComponent<Button>().onClick.AddListener(() => onTake(index));
        }

        private void SetTabPart(int index, int part, bool active, string text = null)
        {
            // part is one of the child indexes above.
            var child = _rubricButtons[index].transform.GetChild(part).gameObject;
            child.SetActive(active);
            // Null text leaves the part's text alone. The first text set on a part adds its Text
            // component; the first SetRubricSoon, for example, does this.
            if (text != null)
            {
                (child.GetComponent<Text>() ?? child.AddComponent<Text>()).text = text;
            }
        }

        /// <summary>
        /// Does not track the child, unlike AddCell.
        /// </summary>
        private static GameObject AddChild(Transform parent, string name)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent);
            return child;
        }

        private GameObject AddCell(Transform parent, string name)
        {
            var cell = AddChild(parent, name);
            _cells.Add(cell);
            return cell;
        }

        public class Thing
        {
            public readonly Item Item;

            public readonly int Quantity;

            public Thing(Item item, int quantity)
            {
                Item = item;
                Quantity = quantity;
            }
        }
    }
}
