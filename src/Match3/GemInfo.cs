/*
 * Takes a snapshot of one gem when it is constructed: its reference, type, color, bomb countdown
 * and grid position, plus the type and reference of the gem on each neighboring tile. Equality and
 * hashing use the gem's own fields and position but not the neighbor data, so two snapshots with
 * different surroundings can compare equal.
 */
using System;
using CommonTypes;

namespace Match3 {
  [Serializable]
  public class GemInfo : IEquatable<GemInfo> {
    /// <summary>
    /// Indexed by the integer value of each direction. Only the Gem constructor allocates this
    /// array and the reference array; the other two constructors leave both null, and the neighbor
    /// properties read from them.
    /// </summary>
    GemType[] _adjacentGemTypes;
    GemRef[] _adjacentGemRefs;

    public GemInfo(Gem gem) {

      GemRef = new GemRef(gem);
      Type = gem.Type;
      Color = gem.Color;

      // A gem that is not a bomb keeps the default of zero turns.
      var bombGem = gem as BombGem;
      if (bombGem != null) {
        BombTurnsRemaining = bombGem.TurnsRemaining;
      }

      // A gem with no tile keeps the default position.
      if (gem.Tile != null) {
        Position = gem.Tile.Position;
      }

      var directions = Defines.DirectionValues;
      _adjacentGemTypes = new GemType[directions.Length];
      _adjacentGemRefs = new GemRef[directions.Length];

      // With no tile, every neighbor slot reads as NONE with a null reference.
      if (gem.Tile == null) {
        for (var i = 0; i < _adjacentGemTypes.Length; i++) {
          _adjacentGemTypes[i] = GemType.NONE;
          _adjacentGemRefs[i] = null;
        }
      } else {

        // Slots are filled by casting each direction to int, so any slot not set by these four
        // lines stays null and is treated as NONE in the loop below.
        var tilesTemp = new Tile[directions.Length];
        tilesTemp[(int)CommonTypes.Direction.UP] = gem.Tile.Up;
        tilesTemp[(int)CommonTypes.Direction.DOWN] = gem.Tile.Down;
        tilesTemp[(int)CommonTypes.Direction.LEFT] = gem.Tile.Left;
        tilesTemp[(int)CommonTypes.Direction.RIGHT] = gem.Tile.Right;

        for (var i = 0; i < tilesTemp.Length; i++) {
          // A neighbor counts only if its tile exists and holds a gem. Grid edges and empty tiles
          // give NONE and a null reference.
          if (tilesTemp[i] != null && tilesTemp[i].Gem != null) {
            _adjacentGemTypes[i] = tilesTemp[i].Gem.Type;
            _adjacentGemRefs[i] = new GemRef(tilesTemp[i].Gem);
          } else {
            _adjacentGemTypes[i] = GemType.NONE;
            _adjacentGemRefs[i] = null;
          }
        }
      }
    }

    /// <summary>
    /// Sets only type and color. The reference, position and neighbor arrays stay unset.
    /// </summary>
    public GemInfo(GemType gemType, GemColor gemColor) {
      Type = gemType;
      Color = gemColor;
    }

    public GemInfo() {
    }

    public GemRef GemRef {
      get;
      private set;
    }

    public GemType Type {
      get;
      private set;
    }

    public GemColor Color {
      get;
      set;
    }

    /// <summary>
    /// Number of turns before bomb should go off.
    /// To be used for bomb powerup.
    /// </summary>
    public int BombTurnsRemaining {
      get;
      private set;
    }

    /// <summary>
    /// The grid Position of this Gem
    /// </summary>
    public Vector2Int Position {
      get;
      private set;
    }

    public GemType GemTypeUp {
      get { return _adjacentGemTypes[(int)CommonTypes.Direction.UP]; }
      private set { _adjacentGemTypes[(int)CommonTypes.Direction.UP] = value; }
    }
    public GemType GemTypeDown {
      get { return _adjacentGemTypes[(int)CommonTypes.Direction.DOWN]; }
      private set { _adjacentGemTypes[(int)CommonTypes.Direction.DOWN] = value; }
    }
    public GemType GemTypeLeft {
      get { return _adjacentGemTypes[(int)CommonTypes.Direction.LEFT]; }
      private set { _adjacentGemTypes[(int)CommonTypes.Direction.LEFT] = value; }
    }
    public GemType GemTypeRight {
      get { return _adjacentGemTypes[(int)CommonTypes.Direction.RIGHT]; }
      private set { _adjacentGemTypes[(int)CommonTypes.Direction.RIGHT] = value; }
    }
    public GemRef GemRefUp {
      get { return _adjacentGemRefs[(int)CommonTypes.Direction.UP]; }
      private set { _adjacentGemRefs[(int)CommonTypes.Direction.UP] = value; }
    }
    public GemRef GemRefDown {
      get { return _adjacentGemRefs[(int)CommonTypes.Direction.DOWN]; }
      private set { _adjacentGemRefs[(int)CommonTypes.Direction.DOWN] = value; }
    }
    public GemRef GemRefLeft {
      get { return _adjacentGemRefs[(int)CommonTypes.Direction.LEFT]; }
      private set { _adjacentGemRefs[(int)CommonTypes.Direction.LEFT] = value; }
    }
    public GemRef GemRefRight {
      get { return _adjacentGemRefs[(int)CommonTypes.Direction.RIGHT]; }
      private set { _adjacentGemRefs[(int)CommonTypes.Direction.RIGHT] = value; }
    }

    public override string ToString() {
      return string.Format("Gem: {0} Type: {1} Color: {2} Bomb turns left: {3}",
        GemRef,
        Type,
        Color, 
        BombTurnsRemaining);
    }

    public bool Equals(GemInfo other) {
      if (ReferenceEquals(null, other)) {
        return false;
      }

      if (ReferenceEquals(this, other)) {
        return true;
      }

      // Neighbor types and references are deliberately left out of the comparison.
      return
        other.GemRef == GemRef &&
        other.Type == Type &&
        other.Color == Color &&
        other.BombTurnsRemaining == BombTurnsRemaining &&
        other.Position == Position;
    }

    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) {
        return false;
      }
      if (ReferenceEquals(this, obj)) {
        return true;
      }
      // Uses an exact type check, so a subclass instance never equals a plain GemInfo.
      if (obj.GetType() != typeof(GemInfo)) {
        return false;
      }
      return Equals((GemInfo)obj);
    }

    /// <summary>
    /// Combines the same fields as Equals, in the same order. Each step multiplies the running
    /// value by 397 and xors in the next field, and unchecked lets the product wrap instead of
    /// throwing. For example, with a null GemRef the first step is 0 * 397 ^ Type's hash, which is
    /// just Type's hash.
    /// </summary>
    public override int GetHashCode() {
      unchecked {
        int attributeHashCodeSum = GemRef != null ? GemRef.GetHashCode() : 0;
        attributeHashCodeSum = (attributeHashCodeSum * 397) ^ Type.GetHashCode();
        attributeHashCodeSum = (attributeHashCodeSum * 397) ^ Color.GetHashCode();
        attributeHashCodeSum = (attributeHashCodeSum * 397) ^ BombTurnsRemaining;
        attributeHashCodeSum = (attributeHashCodeSum * 397) ^ Position.GetHashCode();
        return attributeHashCodeSum;
      }
    }

    /// <summary>
    /// Two nulls are equal, and a null left side never equals a non-null right side. Otherwise this
    /// defers to Equals, which returns false when the right side is null.
    /// </summary>
    public static bool operator ==(GemInfo x, GemInfo y) {
      if (ReferenceEquals(x, null)) {
        return ReferenceEquals(y, null);
      }

      return x.Equals(y);
    }

    public static bool operator !=(GemInfo x, GemInfo y) {
      return !(x == y);
    }
  }
}
