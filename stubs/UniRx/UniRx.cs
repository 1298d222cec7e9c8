// Stand-in for UniRx (plain): the game only imports the namespace, so it holds nothing the game can call.
namespace UniRx
{
    internal static class UniRxNamespace
    {
    }
}
