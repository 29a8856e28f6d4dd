/*
 * Board-change event holding a reference to a tile and an Open flag passed in at construction.
 */
using CommonTypes;

namespace Match3
{
	public class GlumpSpawnerChangedEvent : BoardChangedEvent
	{
		public GlumpSpawnerChangedEvent(Tile glumpSpawnerTile, bool open)
		{
			GlumpSpawnerTile = new TileRef(glumpSpawnerTile);
			Open = open;
		}

		public TileRef GlumpSpawnerTile { get; private set; }

		public bool Open { get; private set; }
	}
}
