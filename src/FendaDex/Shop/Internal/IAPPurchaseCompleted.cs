/*
 * Callback given a purchase's success flag and a PurchaseFailureReason.
 */
using UnityEngine.Purchasing;

namespace FendaDex.Shop.Internal
{
    public delegate void IAPPurchaseCompleted(bool succeeded, PurchaseFailureReason reason);
}
