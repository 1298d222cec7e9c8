/*
 * Asset holding a list of match patterns plus a basic pattern, with a dictionary view that maps
 * each list index to its pattern.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Match3
{
    [CreateAssetMenu()]
    public class MatchPatternsConfig : ScriptableObject
    {
        //Property to have access to a match pattern, given its index in the patterns list
        private Dictionary<int, MatchPattern> _knownPieces;
        /// <summary>
        /// Built on first access only; later changes to patterns are not reflected in the cached
        /// dictionary.
        /// </summary>
        public Dictionary<int, MatchPattern> knownPatterns
        {
            get
            {
                if(_knownPieces == null)
                {
                    _knownPieces = new Dictionary<int, MatchPattern>();

                    for ( int i = 0; i < patterns.Count; i++ )
                    {
                        _knownPieces[i] = patterns[i];
                    }
                }

                return _knownPieces;
            }
        }

        public List<MatchPattern> patterns;

        [Tooltip("Most basic pattern config.\n e.g. 3 pieces line")]
        public MatchPattern basicPattern;
    }
}
