/*
 * Contract for map customization persistence: record bought options, update element states, commit
 * changes, and read states and available or bought options per object.
 */
using System.Collections.Generic;

namespace Valroren.CityBuilding.Persistence
{
    public interface IMapPersistence
    {
        void SetBoughtCustomizationOption(string objectId, string optionId, bool bought);

        void UpdateMapElementState(string objectId, string stateId, string optionId);

        void CommitChanges();

        MapElementState GetMapElementStateByObjectId(string objectId);

        IEnumerable<string> GetAvailableCustomizationOptions(string objectId);

        IEnumerable<string> GetBoughtCustomizationOptions(string objectId);
    }
}
