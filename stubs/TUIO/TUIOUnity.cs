// Stand-in for DigitalCookie's TUIO for Unity (plain): the game only imports the namespace, so it holds nothing the game can call.
namespace DigitalCookie.TUIOUnity
{
    internal static class TUIOUnityNamespace
    {
    }
}
