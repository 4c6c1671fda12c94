/*
 * Read-only queries over the rubric list. A rubric index is its position in Rubrics, and the name,
 * icon and type lists line up with it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DefaultNamespace.ModernShop
{
    /// <summary>
    /// The shop's rubrics in their order, as read from ModernShopData.json.
    /// </summary>
    [Serializable]
    public class ModernShopData
    {
        public List<ModernShopRubric> Rubrics = new List<ModernShopRubric>();

        public List<string> GetRubricNames()
        {
            return Rubrics.Select(x => x.Uid).ToList();
        }

        public List<string> GetRubricIcons()
        {
            return Rubrics.Select(x => x.Icon).ToList();
        }

        public List<TypeModernShopRubric> GetRubricTypes()
        {
            return Rubrics.Select(x => x.Type).ToList();
        }

        public int GetRubricPosition(string uid)
        {
            // Gives -1 for a uid that no rubric has.
            return Rubrics.FindIndex(x => x.Uid == uid);
        }

        public int GetAmountLinesInRubric(int index)
        {
            return Rubrics[index].Cells.Count == 0 ? 0 : Rubrics[index].Cells.Max(x => x.Line) + 1;
        }

        public List<ModernShopCell> GetCells(int index, int line)
        {
            // The cells of one row, in their order in the data; an empty row gives an empty list.
            return Rubrics[index].Cells.FindAll(x => x.Line == line);
        }
    }
}
