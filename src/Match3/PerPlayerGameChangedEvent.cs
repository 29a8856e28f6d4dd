/*
 * Base for game events tied to one player, who is stored as an id-based PlayerRef.
 */
namespace Match3
{
    public abstract class PerPlayerGameChangedEvent : GameChangedEvent
    {
        protected PerPlayerGameChangedEvent(Player player)
        {
            Player = new PlayerRef(player);
        }




        public PlayerRef Player { get; private set; }
    }
}
