using System;

namespace DefaultNamespace.ModernShop
{
    /// <summary>
    /// This is a serialized offer cell: the offer's uid, how it is drawn, and its row in the rubric.
    /// </summary>
    [Serializable]
    public class ModernShopCell
    {
        public string Uid;

        public TypeModernShopCell Type;

        public string Ribbon;

        public int Line;
    }
}
