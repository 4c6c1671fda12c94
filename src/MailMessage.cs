namespace DefaultNamespace.ModernShop.Mail
{
    /// <summary>
    /// An item and its amount waiting in the mail.
    /// </summary>
    public class MailMessage
    {
        public readonly string Item;

        public readonly int Quantity;

        public MailMessage(string item, int quantity)
        {
            Item = item;
            Quantity = quantity;
        }
    }
}
