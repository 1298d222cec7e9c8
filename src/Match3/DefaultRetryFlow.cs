/*
 * Handles a lost level by consuming a life. While lives remain, it shows either a booster
 * suggestion or the game-over popup. With no lives left, it flags LostAllLives and loads the map.
 */
using ModularBundle;
using FendaDex;

namespace Match3
{
	public class DefaultRetryFlow : StrategyRetryFlow
	{
		public DefaultRetryFlow(Match3ScreenFlowController match3ScreenFlow) : base(match3ScreenFlow)
		{
		}

		public override void TriggerRetryFlow()
		{
			PlayerStatus.ConsumeLifeByGameLose();

			if (PlayerStatus.GetCurrentLives() > 0)
			{
				// With NUMBER_FAIL_TRIES at 4, a try count of 0, 4, 8 and so on qualifies, but
				// only when none of the three classic pre-game boosters is locked. Otherwise the
				// plain game-over popup appears.
				if (ModularBundleManager.instance.GetTriggerNumberOfTries() % NUMBER_FAIL_TRIES == 0 && !PlayerStatus.IsBoosterLocked(BoosterInfo.PreGameBoosters.MORE_MOVES) &&
				!PlayerStatus.IsBoosterLocked(BoosterInfo.PreGameBoosters.LINE_AREA) && !PlayerStatus.IsBoosterLocked(BoosterInfo.PreGameBoosters.RAINBOW))
				{

					//CTA Booster
					var hint = new BoosterHint();
					_match3ScreenFlow.ShowSuggestionBoosterPopup(hint.ChooseHint());
				}
				else
				{
					_match3ScreenFlow.ShowGameOverPopup();
				}
			}
			else
			{
				PlayerStatus.Instance.LostAllLives = true;
				_match3ScreenFlow.LoadMapScene();
			}
		}
	}
}
