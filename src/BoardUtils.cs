/*
 * Small helpers for grid directions: they turn a direction into a one-step offset, reverse a
 * direction, and test whether two positions are orthogonal neighbours.
 */
using System;
using CommonTypes;

public static class BoardUtils {
    /// <summary>
    /// DOWN adds 1 to y and UP subtracts 1, so y grows downward. A direction with no case returns
    /// (0, 0) rather than throwing, unlike ReverseDirection.
    /// </summary>
    public static Vector2Int GetOffsetFromDirection(Direction direction) {
        Vector2Int offset = new Vector2Int(0, 0);
        switch (direction) {
            case Direction.LEFT:
                offset.x = -1;
                break;
            case Direction.RIGHT:
                offset.x = 1;
                break;
            case Direction.DOWN:
                offset.y = 1;
                break;
            case Direction.UP:
                offset.y = -1;
                break;
        }
        return offset;
    }

    public static Direction ReverseDirection(Direction direction) {
        switch (direction) {
            case Direction.RIGHT:
                return Direction.LEFT;
            case Direction.LEFT:
                return Direction.RIGHT;
            case Direction.DOWN:
                return Direction.UP;
            case Direction.UP:
                return Direction.DOWN;
            default:
                throw new InvalidOperationException("Invalid direction specified " + direction);
        }
    }

    /// <summary>
    /// True only when the Manhattan distance is exactly 1. For example, (2,3) and (2,4) pass, while
    /// the diagonal pair (2,3) and (3,4) gives 2, and the same tile gives 0.
    /// </summary>
    public static bool AreTilesAdjacent(Vector2Int position1, Vector2Int position2) {
        var diffX = position1.x - position2.x;
        var diffY = position1.y - position2.y;
        return Math.Abs(diffX) + Math.Abs(diffY) == 1;
    }
}
