/*
 * Base tutorial strategy. It stores the screen flow controller and an empty stage table, and
 * leaves both methods as no-ops.
 */
using System.Collections.Generic;
using Match3;

namespace Match3
{
	public class StrategyMatch3TutorialFlow : IMatch3TutorialFlow
	{
		protected Match3ScreenFlowController _match3ScreenFlow;
		/// <summary>
		/// Maps each tutorial type to the stage index at which it shows. It stays empty until a
		/// subclass fills it.
		/// </summary>
		protected Dictionary<Match3TutorialPopup.TutorialType, int> _tutorialStages;

		public StrategyMatch3TutorialFlow(Match3ScreenFlowController match3ScreenFlow)
		{
			_match3ScreenFlow = match3ScreenFlow;
			_tutorialStages = new Dictionary<Match3TutorialPopup.TutorialType, int>();
		}

		public virtual void InitTutorial()
		{
		}

		public virtual void CheckForTutorial()
		{
		}
	}
}
