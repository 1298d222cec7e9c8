/*
 * Holds one board piece queued for destruction, together with its layer, timing, collapse target,
 * the trigger that caused it and a bit mask of destroy methods.
 */
namespace Match3 {

    public class DestroyedPiece {

        public Piece piece;
        public int layer;
        public int delay;
        public int rainbowDelay;
        public bool isObjective;
        public int collapseX = -1;
        public int collapseY = -1;
        public int matchableId = -1;
        public DestroyedPiece triggerPiece;
        public DestroyTriggerType triggerType;
        public DestroyMethod destroyMethod = DestroyMethod.Default;

        /// <summary>
        /// Both collapse coordinates default to -1 and matchableId is passed in; rainbowDelay,
        /// triggerPiece and triggerType are left for callers to fill.
        /// </summary>
        public DestroyedPiece(Piece piece, int layer, int matchableId, int delay, bool isObjective=false,int collapseX = -1, int collapseY = -1) {

            this.piece = piece;
            this.layer = layer;
            this.delay = delay;
            this.collapseX = collapseX;
            this.collapseY = collapseY;
            this.matchableId = matchableId;
            this.isObjective = isObjective;
        }

        public override bool Equals(object obj)
        {

            // Equality uses only the piece's x, y and the layer, so two entries for the same cell
            // and layer are equal regardless of delay, trigger or method.
            if ( ( obj == null ) || ( this.GetType() != obj.GetType() ) ) {

                return false;
            }

            DestroyedPiece tmp = obj as DestroyedPiece;

            if ( ( tmp.piece.x == this.piece.x ) && ( tmp.piece.y == this.piece.y ) && ( tmp.layer == this.layer) )  {

                   return true;
            }

            return false;
        }

        public bool CheckDestroyMethodBits(DestroyMethod method)
        {

            // Returns true only when every bit of method is set; passing an empty mask always
            // returns true.
            return ( destroyMethod & method ) == method;
        }

        public void RemoveDestroyMethodBits(DestroyMethod method)
        {

            // Clears only the given bits and leaves any other destroy-method flags in place.
            destroyMethod &= ~method;
        }
    }
}
