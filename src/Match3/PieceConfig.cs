/*
 * Indexes the piece entries of a match-3 board by id and by special-piece kind, and finds the ids
 * of particular piece types by their flags and names. Each index or id is built lazily on first
 * access from the entries list and then cached. Entries added or changed after a cache is filled
 * are not seen by it. Special-piece lookups go through knownSpecialPieces, bubble lookups through
 * a separate map, and random picks draw on UnityEngine.Random.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Match3 {
    [CreateAssetMenu]
    public class PieceConfig : ScriptableObject {
        public List<PieceConfigEntry> entries;

        Dictionary<int, PieceConfigEntry> _knownPieces;
        public Dictionary<int, PieceConfigEntry> knownPieces {
            get {
                // Entries with id -1 are logged but still stored under key -1, and when two
                // entries share an id the later one replaces the earlier.
                if (_knownPieces == null) {
                    _knownPieces = new Dictionary<int, PieceConfigEntry>();
                    foreach (var e in entries) {
                        if (e.id == -1) {
                            FendaDex.FenleLix.LogError("Piece id is not defined");
                        } 
                        _knownPieces[e.id] = e;
                    }
                }
                return _knownPieces;
            }
        }

        Dictionary<KeyValuePair<int, DestroyMethod>, PieceConfigEntry> _knownSpecialPieces;

        public Dictionary<KeyValuePair<int, DestroyMethod>, PieceConfigEntry> knownSpecialPieces {
            get {
                if (_knownSpecialPieces == null) {
                    _knownSpecialPieces = new Dictionary<KeyValuePair<int, DestroyMethod>, PieceConfigEntry>();
                    foreach (var e in entries) {

                        if (e.id == -1) {
                            FendaDex.FenleLix.LogError("Piece id is not defined");
                        }
                        if (e.special) {
                            // A rainbow entry is registered once per matchable default piece, so
                            // it is found with any of their matchableIds: normal pieces with
                            // matchableIds 1, 2 and 3 give keys (1, Rainbow), (2, Rainbow) and (3,
                            // Rainbow), all mapping to this one entry.
                            if (e.destroyMethod == DestroyMethod.Rainbow) {
                                var normalPieces = entries.Where(piece => piece.destroyMethod == DestroyMethod.Default && piece.matchable);
                                foreach (var normalPiece in normalPieces) {
                                    var kvp = new KeyValuePair<int, DestroyMethod>(normalPiece.matchableId, e.destroyMethod);
                                    _knownSpecialPieces[kvp] = e;
                                }
                            } else {
                                var kvp = new KeyValuePair<int, DestroyMethod>(e.matchableId, e.destroyMethod);
                                _knownSpecialPieces[kvp] = e;
                            }
                        }
                    }
                }
                return _knownSpecialPieces;
            }
        }
                
        /// <summary>
        /// Returns the id of the special piece for this matchableId and kind. It returns -1 when
        /// specialType is Default, when matchableId is -1, or when no special entry has that key;
        /// tmpKey is a field reused as the lookup key.
        /// </summary>
        public int GetSpecialPieceId(int matchableId, DestroyMethod specialType) {
            if (specialType != DestroyMethod.Default && matchableId != -1) {
                tmpKey = new KeyValuePair<int, DestroyMethod>(matchableId, specialType);
                if (knownSpecialPieces.ContainsKey(tmpKey)) {
                    return knownSpecialPieces[tmpKey].id;
                }
            }
            return -1;
        }

        KeyValuePair<int, DestroyMethod> tmpKey;
        
        
        int _generalBubbleId;
        public int generalBubbleId {
            get {
                // Zero marks the id as not yet found, so an entry whose id is 0 is searched for
                // again on each access. First throws InvalidOperationException when no entry
                // matches; the general bubble is the bubble entry whose matchableId is -1.
                if (_generalBubbleId == 0) {
                    _generalBubbleId = entries.First(p => p.isBubble && p.matchableId == -1).id;
                }
                return _generalBubbleId;
            }
        }
        int _rainbowId;
        public int RainbowId {
            get {
                if (_rainbowId == 0) {
                    _rainbowId = entries.First(p => p.destroyMethod == DestroyMethod.Rainbow).id;
                }
                return _rainbowId;
            }
        }
        /// <summary>
        /// This field is public, so a nonzero value already stored in it is returned by CoconutId
        /// without any search.
        /// </summary>
        public int _coconutId;


        public int CoconutId {
            get {
                // Takes the first entry that is destructible, is destroyed by adjacent clears, can
                // destroy adjacent pieces, is swappable and is not matchable.
                if (_coconutId == 0) {
                    _coconutId = entries.First(p => {
                        return p.destructible && p.adjacentDestructible && p.canDestroyAdjacencies && p.swappable && !p.matchable;
                    }).id;
                }
                return _coconutId;
            }
        }
        
        int _juiceId;
        
        public int JuiceId {
            get {
                if (_juiceId == 0) {
                    _juiceId = entries.First(p => p.vanish).id;
                }
                return _juiceId;
            }
        }
        
        public int _twig1Id;
        
        public int twig1Id {
            get {
                // The name must equal object_twig exactly here, while TwigPieces accepts any name
                // that contains it; as with _coconutId, a nonzero stored value skips the search.
                if (_twig1Id == 0) {
                    _twig1Id = entries.First(p => {
                        return p.destructible && p.layer == 2 && p.canDestroyAdjacencies && p.name.Equals("object_twig");
                    }).id;
                }
                return _twig1Id;
            }
        }
        
        int pearlId;
        
        public int PearlId {
            get {
                if (pearlId == 0) {
                    pearlId = entries.First(p => {
                        return p.destructible && p.adjacentDestructible && p.name.Equals("object_pearl");
                    }).id;
                }
                return pearlId;
            }
        }
        
        
        Dictionary<int,int> bubblePieces;

        /// <summary>
        /// On first call, builds a map from matchableId to id for every bubble entry. Add throws if
        /// two bubble entries share a matchableId, and the final lookup throws KeyNotFoundException
        /// for a matchableId with no bubble.
        /// </summary>
        public int GetBubblePieceId(int matchableId) {
            if (bubblePieces == null) {
                bubblePieces = new Dictionary<int, int>();
                for (int i = 0; i < entries.Count; i++) {
                    if (entries[i].isBubble) {
                        bubblePieces.Add(entries[i].matchableId, entries[i].id);
                    }
                }
            }
            return bubblePieces[matchableId];
        }
        List<int> _basicPieces = new List<int>();
        public List<int> BasicPieces {
            get {
                // The list is refilled only while it is empty, so with no basic entries the query
                // runs on each access. The same list object is returned every time, so a caller
                // that changes it changes later results.
                if (_basicPieces == null || _basicPieces.Count == 0) {
                    _basicPieces.AddRange(
                        entries.Where(p => p.isBasic).Select(p => p.id).ToList()
                    );
                }
                return _basicPieces;
            }
        }

        List<int> _twigPieces = new List<int>();
        public List<int> TwigPieces {
            get {
                if (_twigPieces == null || _twigPieces.Count == 0) {
                    _twigPieces.AddRange(
                        entries.Where(p => p.destructible && p.layer == 2 && 
                        p.canDestroyAdjacencies && p.name.Contains("object_twig")).Select(p => p.id).ToList()
                    );
                }
                return _twigPieces;
            }
        }

        List<int> pearlPieces = new List<int>();
        public List<int> PearlPieces {
            get {
                if (pearlPieces == null || pearlPieces.Count == 0) {
                    pearlPieces.AddRange(
                        entries.Where(p => p.destructible && p.adjacentDestructible && p.name.Contains("object_pearl")).Select(p => p.id).ToList()
                    );
                }
                return pearlPieces;
            }
        }

        public int GetRandomBasicPieceId() {
            var list = BasicPieces;
            // The int overload of Random.Range excludes its upper bound, giving an index from 0 to
            // Count - 1. At least one basic entry must exist for list[index] to be valid.
            int index = UnityEngine.Random.Range(0, list.Count);
            return list[index];
        }

        /// <summary>
        /// An id of -1 short-circuits to false; any other id must be in knownPieces or the indexer
        /// throws KeyNotFoundException.
        /// </summary>
        public bool IsBubble(int pieceId) {
            return pieceId != -1 && knownPieces[pieceId].isBubble;
        }        

        public bool isSpecial(int pieceId) {
            return pieceId != -1 && knownPieces[pieceId].special;
        }

        /// <summary>
        /// Picks one of specials with equal chance and resolves it through GetSpecialPieceId, so
        /// the result is -1 when that kind has no entry for matchableId. specials must hold at
        /// least one value.
        /// </summary>
        public int GetRandomSpecialId(int matchableId, params DestroyMethod[] specials) {
            DestroyMethod method = specials[UnityEngine.Random.Range(0,specials.Length)];
            return GetSpecialPieceId(matchableId, method);
        }
    }
}
