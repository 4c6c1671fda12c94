namespace DefaultNamespace.ModernShop
{
    public static class RedMarkerForModernShopManager
    {
        /// <summary>
        /// Once the Free rubric has been clicked, its red mark stays hidden.
        /// </summary>
        public static bool FreeRubricClicked;
    }
}
