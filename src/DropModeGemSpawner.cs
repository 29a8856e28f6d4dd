/*
 * Spawns gems for a level that has droppable pieces. Each new gem may, with a chance set by the
 * level, become one of three droppable types or a single moshling; otherwise it falls back to the
 * base weighted colour spawn. Every time it picks, the spawner checks caps and targets against
 * both its own per-type spawn counts and the current counts read from the shared board state. The
 * moshling is offered only when no droppable type is still eligible and none remain on the board.
 * Initial filling uses the level's initial droppable counts as the cap in place of the running
 * maximum.
 */
using Match3;

public class DropModeGemSpawner : GemSpawner
{
	public const int NUMBER_OF_DROPPABLE_TYPES = 3;
	private readonly BoardState _boardState;
	private bool _moshlingSpawned;

	/// <summary>
	/// Running count per droppable type, indexed 0 to 2 as in GetDroppableType. It only grows,
	/// either through a spawn or by being raised to the number currently on the board.
	/// </summary>
	private readonly int[] _droppablesSpawned = new int[NUMBER_OF_DROPPABLE_TYPES];

	public DropModeGemSpawner( LevelDescription levelDescription, Random random, BoardState boardState, IGemFactory gemFactory )
		: base( levelDescription, random, gemFactory )
	{
		_boardState = boardState;
	}

	/// <summary>
	/// The copy takes over the per-type spawn counts, so the clone keeps applying the same targets
	/// on the new board state.
	/// </summary>
	public override GemSpawner Clone( Random random, BoardState boardState, IGemFactory gemFactory )
	{
		DropModeGemSpawner clone = new DropModeGemSpawner( _levelDescription, random, boardState, gemFactory );
		for( int droppableIndex = 0; droppableIndex < _droppablesSpawned.Length; ++droppableIndex )
		{
			clone._droppablesSpawned[droppableIndex] = _droppablesSpawned[droppableIndex];
		}
		return clone;
	}

	override public Gem CreateGem()
	{
		float roll = _random.GetNextFloat();

		// For example, with ChanceOfDroppableSpawn at 0.1, a roll of 0.05 tries a droppable, while
		// a roll of 0.4 goes straight to the base spawn.
		bool createDroppableGem = roll < _levelDescription.ChanceOfDroppableSpawn;

		if( createDroppableGem )
		{
			// A null result means no droppable type is eligible, so the slot falls through to a
			// normal gem instead of staying empty.
			Gem gem = CreateDroppableGemIfMaxNotReached( _levelDescription.MaxDroppables );
			if( null != gem )
			{
				return gem;
			}
		}

		return base.CreateGem();
	}

	/// <summary>
	/// A type is eligible only while its spawn count is below the level target and its board count
	/// is below the given cap. For example, with a target of 4 and 4 already spawned, the type is
	/// excluded even if none are on the board.
	/// </summary>
	private Gem CreateDroppableGemIfMaxNotReached( int[] maxDroppables )
	{
		System.Collections.Generic.List< GemType > gemTypesBelowMaxAndTarget = new System.Collections.Generic.List< GemType >();
		int totalCurrentDroppables = 0;
		for( int gemIndex = 0; gemIndex < NUMBER_OF_DROPPABLE_TYPES; gemIndex++ )
		{
			GemType gemType = GetDroppableType( gemIndex );
			int numberOfGemsOfType = _boardState.GetNumberOfGemsOfType( gemType );
			totalCurrentDroppables += numberOfGemsOfType;
			bool belowTarget = _droppablesSpawned[gemIndex] < _levelDescription.DroppableTargets[gemIndex];
			bool belowMax = numberOfGemsOfType < maxDroppables[gemIndex];
			if( belowTarget && belowMax )
			{
				gemTypesBelowMaxAndTarget.Add( gemType );
			}

			// Raising the count to the board count makes droppables that are already on the board
			// count against the target.
			if (numberOfGemsOfType > _droppablesSpawned[gemIndex])
			{
				_droppablesSpawned[gemIndex] = numberOfGemsOfType;
			}
		}

		// Store whether the moshling is on the board or not
		if (_boardState.GetNumberOfGemsOfType (GemType.DROPPABLE_MOSHLING) > 0) {
			_moshlingSpawned = true;
		}

		// If there are no droppables on the board already (which have not been collected),
		// and all of the targets have been met, but there isn't a Moshling already on the board,
		// then spawn a moshling.
		if( gemTypesBelowMaxAndTarget.Count == 0 && 0 == totalCurrentDroppables && !_moshlingSpawned )
		{
			// Reached only when no type is eligible, no droppable is on the board and no moshling
			// has been seen on it. The new gem is also stored on the board state as its moshling.
			Gem gem = GemFactory.CreateGem( GemType.DROPPABLE_MOSHLING, GemColor.NOT_APPLICABLE );
			_boardState.DroppableMoshlingGem = (DroppableMoshlingGem)gem;
			return gem;
		}

		if( 0 < gemTypesBelowMaxAndTarget.Count )
		{
			// One eligible type is picked at random, and its spawn count is raised before the gem
			// is created.
			int gemTypeIndex = _random.GetNextInt( 0, gemTypesBelowMaxAndTarget.Count );
			_droppablesSpawned[GetDroppableIndex( gemTypesBelowMaxAndTarget[gemTypeIndex] )] ++;
			return GemFactory.CreateGem( gemTypesBelowMaxAndTarget[gemTypeIndex], GemColor.NOT_APPLICABLE );
		}

		// Return null to indicate that any droppables should be ignored
		return null;
	}


	/// <summary>
	/// Returns null when the level asks for no initial droppables or no type is eligible, just as
	/// the base spawner always does.
	/// </summary>
	override public Gem CreateInitialGem()
	{
		int numberOfDroppablesInBoard = 0;
		foreach( int count in _levelDescription.InitialDroppables )
		{
			numberOfDroppablesInBoard += count;
		}

		if( 0 < numberOfDroppablesInBoard )
		{
			Gem gem = CreateDroppableGemIfMaxNotReached( _levelDescription.InitialDroppables );
			if( null != gem )
			{
				return gem;
			}
		}

		return null;
	}
	
	public static GemType GetDroppableType( int droppableIndex )
	{
		switch( droppableIndex )
		{
		case 0:
			return GemType.DROPPABLE_1;
		case 1:
			return GemType.DROPPABLE_2;
		case 2:
			return GemType.DROPPABLE_3;
		default:
			throw new System.InvalidOperationException( "Trying to get droppable gem type for invalid droppable type "+droppableIndex );
		}
	}

	/// <summary>
	/// The moshling shares index 0 with the first droppable type. Any non-droppable type throws.
	/// </summary>
	public static int GetDroppableIndex( GemType gemType )
	{
		switch( gemType )
		{
		case GemType.DROPPABLE_1:
		case GemType.DROPPABLE_MOSHLING:
			return 0;
		case GemType.DROPPABLE_2:
			return 1;
		case GemType.DROPPABLE_3:
			return 2;
		default:
			throw new System.InvalidOperationException( "Trying to get droppable index type for invalid gem type "+gemType );
		}
	}
}
