using System;

namespace Match3
{
    /// <summary>
    /// Names a gem by its id; two refs to the same id are equal (== too), so new refs made per
    /// event work as dictionary keys.
    /// </summary>
    [Serializable]
    public class GemRef : IEquatable<GemRef>
    {
        public GemRef()
        {
        }

        public GemRef(Gem gem)
        {
            Id = gem.Id;
        }

        public int Id { get; set; }

        public bool Equals(GemRef other)
        {
            return !ReferenceEquals(other, null) && other.Id == Id;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as GemRef);
        }

        public override int GetHashCode()
        {
            return Id;
        }

        public static bool operator ==(GemRef a, GemRef b)
        {
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        public static bool operator !=(GemRef a, GemRef b)
        {
            return !(a == b);
        }

        public override string ToString()
        {
            return "Gem " + Id;
        }
    }
}
