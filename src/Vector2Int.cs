/*
 * Integer 2D value type for board positions and offsets, with arithmetic operators, a quarter-turn
 * rotation and value equality. ==, Equals and GetHashCode all use the same two fields, so equal
 * vectors hash alike and work as keys in hashed collections. An extension averages a sequence of
 * positions.
 */
using System;
using System.Collections.Generic;

namespace CommonTypes
{
    /// <summary>
    /// Integer board position or offset. y grows downward: Up is (0, -1), Down is (0, 1).
    /// </summary>
    [Serializable]
    public struct Vector2Int : IEquatable<Vector2Int>
    {
        public int x;
        public int y;

        public Vector2Int(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2Int Zero { get { return new Vector2Int(0, 0); } }
        public static Vector2Int Up { get { return new Vector2Int(0, -1); } }
        public static Vector2Int Down { get { return new Vector2Int(0, 1); } }
        public static Vector2Int Left { get { return new Vector2Int(-1, 0); } }
        public static Vector2Int Right { get { return new Vector2Int(1, 0); } }

        /// <summary>
        /// Quarter turn clockwise on a y-down board: Left, Up, Right, Down in turn.
        /// </summary>
        public Vector2Int RotateClockwise90Degrees()
        {
            // (x, y) becomes (-y, x): Left (-1, 0) gives (0, -1), which is Up, and Up (0, -1)
            // gives (1, 0), Right; four turns return the start.
            return new Vector2Int(-y, x);
        }

        public static Vector2Int operator +(Vector2Int a, Vector2Int b)
        {
            return new Vector2Int(a.x + b.x, a.y + b.y);
        }

        public static Vector2Int operator -(Vector2Int a, Vector2Int b)
        {
            return new Vector2Int(a.x - b.x, a.y - b.y);
        }

        public static Vector2Int operator *(Vector2Int a, int scale)
        {
            return new Vector2Int(a.x * scale, a.y * scale);
        }

        public static bool operator ==(Vector2Int a, Vector2Int b)
        {
            return a.x == b.x && a.y == b.y;
        }

        public static bool operator !=(Vector2Int a, Vector2Int b)
        {
            return !(a == b);
        }

        public bool Equals(Vector2Int other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is Vector2Int && this == (Vector2Int)obj;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplying x by 397 keeps (1, 2) and (2, 1) apart: they hash to 397 ^ 2 = 399
                // and 794 ^ 1 = 795; unchecked lets large values wrap rather than throw.
                return (x * 397) ^ y;
            }
        }

        public override string ToString()
        {
            return "(" + x + ", " + y + ")";
        }
    }

    public static class Vector2IntExtensions
    {
        /// <summary>
        /// Component-wise integer mean (truncated); Zero for an empty sequence.
        /// </summary>
        public static Vector2Int Average(this IEnumerable<Vector2Int> positions)
        {
            int count = 0;
            int sumX = 0;
            int sumY = 0;
            foreach (Vector2Int position in positions)
            {
                sumX += position.x;
                sumY += position.y;
                count++;
            }
            // Division truncates toward zero: (0, 0) and (1, 3) sum to (1, 3) over a count of 2,
            // giving (0, 1); the empty check avoids dividing by zero.
            return count == 0 ? Vector2Int.Zero : new Vector2Int(sumX / count, sumY / count);
        }
    }
}
