/*
 * An empty class whose instance the host binds in its container.
 */
namespace DefaultNamespace.ModernShop.Other
{
    public class BackpackExtender
    {
    }
}
