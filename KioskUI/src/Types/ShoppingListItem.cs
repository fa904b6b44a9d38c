namespace KioskUI.Types
{
    /// <summary>
    /// One line of the shopping cart: a planogram product and how many of it are bought.
    /// </summary>
    public class ShoppingListItem
    {
        public ShoppingListItem(int quantity, KioskPlanogramProduct cartItem)
        {
            Quantity = quantity;
            CartItem = cartItem;
        }

        public int Quantity { get; private set; }

        public KioskPlanogramProduct CartItem { get; private set; }

        public void setNewQuantity(int quantity)
        {
            Quantity = quantity;
        }
    }
}
