/*
 * Records a swap attempt between a main tile and a secondary tile: its kind, whether it was
 * automatic, references to both tiles, and GemInfos of their gems. ScoreController scores only
 * valid swaps, by the types of the gems involved.
 */
using CommonTypes;

namespace Match3
{
	public class GemSwapEvent : BoardChangedEvent
	{
		public enum GemSwapType
		{
			VALID_SWAP,
			NON_MATCH_SWAP,
			INVALID_SWAP,
			TELEPORT_SWAP
		}

		public GemSwapEvent(GemSwapType swapType, Tile mainTile, Tile secondaryTile, bool automaticSwap)
		{
			SwapType = swapType;
			AutomaticSwap = automaticSwap;
			MainGemTile = new TileRef(mainTile);
			MainGemInfo = new GemInfo(mainTile.Gem);
			SecondaryGemTile = new TileRef(secondaryTile);
			// The secondary tile may be empty, leaving SecondaryGemInfo null. Both tiles
			// themselves must be non-null, since their Gem is read.
			if (secondaryTile.Gem != null) {
				SecondaryGemInfo = new GemInfo(secondaryTile.Gem);                
			}
		}

		public TileRef MainGemTile { get; private set; }

		public TileRef SecondaryGemTile { get; private set; }

		public GemSwapType SwapType { get; private set; }

		public GemInfo MainGemInfo { get; private set; }

		public GemInfo SecondaryGemInfo { get; private set; }

		public bool AutomaticSwap { get; private set; }

		public override string ToString()
		{
			// An invalid swap prints only the main gem. Otherwise an empty secondary tile prints
			// as "Empty Tile", followed by its TileRef text in place of a position.
			if (SwapType == GemSwapType.INVALID_SWAP) {
				return string.Format("Invalid swap attempted for Gem {0}", MainGemInfo);
			} else {
				return string.Format("Gem {0} @ {1} swapped with {2} @ {3}] ({4})", MainGemInfo.GemRef, MainGemInfo.Position, (SecondaryGemInfo != null ? SecondaryGemInfo.GemRef.ToString() : "Empty Tile"), (SecondaryGemInfo != null ? SecondaryGemInfo.Position.ToString() : SecondaryGemTile.ToString()), SwapType);
			}
		}
	}
}
