/*
 * Compares a board snapshot against the one recorded for a given move and logs each mismatch it
 * finds through AutomationLogger. The constructor pulls each turn's RecordedBoardState in order,
 * so a move index maps straight to a list position. ValidateBoardState first tries a direct
 * equality check, then runs three passes over board positions, tiles and gems, and returns true
 * only if all three pass. Each pass walks the expected entries, finds the matching input entry by
 * key, and uses MakeComparison to check its fields one at a time.
 */
using System.Collections.Generic;
using System.Linq;
using Match3;
public class BoardStateValidator
{
    /// <summary>
    /// One snapshot per recorded turn, kept in the same order as the recording's
    /// ActionDescriptions.
    /// </summary>
    private List<RecordedBoardState> _recordedBoardStates;

    public BoardStateValidator(Recording.RecordingData recordingData)
    {
        _recordedBoardStates = recordingData.ActionDescriptions.Select(turn => turn.RecordedBoardState).ToList();
    }

    public bool ValidateBoardState(RecordedBoardState inputBoardState, int moveIndex)
    {
        // moveIndex must lie between 0 and Count - 1, or the List indexer throws
        // ArgumentOutOfRangeException.
        var expectedBoardState = _recordedBoardStates[moveIndex];
        // When the two snapshots compare equal, the detailed passes are skipped and nothing is
        // logged.
        if (expectedBoardState == inputBoardState) return true;

        // Each pass is stored in its own variable before the results are combined, so &&
        // short-circuiting cannot skip a later pass and every category still logs its own
        // mismatches.
        var boardPositionStatesValid = ValidateBoardPositionStates(inputBoardState._boardPositionStates, expectedBoardState._boardPositionStates);
        var tileStatesValid = ValidateTileStates(inputBoardState._tileStates, expectedBoardState._tileStates);
        var gemStatesValid = ValidateGemStates(inputBoardState._gemStates, expectedBoardState._gemStates);
        return boardPositionStatesValid && tileStatesValid && gemStatesValid;
    }

    private bool ValidateBoardPositionStates(List<RecordedBoardState.BoardPositionState> inputBoardPositionStates, List<RecordedBoardState.BoardPositionState> expectedBoardPositionStates)
    {
        var inputOutputBoardPositionStatesMatch = true;
        // Only expected entries are walked, so an input entry with no expected counterpart is
        // never reported.
        foreach (var expectedBoardPositionState in expectedBoardPositionStates)
        {
            var objectName = string.Format("BoardPositionState at {0}", expectedBoardPositionState.BoardPosition);
            // Positions are matched on both X and Y, and only the first match is used if the input
            // holds duplicates.
            var inputBoardPositionState = inputBoardPositionStates.FirstOrDefault(state => state._BoardPositionX == expectedBoardPositionState._BoardPositionX && state._BoardPositionY == expectedBoardPositionState._BoardPositionY);
            // The else-if chain stops at the first differing field, so at most one error is logged
            // per position: if both the tile and gem ids differ, only TileID is reported.
            if (inputBoardPositionState == null)
            {
                AutomationLogger.LogAutomationError(string.Format("Could not find BoardPositionState for position {0}", expectedBoardPositionState.BoardPosition));
                inputOutputBoardPositionStatesMatch = false;
            }
            else if (!MakeComparison("TileID", objectName, inputBoardPositionState._tileId, expectedBoardPositionState._tileId))
            {
                inputOutputBoardPositionStatesMatch = false;
            }
            else if (!MakeComparison("GemID", objectName, inputBoardPositionState._gemId, expectedBoardPositionState._gemId))
            {
                inputOutputBoardPositionStatesMatch = false;
            }
        }

        return inputOutputBoardPositionStatesMatch;
    }

    private bool ValidateTileStates(List<TileInfo> inputTileStates, List<TileInfo> expectedTileStates)
    {
        var inputOutputTileStatesMatch = true;
        foreach (var expectedTileState in expectedTileStates)
        {
            // The label uses the expected tile's id, because the input tile may not exist.
            var objectName = string.Format("Tile Info {0}", expectedTileState.TileRef.Id);

            // Tiles are matched by TileRef rather than by position, so a tile that moved is still
            // found and its Position is then compared.
            var inputTileState = inputTileStates.FirstOrDefault(state => state.TileRef == expectedTileState.TileRef);
            // As with positions, the checks below stop at the first differing field, so one error
            // at most is logged per tile.
            if (inputTileState == null)
            {
                AutomationLogger.LogAutomationError(string.Format("Could not find tile state with ID {0}", expectedTileState.TileRef.Id));
                inputOutputTileStatesMatch = false;
            }
            else if (!MakeComparison("Position", objectName, inputTileState.Position, expectedTileState.Position))
            {
                inputOutputTileStatesMatch = false;
            }
            else if (!MakeComparison("Type", objectName, inputTileState.Type, expectedTileState.Type))
            {
                inputOutputTileStatesMatch = false;
            }
            else if (!MakeComparison("IsEntrancePortal", objectName, inputTileState.IsEntrancePortal, expectedTileState.IsEntrancePortal))
            {
                inputOutputTileStatesMatch = false;
            }
            else if (!MakeComparison("IsExitPortal", objectName, inputTileState.IsExitPortal, expectedTileState.IsExitPortal))
            {
                inputOutputTileStatesMatch = false;
            }
            else if (!MakeComparison("PortalIndex", objectName, inputTileState.PortalIndex, expectedTileState.PortalIndex))
            {
                inputOutputTileStatesMatch = false;
            }
        }

        return inputOutputTileStatesMatch;
    }

    private bool ValidateGemStates(List<GemInfo> inputGemStates, List<GemInfo> expectedGemStates)
    {
        var inputOutputGemStatesMatch = true;
        foreach (var expectedGemState in expectedGemStates)
        {
            var objectName = string.Format("Gem Info {0}", expectedGemState.GemRef.Id);

            // Gems are matched by GemRef, and the same first-mismatch-only rule applies to
            // Position, Type, Color and BombTurnsRemaining.
            var inputGemState = inputGemStates.FirstOrDefault(state => state.GemRef == expectedGemState.GemRef);
            if (inputGemState == null)
            {
                AutomationLogger.LogAutomationError(string.Format("Could not find gem state with ID {0}", expectedGemState.GemRef.Id));
                inputOutputGemStatesMatch = false;
            }
            else if (!MakeComparison("Position", objectName, inputGemState.Position, expectedGemState.Position))
            {
                inputOutputGemStatesMatch = false;
            }
            else if (!MakeComparison("Type", objectName, inputGemState.Type, expectedGemState.Type))
            {
                inputOutputGemStatesMatch = false;
            }
            else if (!MakeComparison("Color", objectName, inputGemState.Color, expectedGemState.Color))
            {
                inputOutputGemStatesMatch = false;
            }
            else if (!MakeComparison("BombTurnsRemaining", objectName, inputGemState.BombTurnsRemaining, expectedGemState.BombTurnsRemaining))
            {
                inputOutputGemStatesMatch = false;
            }
        }

        return inputOutputGemStatesMatch;
    }

    /// <summary>
    /// Values arrive boxed as object, so Equals compares value types by value: an int 3 against an
    /// int 3 matches, even though they are separate boxes.
    /// </summary>
    private bool MakeComparison(string fieldName, string parentObject, object actual, object expected)
    {
        // Two nulls count as a match. A null actual with a non-null expected is a mismatch. A
        // non-null actual is checked with actual.Equals(expected).
        if ((actual == null && expected != null) || (actual != null && !actual.Equals(expected)))
        {
            // The expected value comes before the actual one, which sets the order in the
            // logged message.
            AutomationLogger.LogAutomationError(string.Format("Expected {0} for {1} to be {2}, but it was {3}", fieldName, parentObject, expected, actual));
            return false;
        }
        return true;
    }
}
