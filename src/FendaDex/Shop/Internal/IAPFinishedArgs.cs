/*
 * Event data telling whether an in-app purchase succeeded, set only in the constructor.
 */
using System;

namespace FendaDex.Shop.Internal
{
    public class IAPFinishedArgs : EventArgs
    {
        public IAPFinishedArgs(bool succeeded)
        {
            Succeeded = succeeded;
        }

        public bool Succeeded { get; private set; }
    }
}
