using System;

namespace Valroren.RemoteConfig
{
    /// <summary>
    /// Tutorial settings read from remote config. isSpotlightEnabled is a string, not a bool, so
    /// readers must convert it, as PreGameScreenFlow does with StringUtils.ToBool.
    /// </summary>
    [Serializable()]
    public class Match3TutorialRemoteConfig : GenericRemoteConfig<Match3TutorialRemoteConfig>
    {
        // match3Basic
        public int match3Basic;
        // SpecialPiecesLine
        public int specialPiecesLine;
        // specialPiecesCross
        public int specialPiecesCross;
        // Drink
        public int drink;
        // Popsicle
        public int popsicle;
        // Sea Horse
        public int seaHorse;
        // Coconut
        public int coconut;
        // Bubble
        public int bubble;
        // Twig
        public int twig;
        // Pearl
        public int pearl;
        // Teleport
        public int teleport;
        // PopsicleLine
        public int popsicleLine;
        // Rainbow
        public int rainbow;
        // Jam
        public int jam;
        // Jamline
        public int jamline;
        // Box
        public int box;
        // rope
        public int rope;
        // Is Spotlight Enabled
        public string isSpotlightEnabled;
    }
}
