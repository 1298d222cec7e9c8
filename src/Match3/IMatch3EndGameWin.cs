/*
 * Contract with a single method that commits a stage clear.
 */
namespace Match3
{
    public interface IMatch3EndGameWin
    {
        void CommitStageClear();
    }
}
