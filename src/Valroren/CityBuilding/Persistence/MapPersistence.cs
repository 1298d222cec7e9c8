/*
 * Implements map persistence over two stores. Element states go through MapDB, and bought
 * customization options live in a dictionary from object id to option ids that is loaded from the
 * serializer at construction. State updates and bought-option changes stay in memory until
 * CommitChanges writes the pending MapDB rows and saves the whole dictionary. Reads fall back to
 * the element pool: an object with no stored row gets its config's initial state, and the
 * available options are the defaults plus the bought ones.
 */
using System.Collections.Generic;
using FendaDex;
using FendaDex.Persistence;

namespace Valroren.CityBuilding.Persistence
{
    public class MapPersistence : IMapPersistence
    {
        private const string BOUGHT_ELEMENTS_KEY = "CustomizationBoughtElements";

        private readonly IMapElementsPool mapElementsPool;
        private readonly MapDB mapDb;
        private readonly TPObjectSerializer objectSerializer;

        /// <summary>
        /// Maps object id to bought option ids; an absent id means nothing is bought. It is saved
        /// whole by CommitChanges.
        /// </summary>
        private Dictionary<string, List<string>> boughtElements;

        public MapPersistence(IMapElementsPool pool)
        {
            mapElementsPool = pool;
            mapDb = MapDB.GetDB();
            objectSerializer = TPObjectSerializer.Instance;

            boughtElements = objectSerializer.LoadAndDeserialize<Dictionary<string, List<string>>>(BOUGHT_ELEMENTS_KEY);
            // A null load starts an empty dictionary, so later lookups need no null checks.
            if (boughtElements == null)
            {
                boughtElements = new Dictionary<string, List<string>>();
            }
        }

        public void SetBoughtCustomizationOption(string objectId, string optionId, bool bought)
        {
            if (string.IsNullOrEmpty(objectId) || string.IsNullOrEmpty(optionId))
            {
                return;
            }

            List<string> boughtOptions;
            if (!boughtElements.TryGetValue(objectId, out boughtOptions))
            {
                // Unbuying for an object with no list does nothing, so no empty entry is created.
                if (!bought)
                {
                    return;
                }

                boughtOptions = new List<string>();
                boughtElements.Add(objectId, boughtOptions);
            }

            // Duplicates are skipped, so buying twice keeps one entry; unbuying removes the id if
            // present.
            if (bought && !boughtOptions.Contains(optionId))
            {
                boughtOptions.Add(optionId);
            }
            else if (!bought)
            {
                boughtOptions.Remove(optionId);
            }
        }

        public void UpdateMapElementState(string objectId, string stateId, string optionId)
        {
            // A null option becomes an empty string, matching the default for unsaved elements;
            // passing false defers the database write to CommitChanges.
            mapDb.UpdateOrCreateMapElement(objectId, stateId, optionId ?? string.Empty, false);
        }

        public void CommitChanges()
        {
            mapDb.CommitMapElements();
            objectSerializer.SerializeAndSave(BOUGHT_ELEMENTS_KEY, boughtElements);
        }

        public MapElementState GetMapElementStateByObjectId(string objectId)
        {
            MapElementState state = mapDb.GetMapElement(objectId);
            if (state != null)
            {
                return state;
            }

            // With no stored row, a default is built from the config's initial state and is not
            // saved.
            MapElementConfig config = mapElementsPool.GetMapElement(objectId);
            if (config == null)
            {
                FenleLix.LogError(string.Format("MapPersistence: There is no map element {0}", objectId));
                return null;
            }

            return new MapElementState
            {
                ObjectId = objectId,
                CurrentStateId = config.InitialState,
                CurrentOptionId = string.Empty
            };
        }

        public IEnumerable<string> GetAvailableCustomizationOptions(string objectId)
        {
            List<string> availableOptions = new List<string>();

            MapElementConfig config = mapElementsPool.GetMapElement(objectId);
            if (config == null || config.CustomizableState == null || config.CustomizableState.Options == null)
            {
                return availableOptions;
            }

            List<string> boughtOptions = GetBoughtOptionsList(objectId);
            foreach (CustomizableOption option in config.CustomizableState.Options)
            {
                // Order follows the config's option list: default and bought options are returned,
                // while an unbought non-default option is not.
                if (option.AvailableByDefault || boughtOptions.Contains(option.OptionId))
                {
                    availableOptions.Add(option.OptionId);
                }
            }

            return availableOptions;
        }

        public IEnumerable<string> GetBoughtCustomizationOptions(string objectId)
        {
            // Returns a copy so callers cannot alter the stored list.
            return new List<string>(GetBoughtOptionsList(objectId));
        }

        private List<string> GetBoughtOptionsList(string objectId)
        {
            List<string> boughtOptions;
            // A missing or null entry reads as a fresh empty list that is not stored in the
            // dictionary.
            if (!boughtElements.TryGetValue(objectId, out boughtOptions) || boughtOptions == null)
            {
                return new List<string>();
            }

            return boughtOptions;
        }
    }
}
