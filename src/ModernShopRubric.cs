/*
 * Describes one serializable shop rubric, with its uid, type, icon and cells; the constructor
 * starts the cell list empty so cells can be added.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DefaultNamespace.ModernShop
{
    [Serializable]
    public class ModernShopRubric
    {
        public string Uid;

        public TypeModernShopRubric Type;

        public string Icon;

        public List<ModernShopCell> Cells;

        public ModernShopRubric(string uid, string icon, TypeModernShopRubric type)
        {
            Uid = uid;
            Icon = icon;
            Type = type;
            Cells = new List<ModernShopCell>();
        }
    }
}
