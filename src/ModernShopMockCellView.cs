using DefaultNamespace.ModernShop;

namespace ModernShop.Cells
{
    /// <summary>
    /// An empty cell that pads a row.
    /// </summary>
    public class ModernShopMockCellView : ModernShopBaseCellView
    {
    }
}
