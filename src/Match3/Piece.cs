/*
 * A serializable board cell holding a position and a piece id, compared by value.
 */
using System;
using UnityEngine;

namespace Match3
{
    [Serializable()]
    public class Piece
    {
        //Positional values - horizontal
        public int x;
        //Positional values - vertica
        public int y;
        //Unique id
        public int id;

        /// <summary>
        /// id defaults to -2 when only a position is given.
        /// </summary>
        public Piece(int x, int y, int id = -2)
        {
            this.x = x;
            this.y = y;
            this.id = id;
        }

        public override bool Equals(System.Object obj)
        {
            // The exact type check means a subclass instance never equals a Piece, even with the
            // same fields.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            Piece p = obj as Piece;
            if ((p.x == x) && (p.y == y) && (p.id == id))
            {
                return true;
            }
            return false;
        }
        public override string ToString()
        {
            return string.Format("[Piece: x={0}, y={1}, id={2}]", x, y, id);
        }
    }
}
