/*
 * Chooses the map to return to during a parallel-progression event. The event map loads while the
 * event is active or after the player has won it. Otherwise the player leaves the event, the
 * context resets to default and the main map loads.
 */
using Match3;
using Valroren;
using Valroren.SpecialEvents;

namespace Match3
{
	public class ParallelProgressionMatch3ToMap : StrategyMatch3ToMap
	{
		public const string MAP_EVENT_SCENE_NAME = "EventMapScene";
		public const string MAP_SCENE_NAME = "MapScene";

		public ParallelProgressionMatch3ToMap(Match3ScreenFlowController match3ScreenFlowController) : base(match3ScreenFlowController)
		{
		}

		public override void GoToMap()
		{
			bool isCurrentEventActive = ParallelProgressionPersistence.IsCurrentEventActive();
			// This reduces to "active or won": the negation on the right adds nothing once the
			// left side is false.
			if (isCurrentEventActive || (!isCurrentEventActive && ParallelProgressionPersistence.GetPlayerWon()))
			{
				GameContextController.instance.SetProgressionContext(GameContext.EVENT_PARALLEL_PROGRESSION);
				_match3ScreenFlow.LoadScreen(MAP_EVENT_SCENE_NAME);
			}
			else
			{
				// The event is exited before the context switch, so the main map loads with the
				// event closed.
				SpecialEventsManager.Instance.CurrentParallelEventManager.ExitEvent();
				GameContextController.instance.SetProgressionContext(GameContext.DEFAULT);
				_match3ScreenFlow.LoadScreen(MAP_SCENE_NAME);
			}
		}
	}
}
