/*
 * Serializable wrapper holding a single credit type.
 */
using System;

namespace FendaDex.Shop
{
    [Serializable]
    public class TPSerialCredit
    {
        public TPCreditType Type;
    }
}
