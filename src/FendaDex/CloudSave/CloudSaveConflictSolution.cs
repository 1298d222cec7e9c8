/*
 * Choice when local and remote saves conflict: cancel, keep local, or keep remote.
 */
namespace FendaDex.CloudSave
{
    public enum CloudSaveConflictSolution
    {
        Cancel,
        Local,
        Remote
    }
}
