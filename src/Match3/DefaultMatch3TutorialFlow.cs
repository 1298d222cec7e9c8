/*
 * Decides which tutorial popup, if any, to show on the current stage. InitTutorial reads the
 * tutorial remote config once and fills the inherited _tutorialStages table, which maps each
 * tutorial type to the stage index where it appears. CheckForTutorial compares the player's
 * current stage index with that table and asks the screen flow controller to show the first
 * matching popup. InitTutorial must run before CheckForTutorial, because an empty table shows
 * nothing.
 */
using Match3;
using Valroren.RemoteConfig;
using FendaDex;

namespace Match3
{
	public class DefaultMatch3TutorialFlow : StrategyMatch3TutorialFlow
	{
		public DefaultMatch3TutorialFlow(Match3ScreenFlowController match3ScreenFlow) : base(match3ScreenFlow)
		{
		}

		public override void InitTutorial()
		{
			// Visits every integer from 0 up to, but not including, the value of none and casts
			// each one to a tutorial type, so none itself never gets an entry.
			int max = (int) Match3TutorialPopup.TutorialType.none;
			// Declared outside the loop, so a case that assigns nothing (bubble2, jam2 or default)
			// adds the value left over from the previous index.
			int stageToShow = 0;
			Match3TutorialRemoteConfig match3TutorialRemoteConfig = GenericRemoteConfig<Match3TutorialRemoteConfig>.GetConfig();
			for (int i = 0; i < max; ++i)
			{
				Match3TutorialPopup.TutorialType tutorialType = (Match3TutorialPopup.TutorialType)i;
				switch (tutorialType)
				{
					case Match3TutorialPopup.TutorialType.match3Basic:
						stageToShow = match3TutorialRemoteConfig.match3Basic;
						break;
					case Match3TutorialPopup.TutorialType.specialPiecesLine:
						stageToShow = match3TutorialRemoteConfig.specialPiecesLine;
						break;
					case Match3TutorialPopup.TutorialType.specialPiecesCross:
						stageToShow = match3TutorialRemoteConfig.specialPiecesCross;
						break;
					case Match3TutorialPopup.TutorialType.drink:
						stageToShow = match3TutorialRemoteConfig.drink;
						break;
					case Match3TutorialPopup.TutorialType.popsicle:
						stageToShow = match3TutorialRemoteConfig.popsicle;
						break;
					case Match3TutorialPopup.TutorialType.seaHorse:
						stageToShow = match3TutorialRemoteConfig.seaHorse;
						break;
					case Match3TutorialPopup.TutorialType.coconut:
						stageToShow = match3TutorialRemoteConfig.coconut;
						break;
					case Match3TutorialPopup.TutorialType.bubble:
						stageToShow = match3TutorialRemoteConfig.bubble;
						break;
					case Match3TutorialPopup.TutorialType.bubble2:
						break;
					case Match3TutorialPopup.TutorialType.twig:
						stageToShow = match3TutorialRemoteConfig.twig;
						break;
					case Match3TutorialPopup.TutorialType.pearl:
						stageToShow = match3TutorialRemoteConfig.pearl;
						break;
					case Match3TutorialPopup.TutorialType.teleport:
						stageToShow = match3TutorialRemoteConfig.teleport;
						break;
					case Match3TutorialPopup.TutorialType.popsicleLine:
						stageToShow = match3TutorialRemoteConfig.popsicleLine;
						break;
					case Match3TutorialPopup.TutorialType.rainbow:
						stageToShow = match3TutorialRemoteConfig.rainbow;
						break;
					case Match3TutorialPopup.TutorialType.jam:
						stageToShow = match3TutorialRemoteConfig.jam;
						break;
					case Match3TutorialPopup.TutorialType.jam2:
						break;
					case Match3TutorialPopup.TutorialType.jamline:
						stageToShow = match3TutorialRemoteConfig.jamline;
						break;
					case Match3TutorialPopup.TutorialType.box:
						stageToShow = match3TutorialRemoteConfig.box;
						break;
					case Match3TutorialPopup.TutorialType.rope:
						stageToShow = match3TutorialRemoteConfig.rope;
						break;
					default:
						// An index with no matching case is logged and still added below, carrying
						// the previous stage value.
						FenleLix.LogError("Match3ScreenFlow: Invalid tutorial index");
						break;
				}
				// Dictionary.Add throws on a key that is already present, so a second InitTutorial
				// call on the same instance throws here.
				_tutorialStages.Add((Match3TutorialPopup.TutorialType)i, stageToShow);
			}
		}

		public override void CheckForTutorial()
		{
			int stageId = PlayerStatus.GetCurrentStageIndex();
			foreach (Match3TutorialPopup.TutorialType tutorialType in _tutorialStages.Keys)
			{
				int tutIndex = (int)tutorialType;
				// Example: if the config gives drink 12 and the player is on stage 12, the drink
				// popup shows. The return stops at the first match, so two types sharing a stage
				// never both show in one call.
				if (_tutorialStages[(Match3TutorialPopup.TutorialType)tutIndex] == stageId)
				{
					_match3ScreenFlow.ShowTutorialPopup((Match3TutorialPopup.TutorialType)tutIndex);
					return;
				}
			}
		}

	}
}
