/*
 * Rearranges the gems on a board when it has no possible move, or when a reshuffle is forced, so
 * that at least one move exists and no match is already lined up. PopulateBoardInfo first gathers
 * the shuffleable gems, their tiles, colour counts and starting positions. One of four strategies
 * then plants a move by swapping gems into fixed tiles, recolouring through the gem factory if
 * needed, and those tiles are taken out of the pools. The remaining gems are shuffled until
 * MatchFinder reports no match. A moves-and-recolours event is then emitted and PossibleMatches is
 * refreshed, or a failure event is emitted instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Match3
{
    public static class BoardReshuffler
    {
        /// <summary>
        /// Cap on shuffle placements before giving up. Because the check comes before the
        /// decrement, 4000 placements are tested and the 4001st is left on the board when the
        /// failure event is emitted.
        /// </summary>
        private const int NUMBER_OF_RESHUFFLE_ITERATIONS_BEFORE_FAILURE = 4000;

        /// <summary>
        /// Returns false only when nothing was done: a move already exists and no reshuffle is
        /// forced, or the board is empty but has spawn tiles. Otherwise it returns true whether it
        /// emitted BoardReshuffledEvent or BoardReshuffleFailedEvent.
        /// </summary>
        public static bool ReshuffleGemsUntilAMatchExists(Random random,
                                                          BoardState boardState,
                                                          PossibleMatches possibleMatches,
                                                          EventHub eventHub,
                                                          IGemFactory gemFactory,
                                                          bool forceReshuffle = false,
                                                          BoardReshuffledEvent.ReasonForReshuffle reasonForReshuffle = BoardReshuffledEvent.ReasonForReshuffle.REBALANCE,
                                                          bool animateReshuffle = true)
        {
            if (possibleMatches.Any() && !forceReshuffle)
            {
                return false;
            }

            // An empty board with spawn tiles waits for gems to arrive. An empty board without
            // spawn tiles falls through, nothing can be forced, and it ends in the failure event.
            if (!boardState.Any(x => x.HasGem))
            {
                if (boardState.Any(x => x.IsSpawnTile))
                {
                    return false;
                }
            }

            // count how many times each colour appears on board
            var gemColorCounts = new Dictionary<GemColor, int>();
            // gems and tilesWithGems are filled together and shrink together, so they always have
            // the same count; the shuffle loop depends on this when it lays gems onto tiles by
            // index.
            var gems = new List<Gem>();
            var tilesWithGems = new List<Tile>();
            // Lets each shuffled gem's move event report where it started, after the strategies
            // below have already moved some gems.
            var originalGemPositions = new Dictionary<Gem, CommonTypes.Vector2Int>();
            // for dealing with weird gems
            var gemsWildForAllSwaps = new List<Gem>();
            var gemsWildForSpecialSwaps = new List<Gem>();

            PopulateBoardInfo(boardState,
                              gemColorCounts,
                              gems,
                              tilesWithGems,
                              originalGemPositions,
                              gemsWildForAllSwaps,
                              gemsWildForSpecialSwaps);

            // Only a colour with at least three gems can form a match by swapping alone.
            List<KeyValuePair<GemColor, int>> gemColorsOnBoard = gemColorCounts.Where(kvp => { return kvp.Value >= 3; }).ToList();

            // Both dictionaries become the reshuffle event: per-gem moves, and recoloured gems
            // keyed by the gem they replaced.
            var gemMovesDict = new Dictionary<GemRef, BoardReshuffledEvent.GemMoveInformation>();
            var gemInfoDict = new Dictionary<GemRef, GemInfo>();

            // Each entry pairs the gem that left a target tile with the gem put there; these
            // pinned gems are kept out of the shuffle.
            var swaps = new List<KeyValuePair<Gem, Gem>>();

            bool matchWasForcedAndSet = false;

            // find a line of 3 tiles with a neighbouring tile, where a match can be forced by moving gems into it
            PotentialMatchPosition potentialMatchPosition = FindPotentialMatchPosition(random,
                                                                                       boardState,
                                                                                       tilesWithGems);
            // Strategies are tried cheapest first: a real three-of-a-kind, then a wild-for-all
            // gem, then two special wild gems, and recolouring only as a last resort.
            if (gemColorsOnBoard.Count != 0 && potentialMatchPosition != null)
            {
                matchWasForcedAndSet = ForceNormalMatch(gemColorsOnBoard,
                                                        potentialMatchPosition,
                                                        gems,
                                                        swaps,
                                                        random);
            }

            if (!matchWasForcedAndSet && gemsWildForAllSwaps.Count != 0)
            {
                matchWasForcedAndSet = ForceWildForAllSwapsMatch(tilesWithGems,
                                                                 gemsWildForAllSwaps,
                                                                 swaps,
                                                                 random);
            }

            // Two special wild gems are needed, because the move planted here swaps one with the
            // other.
            if (!matchWasForcedAndSet && gemsWildForSpecialSwaps.Count > 1)
            {
                matchWasForcedAndSet = ForceWildForSpecialSwapsMatch(tilesWithGems,
                                                                     gemsWildForSpecialSwaps,
                                                                     swaps,
                                                                     random);
            }

            // Recolouring needs at least four gems. The fallback branch reads three coloured gems,
            // and a spare gem must remain for the shuffle.
            if (!matchWasForcedAndSet && gems.Count > 3 && potentialMatchPosition != null)
            {
                matchWasForcedAndSet = ForceNormalMatchByChangingColours(gemColorCounts,
                                                                         potentialMatchPosition,
                                                                         gems,
                                                                         swaps,
                                                                         gemInfoDict,
                                                                         gemFactory);
            }

            // Each strategy returns false before changing anything, so on this path no gem has
            // been moved or recoloured.
            if (!matchWasForcedAndSet)
            {
                eventHub.EmitEventAndEndFrame(new BoardReshuffleFailedEvent(boardState),
                                              2);
                return true;
            }

            // Runs after all planted swaps have been applied, so the positions read here are the
            // gems' final tiles.
            for (int swapIndex = 0; swapIndex < swaps.Count; swapIndex++)
            {
                KeyValuePair<Gem, Gem> swap = swaps[swapIndex];
                gemMovesDict[new GemRef(swap.Value)] = new BoardReshuffledEvent.GemMoveInformation(swap.Key.Tile.Position, swap.Value.Tile.Position);
                gemMovesDict[new GemRef(swap.Key)] = new BoardReshuffledEvent.GemMoveInformation(swap.Value.Tile.Position, swap.Key.Tile.Position);

                // Taking both tiles and both gems out of the pools keeps the planted move fixed
                // through the shuffle while the two pools keep equal counts.
                tilesWithGems.Remove(swap.Key.Tile);
                tilesWithGems.Remove(swap.Value.Tile);
                gems.Remove(swap.Key);
                gems.Remove(swap.Value);
            }
            // Recoloured gems left in the pool start from the tile they were created on.
            foreach (Gem gem in gems)
            {
                // A recoloured gem was created on the board and has no recorded start, so its move
                // begins at its current tile.
                if (!originalGemPositions.ContainsKey(gem))
                {
                    originalGemPositions[gem] = gem.Tile.Position;
                }
            }
            int numIterationsLeft = NUMBER_OF_RESHUFFLE_ITERATIONS_BEFORE_FAILURE;
            // attempt a reshuffle until there are no matches
            do
            {
                // Fills every unpinned tile from the shuffled pool; pinned tiles keep the gems
                // placed by the strategy.
                Shuffle(gems, random);
                for (int i = 0; i < tilesWithGems.Count; i++)
                {
                    tilesWithGems[i].Gem = gems[i];
                }

                // Checked after placing, so a failed run still leaves a full board. The while
                // condition tests for a match that is already lined up, not for a possible move;
                // the planted move is an L shape and is not itself a match.
                if (numIterationsLeft == 0)
                {
                    eventHub.EmitEventAndEndFrame(new BoardReshuffleFailedEvent(boardState),
                                                  2);
                    return true;
                }
                --numIterationsLeft;
            } while (MatchFinder.AreAnyMatchesPresent(boardState));

            foreach (Gem gem in gems)
            {
                // Pinned gems already have entries from the swap loop; only the shuffled gems are
                // added here.
                gemMovesDict[new GemRef(gem)] = new BoardReshuffledEvent.GemMoveInformation(originalGemPositions[gem], gem.Tile.Position);
            }

            eventHub.EmitEventAndEndFrame(new BoardReshuffledEvent(gemMovesDict,
                                                                   gemInfoDict,
                                                                   reasonForReshuffle,
                                                                   animateReshuffle),
                                          2);
            // Possible matches are recomputed only after the new layout is in place, so the
            // planted move is included.
            possibleMatches.Update();
            possibleMatches.EmitNewPossibleMatchesEvent();
            return true;
        }

        /// <summary>
        /// Exchanges the two gems' tiles and logs the pair as (replacedGem, otherGem) so the main
        /// method can record moves and pin both tiles.
        /// </summary>
        private static void SwapGems(Gem replacedGem,
                                     Gem otherGem,
                                     List<KeyValuePair<Gem, Gem>> swaps)
        {
            // Both tiles are read before either assignment, because setting a tile's gem can
            // change which tile a gem reports.
            Tile otherTile = otherGem.Tile;
            Tile replacedTile = replacedGem.Tile;

            replacedTile.Gem = otherGem;
            otherTile.Gem = replacedGem;

            swaps.Add(new KeyValuePair<Gem, Gem>(replacedGem, otherGem));
        }

        /// <summary>
        /// Swaps oldGem for a new gem of the same type in newColour on the same tile, and replaces
        /// it in the pool as well. gemColorCounts is not updated, so callers must not rely on it
        /// afterwards.
        /// </summary>
        private static void ReplaceGemWithColour(Gem oldGem,
                                                 GemColor newColour,
                                                 IGemFactory gemFactory,
                                                 List<Gem> gems,
                                                 Dictionary<GemRef, GemInfo> replacementInfoDict)
        {
            Gem newGem = gemFactory.CreateGem(oldGem.Type,
                                              newColour);
            oldGem.Tile.Gem = newGem;
            // The new gem goes at the end of the pool, so a later colour filter finds original
            // gems of that colour before it.
            gems.Add(newGem);
            gems.Remove(oldGem);
            // Keyed by the old gem so the event can tell which piece was turned into what.
            replacementInfoDict[new GemRef(oldGem)] = new GemInfo(newGem);
        }

        /// <summary>
        /// A planted move: two LineTiles that stay put, plus an ExtrudingTile next to the third
        /// line tile. Swapping the extruding gem into that third tile completes a line of three.
        /// </summary>
        private class PotentialMatchPosition
        {
            public Tile ExtrudingTile { get; set; }
            public List<Tile> LineTiles { get; set; }
        }

        /// <summary>
        /// Returns null when no gem tile starts a full line of three shuffleable tiles with a free
        /// neighbour. Otherwise it returns the first hit found from a random starting tile.
        /// </summary>
        private static PotentialMatchPosition FindPotentialMatchPosition(Random random,
                                                                         BoardState boardState,
                                                                         List<Tile> tilesWithGems)
        {
            PotentialMatchPosition matchPosition = null;
            if (tilesWithGems.Count == 0)
            {
                return null;
            }

            // The random start and the wrap-around below visit each tile exactly once, so a
            // four-tile list starting at 2 checks 2, 3, 0, 1.
            int index = random.GetNextInt(0, tilesWithGems.Count);
            int startingIndex = index;

            // try each tile once
            do
            {
                Tile tile = tilesWithGems[index];
                matchPosition = GetValidMatchPositionsAtTile(tile,
                                                             tilesWithGems,
                                                             random,
                                                             boardState);
                index = (index + 1) % tilesWithGems.Count;
            } while (matchPosition == null && index != startingIndex);

            return matchPosition;
        }

        /// <summary>
        /// Tries one random axis, then the other. The line starts at originTile and runs only in
        /// the positive offset direction, so originTile must be an end of the line.
        /// </summary>
        private static PotentialMatchPosition GetValidMatchPositionsAtTile(Tile originTile,
                                                                           List<Tile> potentialTiles,
                                                                           Random random,
                                                                           BoardState boardState)
        {
            var potentialMatchPosition = new PotentialMatchPosition();

            // The result picks which axis is tried first; the other axis is the fallback.
            bool lineIsHorizontal = random.GetNextFloat() > 0.5;

            CommonTypes.Vector2Int offset = lineIsHorizontal ? new CommonTypes.Vector2Int(0, 1) : new CommonTypes.Vector2Int(1, 0);
            List<Tile> validTilesInDirection = GetValidTilesInDirection(originTile,
                                                                        potentialTiles,
                                                                        offset,
                                                                        boardState);

            if (validTilesInDirection == null)
            {
                offset = lineIsHorizontal ? new CommonTypes.Vector2Int(1, 0) : new CommonTypes.Vector2Int(0, 1);
                validTilesInDirection = GetValidTilesInDirection(originTile,
                                                                 potentialTiles,
                                                                 offset,
                                                                 boardState);
                if (validTilesInDirection == null)
                {
                    return null;
                }
            }

            // The first line tile with a qualifying neighbour becomes the gap. Its neighbour
            // becomes the extruding tile, and the other two stay as LineTiles.
            Tile nonMatchTile = null;
            foreach (Tile validTile in validTilesInDirection)
            {
                Tile extrudingTile = GetExtrudingTileFromTile(validTile, potentialTiles, validTilesInDirection);
                if (extrudingTile != null)
                {
                    potentialMatchPosition.ExtrudingTile = extrudingTile;
                    nonMatchTile = validTile;
                    break;
                }
            }

            if (potentialMatchPosition.ExtrudingTile == null)
            {
                return null;
            }

            // Leaves exactly two tiles, which the force methods index as LineTiles[0] and
            // LineTiles[1].
            potentialMatchPosition.LineTiles = validTilesInDirection.Where(tile => tile != nonMatchTile).ToList();

            return potentialMatchPosition;
        }

        /// <summary>
        /// Returns origin, origin+offset and origin+2·offset, or null if any of them is off the
        /// board or not a shuffleable gem tile.
        /// </summary>
        private static List<Tile> GetValidTilesInDirection(Tile originTile,
                                                           List<Tile> potentialTiles,
                                                           CommonTypes.Vector2Int offset,
                                                           BoardState boardState)
        {
            var validTilesInDirection = new List<Tile>();
            for (int i = 0; i < 3; ++i)
            {
                Tile tileInDirection = boardState.GetTileAt(originTile.Position + (offset * i));
                if (tileInDirection == null ||
                    !potentialTiles.Contains(tileInDirection))
                {
                    return null;
                }

                validTilesInDirection.Add(tileInDirection);
            }

            return validTilesInDirection;
        }

        /// <summary>
        /// Checks Up, Right, Down, Left in that order, taking the first neighbour that holds a
        /// shuffleable gem and is not one of the line tiles. For an end tile, this can be the next
        /// tile along the same line.
        /// </summary>
        private static Tile GetExtrudingTileFromTile(Tile originTile,
                                                     List<Tile> potentialTiles,
                                                     List<Tile> invalidTiles)
        {
            Tile extrudingTile = null;
            if (originTile.Up != null &&
                potentialTiles.Contains(originTile.Up) &&
                !invalidTiles.Contains(originTile.Up))
            {
                extrudingTile = originTile.Up;
            }
            else if (originTile.Right != null &&
                     potentialTiles.Contains(originTile.Right) &&
                     !invalidTiles.Contains(originTile.Right))
            {
                extrudingTile = originTile.Right;
            }
            else if (originTile.Down != null &&
                     potentialTiles.Contains(originTile.Down) &&
                     !invalidTiles.Contains(originTile.Down))
            {
                extrudingTile = originTile.Down;
            }
            else if (originTile.Left != null &&
                     potentialTiles.Contains(originTile.Left) &&
                     !invalidTiles.Contains(originTile.Left))
            {
                extrudingTile = originTile.Left;
            }

            return extrudingTile;
        }

        /// <summary>
        /// Fisher–Yates shuffle in place. Each step swaps the last unfixed slot with a random slot
        /// at or before it; lists of zero or one item are left as they are.
        /// </summary>
        public static void Shuffle<T>(List<T> items, Random random)
        {
            int listLength = items.Count;
            while (listLength > 1)
            {
                --listLength;
                int chosenIndex = random.GetNextInt(0, listLength + 1);        // 0 <= chosenIndex <= listLength
                // swap the items
                T temp = items[chosenIndex];
                items[chosenIndex] = items[listLength];
                items[listLength] = temp;
            }
        }

        /// <summary>
        /// Fills the pools from visible tiles. A gem is kept only if it is matchable, an
        /// UnmatchableGem, or treasure, and its tile allows shuffling.
        /// </summary>
        private static void PopulateBoardInfo(BoardState boardState,
                                              Dictionary<GemColor, int> gemColorCounts,
                                              List<Gem> gems,
                                              List<Tile> tilesWithGems,
                                              Dictionary<Gem, CommonTypes.Vector2Int> originalGemPositions,
                                              List<Gem> gemsWildForAllSwaps,
                                              List<Gem> gemsWildForSpecialSwaps)
        {
            foreach (Tile tile in boardState.VisibleTiles)
            {
                if (!tile.GemCanBeShuffled)
                {
                    continue;
                }

                if (!GemUtils.IsMatchableGem(tile.Gem.Type) &&
                    (tile.Gem is UnmatchableGem) == false &&
                    !GemUtils.IsTresure(tile.Gem.Type))
                {
                    continue;
                }

                // A gem lands in at most one wild list; wild-for-all takes precedence.
                if (tile.Gem.IsWildForAllSwaps)
                {
                    gemsWildForAllSwaps.Add(tile.Gem);
                }
                else if (tile.Gem.IsWildForSpecialSwaps)
                {
                    gemsWildForSpecialSwaps.Add(tile.Gem);
                }

                // Colourless gems still join the shuffle but are never counted toward a colour.
                if (tile.Gem.Color != GemColor.NOT_APPLICABLE)
                {
                    if (!gemColorCounts.ContainsKey(tile.Gem.Color))
                    {
                        gemColorCounts.Add(tile.Gem.Color, 0);
                    }

                    ++gemColorCounts[tile.Gem.Color];
                }

                originalGemPositions[tile.Gem] = tile.Position;
                gems.Add(tile.Gem);
                tilesWithGems.Add(tile);
            }
        }

        /// <summary>
        /// Always succeeds. The caller only passes colours with at least three gems, so Take(3)
        /// yields three.
        /// </summary>
        private static bool ForceNormalMatch(List<KeyValuePair<GemColor, int>> gemColorsWithEnoughGems,
                                            PotentialMatchPosition potentialMatchPosition,
                                             List<Gem> gems,
                                             List<KeyValuePair<Gem, Gem>> swaps,
                                             Random random)
        {
            GemColor gemColorToUseForMatch = gemColorsWithEnoughGems[random.GetNextInt(0, gemColorsWithEnoughGems.Count)].Key;
            List<Gem> gemsWithChosenColor = gems.Where(gem => gem.Color == gemColorToUseForMatch).Take(3).ToList();
            // Swaps run in order and each reads the target tile's current gem. A chosen gem
            // already sitting on a later target is moved away and then brought back by a later
            // swap.
            SwapGems(potentialMatchPosition.ExtrudingTile.Gem, gemsWithChosenColor[0], swaps);
            SwapGems(potentialMatchPosition.LineTiles[0].Gem, gemsWithChosenColor[1], swaps);
            SwapGems(potentialMatchPosition.LineTiles[1].Gem, gemsWithChosenColor[2], swaps);
            return true;
        }

        /// <summary>
        /// Plants the first wild-for-all gem on a random tile that borders another shuffleable
        /// tile. That neighbour is always refilled by the shuffle or pinned, so it holds a gem the
        /// wild gem can swap with.
        /// </summary>
        private static bool ForceWildForAllSwapsMatch(List<Tile> tilesWithGems,
                                                      List<Gem> gemsWildForAllSwaps,
                                                     List<KeyValuePair<Gem, Gem>> swaps,
                                                     Random random)
        {
            var shuffledTiles = tilesWithGems.ToList();
            Shuffle(shuffledTiles, random);
            Tile firstTileWithAdjacentTile = shuffledTiles.FirstOrDefault(tile => tile.AdjacentTiles.Any(adjacentTile => tilesWithGems.Contains(adjacentTile)));
            if (firstTileWithAdjacentTile != null)
            {
                SwapGems(firstTileWithAdjacentTile.Gem,
                         gemsWildForAllSwaps.First(),
                         swaps);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Puts the first two special wild gems on a random pair of adjacent shuffleable tiles, so
        /// swapping them with each other is a move.
        /// </summary>
        private static bool ForceWildForSpecialSwapsMatch(List<Tile> tilesWithGems,
                                                          List<Gem> gemsWildForSpecialSwaps,
                                                         List<KeyValuePair<Gem, Gem>> swaps,
                                                         Random random)
        {
            var shuffledTiles = tilesWithGems.ToList();
            Shuffle(shuffledTiles, random);
            foreach (Tile testingTile in shuffledTiles)
            {
                Tile firstAdjacentTile = testingTile.AdjacentTiles.FirstOrDefault(adjacentTile => tilesWithGems.Contains(adjacentTile));
                if (firstAdjacentTile != null)
                {
                    SwapGems(testingTile.Gem,
                             gemsWildForSpecialSwaps[0],
                             swaps);
                    SwapGems(firstAdjacentTile.Gem,
                             gemsWildForSpecialSwaps[1],
                             swaps);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reached only when no colour has three gems, or no move position was found. It recolours
        /// one or two gems to make a colour with three, then plants them like ForceNormalMatch.
        /// </summary>
        private static bool ForceNormalMatchByChangingColours(Dictionary<GemColor, int> gemColorCounts,
                                                              PotentialMatchPosition potentialMatchPosition,
                                                             List<Gem> gems,
                                                             List<KeyValuePair<Gem, Gem>> swaps,
                                                             Dictionary<GemRef, GemInfo> gemReplaceInfoDict,
                                                             IGemFactory gemFactory)
        {
            GemColor endingColor;
            var gemColorCountsWithTwoGemsOfColor = gemColorCounts.Where(kvp => kvp.Value == 2).ToList();
            var gemColorCountsWithOneGemOfColor = gemColorCounts.Where(kvp => kvp.Value == 1).ToList();

            var replacedGems = new List<Gem>();
            // For example, with red 2 and blue 2, one red becomes blue, giving blue 3. Which
            // colours are first depends on the dictionary's enumeration order.
            if (gemColorCountsWithTwoGemsOfColor.Count > 1)
            {
                // recolour one gem of a colour with 2 pieces to another colour with 2 pieces, giving 3 of that colour
                var startingColor = gemColorCountsWithTwoGemsOfColor[0].Key;
                endingColor = gemColorCountsWithTwoGemsOfColor[1].Key;
                Gem gemToReplace = gems.First(gem => gem.Color == startingColor);
                ReplaceGemWithColour(gemToReplace,
                                     endingColor,
                                     gemFactory,
                                     gems,
                                     gemReplaceInfoDict);
            }
            else if (gemColorCountsWithTwoGemsOfColor.Count > 0 &&
                     gemColorCountsWithOneGemOfColor.Count > 0)
            {
                // recolour the single gem of a colour to the colour with 2 pieces, giving 3 of that colour
                var startingColor = gemColorCountsWithOneGemOfColor[0].Key;
                // For example, with green 2 and yellow 1, the yellow gem becomes green, giving
                // green 3.
                endingColor = gemColorCountsWithTwoGemsOfColor[0].Key;
                Gem gemToReplace = gems.First(gem => gem.Color == startingColor);

                ReplaceGemWithColour(gemToReplace,
                                     endingColor,
                                     gemFactory,
                                     gems,
                                     gemReplaceInfoDict);
            }
            else
            {
                // recolour 2 other coloured gems to the colour of the first coloured gem, giving 3 of that colour
                Gem firstGem = gems.FirstOrDefault(gem => gem.Color != GemColor.NOT_APPLICABLE);
                // Here no colour has two gems alongside a colour with one, so at least three
                // coloured gems are needed. A board with one colour of two, and nothing else
                // coloured, stops at the count check below.
                if (firstGem == null)
                {
                    return false;
                }
                endingColor = firstGem.Color;
                List<Gem> otherGems = gems.Where(gem => gem != firstGem && gem.Color != GemColor.NOT_APPLICABLE).Take(2).ToList();
                if (otherGems.Count < 2)
                {
                    return false;
                }
                Gem gemToReplace1 = otherGems[0];
                Gem gemToReplace2 = otherGems[1];
                ReplaceGemWithColour(gemToReplace1,
                                     endingColor,
                                     gemFactory,
                                     gems,
                                     gemReplaceInfoDict);
                ReplaceGemWithColour(gemToReplace2,
                                     endingColor,
                                     gemFactory,
                                     gems,
                                     gemReplaceInfoDict);
            }

            // Recolouring made exactly three gems of endingColor; original gems come first because
            // new gems were appended.
            replacedGems.AddRange(gems.Where(gem => gem.Color == endingColor).Take(3));
            SwapGems(potentialMatchPosition.ExtrudingTile.Gem, replacedGems[0], swaps);
            SwapGems(potentialMatchPosition.LineTiles[0].Gem, replacedGems[1], swaps);
            SwapGems(potentialMatchPosition.LineTiles[1].Gem, replacedGems[2], swaps);
            return true;
        }
    }
}
