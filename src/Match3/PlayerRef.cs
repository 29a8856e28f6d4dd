/*
 * Identifies a player by its Index alone, so two PlayerRef objects built from the same player
 * compare equal through Equals.
 */
using System;

namespace Match3
{
    /// <summary>
    /// A reference to a player without actually using a reference.
    /// </summary>
    public class PlayerRef : IEquatable<PlayerRef>
    {
        public PlayerRef(Player player)
        {
            PlayerId = player.Index;
        }

        public int PlayerId { get; private set; }

        public bool Equals(PlayerRef other)
        {
            return other != null && other.PlayerId == PlayerId;
        }

        public override int GetHashCode()
        {
            // The id itself serves as the hash, consistent with Equals comparing ids only.
            return PlayerId;
        }

        public override string ToString()
        {
            return PlayerId.ToString();
        }
    }
}
