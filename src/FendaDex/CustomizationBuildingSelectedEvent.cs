/*
 * Defines the building_selected analytics event, which records a building's id and its current
 * asset's id and soft-currency price; all three parameters are added in the constructor.
 */
namespace FendaDex {
    public class CustomizationBuildingSelectedEvent : TPAnalyticsEvent {
        public CustomizationBuildingSelectedEvent(string buildingId, string currentAssetId, double currentAssetSCPrice) : base(10) {
            AddParameter("building_id", buildingId);
            AddParameter("current_asset_id", currentAssetId);
            AddParameter("current_asset_sc_price", currentAssetSCPrice);
        }

        protected override string EventName {
            get { return "building_selected"; }
        }
    }
}
