/*
 * Keeps only a tile's integer index, so a tile can be serialized, compared and used as a hash key
 * without holding the Tile; Equals, GetHashCode and both operators all compare Id alone.
 */
using System;

namespace Match3
{
    /// <summary>
    /// Names a tile by its index (y * width + x); two refs to the same index are equal (== too).
    /// </summary>
    [Serializable]
    public class TileRef : IEquatable<TileRef>
    {
        public TileRef()
        {
        }

        /// <summary>
        /// tile must not be null, since its Index is read directly.
        /// </summary>
        public TileRef(Tile tile)
        {
            Id = tile.Index;
        }

        public int Id { get; set; }

        public bool Equals(TileRef other)
        {
            return !ReferenceEquals(other, null) && other.Id == Id;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as TileRef);
        }

        public override int GetHashCode()
        {
            // The hash is Id itself, which agrees with Equals comparing only Id.
            return Id;
        }

        public static bool operator ==(TileRef a, TileRef b)
        {
            // ReferenceEquals is used so the null checks do not call back into this operator; null
            // == null is true.
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        public static bool operator !=(TileRef a, TileRef b)
        {
            return !(a == b);
        }

        public override string ToString()
        {
            return "Tile " + Id;
        }
    }
}
