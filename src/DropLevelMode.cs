/*
 * Tracks how many droppable gems of each index have left the board at the bottom and declares the
 * win once every index has reached its target. It also reports how far the droppable gem on the
 * board is from the lowest valid row.
 */
using System;
using System.Linq;
using CommonTypes;

public class DropLevelMode : LevelMode
{
    private readonly int[] _itemTargets;
    private readonly int[] _itemsDropped;
    private Match3.BoardState _boardState;

    public DropLevelMode(Match3.EventHub eventHub, Match3.BoardState boardState, int[] itemTargets) : base(eventHub)
    {
        _itemTargets = (int[])itemTargets.Clone();
        // The first target is stored one higher than given, so with targets {2,1} the level needs
        // three drops at index 0 and one at index 1.
        _itemTargets[0]++;
        _itemsDropped = new int[itemTargets.Length];
        _boardState = boardState;
    }

    public override LevelMode Clone(Match3.BoardState boardState, Match3.EventHub newEventHub)
    {
        //substract one driod as we added one in the constructor as well (and we don't want to copy it)
        int[] targetsCopy = (int[])_itemTargets.Clone();
        targetsCopy[0]--;

        // Passing the decremented copy lets the new constructor add the one back, so the clone
        // ends with the same stored targets.
        return new DropLevelMode(newEventHub, boardState, targetsCopy) { GameCompletionState = GameCompletionState };
    }

    public override void OnBoardChangedEvent(Match3.BoardChangedEvent boardChangedEvent)
    {
        var gremoved = boardChangedEvent as Match3.GemRemovedEvent;
        if (gremoved == null)
            return;

        if (gremoved.Cause != Match3.GemRemovedEvent.CauseOfRemoval.DroppableAtBottom)
            return;

        var index = DropModeGemSpawner.GetDroppableIndex(gremoved.RemovedGemInfo.Type);

        _itemsDropped[index]++;

        LevelModeChanged();

        // The level continues while any index is still below its target. The change event above
        // has already gone out before the win is set.
        if(_itemsDropped.Where((itemDropCount, i)=>itemDropCount < _itemTargets[i]).Any())
            return;

        PlayerWon();
    }

    public override Match3.LevelModeInfo GetLevelModeInfo()
    {
        int distance = -1;

        if (_boardState.DroppableMoshlingGem != null && _boardState.DroppableMoshlingGem.Tile != null)
        {
            var droidTile = _boardState.DroppableMoshlingGem.Tile;
            // For example, with a lowest valid row of 8 and the gem at y 3, the distance is 5. It
            // stays -1 when there is no droppable gem or the gem has no tile.
            distance = _boardState.LowestValidTileY - droidTile.Position.y;
        }

        return new Match3.DropLevelModeInfo(_itemTargets, _itemsDropped, distance, _boardState.MoshlingLastPosition, LevelModeType); 
    }

    public override LevelDescription.LevelModeType LevelModeType
    {
        get { return LevelDescription.LevelModeType.Drop; }
    }
}
