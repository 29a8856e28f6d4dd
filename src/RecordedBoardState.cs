/*
 * Captures the visible cells of a board as serializable lists and compares two captures by value.
 * The constructor fills all three lists in one scan, and Clone copies them. Equality walks the
 * lists in order, so two captures match only when they hold the same contents in the same scan
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

[Serializable]
public class RecordedBoardState : IEquatable<RecordedBoardState>
{
	/// <summary>
	/// Holds one entry per visible cell in scan order, including cells that have no tile.
	/// </summary>
	public List<BoardPositionState> _boardPositionStates = new List<BoardPositionState>();
	public List<Match3.GemInfo> _gemStates = new List<Match3.GemInfo>();
	public List<Match3.TileInfo> _tileStates = new List<Match3.TileInfo>();

	public RecordedBoardState()
	{
	}

	/// <summary>
	/// Rows are the outer loop and columns the inner one, with both bounds inclusive. For bounds
	/// (0,0) to (1,1) the order is (0,0), (1,0), (0,1), (1,1). Tile and gem entries are added only
	/// where present, so their indices do not line up with the positions.
	/// </summary>
	public RecordedBoardState(Match3.BoardState boardState)
	{
		for (int y = boardState.MinVisibleBounds.y; y <= boardState.MaxVisibleBounds.y; y++)
		{
			for (int x = boardState.MinVisibleBounds.x; x <= boardState.MaxVisibleBounds.x; x++)
			{
				var boardPositionState = new BoardPositionState() { _BoardPositionX = x, _BoardPositionY = y };

				var tile = boardState.GetTileAt(new CommonTypes.Vector2Int(x, y));
				if (tile != null)
				{
					boardPositionState._tileId = tile.Index;
					_tileStates.Add(new Match3.TileInfo(tile));

					if (tile.HasGem)
					{
						boardPositionState._gemId = tile.Gem.Id;
						_gemStates.Add(new Match3.GemInfo(tile.Gem));
					}
				}
				_boardPositionStates.Add(boardPositionState);
			}
		}
	}

	/// <summary>
	/// The lists are new, but the position entries are the same objects as in this instance, so
	/// changing one entry changes both.
	/// </summary>
	public RecordedBoardState Clone()
	{
		return new RecordedBoardState
		{
			_gemStates = new List<Match3.GemInfo>(_gemStates),
			_tileStates = new List<Match3.TileInfo>(_tileStates),
			_boardPositionStates = new List<BoardPositionState>(_boardPositionStates)
		};
	}

	[Serializable]
	public class BoardPositionState : IEqualityComparer<BoardPositionState>
	{
		public int _BoardPositionX;
		public int _BoardPositionY;
		/// <summary>
		/// -1 marks a cell with no tile, or no gem, as the constructor leaves it.
		/// </summary>
		public int _tileId = -1;
		public int _gemId = -1;

		public CommonTypes.Vector2Int BoardPosition { get { return new CommonTypes.Vector2Int(_BoardPositionX, _BoardPositionY); } }

		public bool Equals(BoardPositionState x, BoardPositionState y)
		{
			return x._BoardPositionX == y._BoardPositionX && x._BoardPositionY == y._BoardPositionY && x._tileId == y._tileId && x._gemId == y._gemId;
		}

		public int GetHashCode(BoardPositionState obj)
		{
			int hashCode = 0;
			hashCode = (hashCode * 397) ^ _BoardPositionX.GetHashCode();
			hashCode = (hashCode * 397) ^ _BoardPositionY.GetHashCode();
			hashCode = (hashCode * 397) ^ _tileId.GetHashCode();
			hashCode = (hashCode * 397) ^ _gemId.GetHashCode();
			return hashCode;
		}
	}

	#region Equals
	public bool Equals(RecordedBoardState other)
	{
		if (ReferenceEquals(null, other)) return false;
		if (ReferenceEquals(this, other)) return true;
		// A fresh BoardPositionState serves only as the comparer. Order matters, and gems and
		// tiles use their own types' equality.
		return other._boardPositionStates.SequenceEqual(_boardPositionStates, new BoardPositionState()) && other._gemStates.SequenceEqual(_gemStates) && other._tileStates.SequenceEqual(_tileStates);
	}

	public override bool Equals(object obj)
	{
		if (ReferenceEquals(null, obj)) return false;
		if (ReferenceEquals(this, obj)) return true;
		// The exact type check means an instance of a derived type is never equal.
		if (obj.GetType() != typeof(RecordedBoardState)) return false;
		return Equals((RecordedBoardState)obj);
	}

	public override int GetHashCode()
	{
		// unchecked lets the multiply by 397 wrap instead of throwing in a checked build. The counts
		// are hashed, as states that Equals finds equal hold lists of the same lengths.
		unchecked
		{
			int hashCode = (_boardPositionStates != null ? _boardPositionStates.Count : 0);
			hashCode = (hashCode * 397) ^ (_gemStates != null ? _gemStates.Count : 0);
			hashCode = (hashCode * 397) ^ (_tileStates != null ? _tileStates.Count : 0);
			return hashCode;
		}
	}

	public static bool operator ==(RecordedBoardState x, RecordedBoardState y)
	{
		// Two nulls are equal, and a null and a non-null are not.
		if (ReferenceEquals(x, null))
		{
			return ReferenceEquals(y, null);
		}
		return x.Equals(y);
	}

	public static bool operator !=(RecordedBoardState x, RecordedBoardState y)
	{
		return !(x == y);
	}
	#endregion
}
