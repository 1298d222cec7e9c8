/*
 * Contract for one parameterless player status setup step.
 */
namespace Match3
{
    public interface IMatch3PlayerStatusSetup
    {
        void Setup();
    }
}
