using System.Linq;
using CommonTypes;
using Match3;

/// <summary>
/// Tests candidate swaps by temporarily moving gems on the live board and then moving them back.
/// </summary>
public static class SwapFinder
{
    /// <summary>
    /// Determines if a 'valid' swap is present at the specified positions.  A valid swap is defined as 
    /// 
    ///  - A pair of matching gems, which if swapped, would make a match three (the original match3 rule)
    ///  - Any pair of gems where one was declared a 'Wild Card' swap
    ///  
    /// </summary>
    public static bool IsValidSwapPresentAt(
        BoardState boardState,
        Tile tileAtPosition,
        Tile tileAtTarget)
    {
        // Tiles are NULL during certain unit tests
        if (tileAtPosition == null || tileAtTarget == null || tileAtPosition.Gem == null ||
            tileAtTarget.Gem == null)
        {
            return false;
        }

        // Save off so we can swap them back later
        Gem targetGem = tileAtTarget.Gem;
        Gem positionGem = tileAtPosition.Gem;

        // The real tiles are changed during the check, so the gems must be restored before
        // returning, whatever the match result.
        tileAtPosition.Gem = targetGem;
        tileAtTarget.Gem = positionGem;

        // Checks both ends, because the swap can complete a match at either position.
        bool matchPresent = MatchFinder.IsMatchPresentAt(boardState, tileAtTarget.Position)
                            || MatchFinder.IsMatchPresentAt(boardState, tileAtPosition.Position);

        // Swap the tiles back
        tileAtPosition.Gem = positionGem;
        tileAtTarget.Gem = targetGem;

        // A wild swap is accepted even when no match forms.
        return (matchPresent || IsValidForWildSwaps(tileAtPosition, tileAtTarget));
    }

    /// <summary>
    /// Determines whether or not any wild swaps are present in the current board state.
    /// </summary>
    public static bool AreAnyWildSwapsPresent(BoardState boardState)
    {
        // Despite its name, this returns true for any valid swap, including ordinary
        // three-in-a-row matches, and considers visible neighbours only.
        return boardState.VisibleTiles.Any(tile =>
            tile.AdjacentTiles.Where(otherTile => boardState.TileIsVisible(otherTile))
                              .Any(otherTile => IsValidSwapPresentAt(boardState, tile, otherTile)));
    }

    public static bool IsValidForWildSwaps(Tile tileAtPosition, Tile tileAtTarget)
    {
        Gem targetGem = tileAtTarget.Gem;
        Gem positionGem = tileAtPosition.Gem;

        // Early out where both can't be wild
        if (targetGem.CannotBeMatched || positionGem.CannotBeMatched ||
            !targetGem.CanBeWildCardSwapped ||
            !positionGem.CanBeWildCardSwapped)
        {
            return false;
        }

        // Special-wild needs both gems to be special-wild, while all-swaps-wild needs only one.
        bool specialWildPresent = positionGem.IsWildForSpecialSwaps && targetGem.IsWildForSpecialSwaps;
        bool alwaysWildPresent = targetGem.IsWildForAllSwaps || positionGem.IsWildForAllSwaps;

        return alwaysWildPresent || specialWildPresent;
    }
}
