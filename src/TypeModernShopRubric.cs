/*
 * Kinds of rubric that GetRubricTypes reports for each entry.
 */
namespace DefaultNamespace.ModernShop
{
    public enum TypeModernShopRubric
    {
        Ordinary,
        Soon,
        Mail,
        ShopInCraft
    }
}
