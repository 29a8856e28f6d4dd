/*
 * Board event holding the minimum and maximum visible cell bounds, both fixed at construction.
 */
using CommonTypes;
using System.Text;

//EventDefinition: Defines an event that will occur when the min and max visible bounds have changed.
namespace Match3
{
	public class VisibleBoundsChangedEvent : BoardChangedEvent
	{

        public VisibleBoundsChangedEvent(Vector2Int minVisibleBounds, Vector2Int maxVisibleBounds)
        {
            this.MinVisibleBounds = minVisibleBounds;
            this.MaxVisibleBounds = maxVisibleBounds;
        }

        public Vector2Int MinVisibleBounds
        {
            get; private set;
        }

        public Vector2Int MaxVisibleBounds
        {
            get; private set;
        }

        public override string ToString()
        {
            var builder = new StringBuilder();
            // AppendLine adds a line break that TrimEnd then strips, so the result is a single
            // line ending with 'MaxVisibleBounds = ' and the max value.
            builder.AppendLine("Visible Bounds Changed Event"
                               + " MinVisibleBounds = " + MinVisibleBounds
                               + " MaxVisibleBounds = " + MaxVisibleBounds);
            return builder.ToString().TrimEnd();
        }
    }
}
