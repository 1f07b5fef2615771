/*
 * Basket actions: none, removal from the basket, or moving into it.
 */
namespace Lanlavik.PV.Core.Mobility
{
    public enum BasketAction
    {
        None,
        RemoveFromBasket,
        MoveToBasket
    }
}
