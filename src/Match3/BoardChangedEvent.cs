/*
 * Common base for board events, itself a ModelChangedEvent, adding no members.
 */
namespace Match3
{
	public class BoardChangedEvent : ModelChangedEvent { }
}
