/*
 * Serializable config entry that declares no fields.
 */
using System;

namespace FendaDex.Shop
{
    [Serializable]
    public class TPCreditConfigEntry
    {
    }
}
