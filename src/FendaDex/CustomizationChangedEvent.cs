/*
 * Defines the customization_changed analytics event, which records a building's previous and newly
 * selected asset ids with their integer soft-currency prices; every parameter is added in the
 * constructor, so an instance carries them from creation.
 */
namespace FendaDex {
    public class CustomizationChangedEvent : TPAnalyticsEvent {
        public CustomizationChangedEvent(string buildingId, string previousAssetId, int previousAssetSCPrice, string selectedAssetId, int selectedAssetSCPrice) : base(10) {
            AddParameter("building_id", buildingId);
            AddParameter("previous_asset_id", previousAssetId);
            AddParameter("previous_asset_sc_price", previousAssetSCPrice);
            AddParameter("selected_asset_id", selectedAssetId);
            AddParameter("selected_asset_sc_price", selectedAssetSCPrice);
        }

        protected override string EventName {
            get { return "customization_changed"; }
        }
    }
}
