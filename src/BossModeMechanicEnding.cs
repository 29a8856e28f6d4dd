/*
 * Game event with no data, marking that boss mode mechanics ended.
 */
using CommonTypes;
using Match3;

public class BossModeMechanicEnding : GameChangedEvent
{
	public BossModeMechanicEnding () 
	{

	}

	public override string ToString ()
	{
		return "Boss Mode Mechanics Ended";
	}
}
