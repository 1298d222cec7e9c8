/*
 * Groups moved bubbles as swap pairs with newly spawned bubble pieces.
 */
using System.Collections.Generic;

namespace Match3
{
    public struct PreIdleData
    {
        public List<SwapPair> movedBubbles;
        public List<Piece> spawnedBubbles;
    }
}
