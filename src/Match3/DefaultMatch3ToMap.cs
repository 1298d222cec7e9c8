/*
 * Returns from a match-3 level to the main map: sets the progression context back to default, then
 * loads the map scene.
 */
using Valroren;
using Match3;

namespace Match3
{
	public class DefaultMatch3ToMap : StrategyMatch3ToMap
	{
		public const string MAP_SCENE_NAME = "MapScene";

		public DefaultMatch3ToMap(Match3ScreenFlowController match3ScreenFlowController) : base(match3ScreenFlowController)
		{
		}

		public override void GoToMap()
		{
			GameContextController.instance.SetProgressionContext(GameContext.DEFAULT);
			_match3ScreenFlow.LoadScreen(MAP_SCENE_NAME);
		}
	}
}
