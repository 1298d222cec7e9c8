/*
 * Contract for reading, setting and adding amounts per credit type, each tagged with a source.
 */
using System.Collections.Generic;

namespace FendaDex
{
    public interface ICredits
    {
        void SetCredits(TPCreditType type, double value, string source);

        double GetCreditValue(TPCreditType type);

        void AddCredits(IDictionary<TPCreditType, double> credits, string sourceName);
    }
}
