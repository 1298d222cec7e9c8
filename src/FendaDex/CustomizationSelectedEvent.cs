/*
 * Defines the customization_selected analytics event; its constructor adds a building id plus the
 * current and selected asset ids and their integer soft-currency prices, so the parameters are
 * fixed once the object exists.
 */
namespace FendaDex {
    public class CustomizationSelectedEvent : TPAnalyticsEvent {
        public CustomizationSelectedEvent(string buildingId, string currentAssetId, int currentAssetSCPrice, string selectedAssetId, int selectedAssetSCPrice) : base(10) {
            AddParameter("building_id", buildingId);
            AddParameter("current_asset_id", currentAssetId);
            AddParameter("current_asset_sc_price", currentAssetSCPrice);
            AddParameter("selected_asset_id", selectedAssetId);
            AddParameter("selected_asset_sc_price", selectedAssetSCPrice);
        }

        protected override string EventName {
            get { return "customization_selected"; }
        }
    }
}
