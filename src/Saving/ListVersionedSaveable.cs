/*
 * Keeps a list of T and logs each Add or Subtract delta, adding or removing the item in the live
 * list and appending it to Additions or Subtractions, which the constructor creates as List<T>.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Saving
{
    public class ListVersionedSaveable<T> : VersionedSaveable
    {
        private List<T> _items;

        public ListVersionedSaveable(List<T> items)
        {
            _items = items;
            Additions = new List<T>();
            Subtractions = new List<T>();
        }

        public override object Value
        {
            get { return _items; }
        }

        protected override void InitValueFromJSON(object json)
        {
            _items = DeserializedJSONToList(json);
        }

        protected override object GetAdditionsOrSubtractionsForJSON(object json)
        {
            return DeserializedJSONToList(json);
        }

        private List<T> DeserializedJSONToList(object json)
        {
            // Deserialized JSON must be a List<object>; each element is cast to T during ToList,
            // so any mismatched element throws.
            return ((List<System.Object>)json).Cast<T>().ToList();
        }

        public override void Add(object delta)
        {
            var item = (T)delta;

            _items.Add(item);

            ((List<T>)Additions).Add(item);
        }

        public override void Subtract(object delta)
        {
            var item = (T)delta;

            // Remove drops only the first equal item and does nothing when none matches, yet the
            // item is still logged.
            _items.Remove(item);

            ((List<T>)Subtractions).Add(item);
        }
    }
}
