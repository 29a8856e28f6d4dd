using System.Collections.Generic;

namespace Match3
{
    /// <summary>
    /// Shortest walk between two tiles over tiles that can hold gems, stepping to orthogonal
    /// neighbours and through portals. Breadth-first in a fixed neighbour order, so equal-length
    /// paths are always chosen the same way.
    /// </summary>
    public static class PathFinder
    {
        /// <summary>
        /// The path from 'from' to 'to', both included; a list of at most one tile when 'to' cannot
        /// be reached.
        /// </summary>
        public static List<Tile> FindShortestPath(Tile from, Tile to)
        {
            List<Tile> path = new List<Tile>();
            if (from == null || to == null)
            {
                return path;
            }
            if (from == to)
            {
                path.Add(from);
                return path;
            }

            Dictionary<Tile, Tile> cameFrom = new Dictionary<Tile, Tile>();
            Queue<Tile> frontier = new Queue<Tile>();
            cameFrom.Add(from, null);
            frontier.Enqueue(from);

            while (frontier.Count > 0)
            {
                Tile current = frontier.Dequeue();
                if (current == to)
                {
                    break;
                }
                foreach (Tile next in GetNeighbours(current))
                {
                    if (next.CanHoldGems && !cameFrom.ContainsKey(next))
                    {
                        cameFrom.Add(next, current);
                        frontier.Enqueue(next);
                    }
                }
            }

            if (!cameFrom.ContainsKey(to))
            {
                path.Add(from);
                return path;
            }

            for (Tile step = to; step != null; step = cameFrom[step])
            {
                path.Add(step);
            }
            path.Reverse();
            return path;
        }

        private static IEnumerable<Tile> GetNeighbours(Tile tile)
        {
            foreach (Tile adjacent in tile.AdjacentTiles)
            {
                yield return adjacent;
            }
            if (tile.EntrancePortal != null)
            {
                yield return tile.EntrancePortal.Other;
            }
            if (tile.ExitPortal != null)
            {
                yield return tile.ExitPortal.Other;
            }
        }
    }
}
