/*
 * Kinds of offer cell that the rubric data can give each ModernShopCell.
 */
namespace DefaultNamespace.ModernShop
{
    public enum TypeModernShopCell
    {
        Small,
        Big,
        OneItem,
        Timer,
        Appwall,
        RandomSmall,
        SuperBox,
        SuperBoxFree,
        SmallFree
    }
}
