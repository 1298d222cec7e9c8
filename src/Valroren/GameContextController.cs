/*
 * Lazily created singleton holding the current context and a separate progression context.
 * SetCurrentContext can update both or only the current one, so the two may differ; both start at
 * DEFAULT.
 */
namespace Valroren
{
    public class GameContextController
    {
        private static GameContextController _instance;

        public static GameContextController instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new GameContextController();
                }
                return _instance;
            }
        }

        public GameContext currentContext { get; private set; }

        public GameContext progressionContext { get; private set; }

        public void SetCurrentContext(GameContext context, bool setProgressionContext)
        {
            currentContext = context;
            // Passing false leaves progressionContext as it was, so setting
            // EVENT_PARALLEL_PROGRESSION this way keeps a DEFAULT progression context.
            if (setProgressionContext)
            {
                SetProgressionContext(context);
            }
            FendaDex.FenleLix.Log("[GameContextController] Current context " + context);
        }

        public void SetProgressionContext(GameContext context)
        {
            progressionContext = context;
        }

        public bool IsContextActive(GameContext context)
        {
            return currentContext == context;
        }
    }
}
