/*
 * Presents a list as an indexed source: subclasses supply Count and ItemAt, and the base class
 * enumerates by index from 0 up to Count. ListViewModelEnumerable adapts any sequence by counting
 * and indexing it with LINQ. For a sequence that is not a list, this walks the sequence again on
 * every call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace CaldaVio.ViewModels
{
    public abstract class ListViewModel : IEnumerable<ListItemModel>
    {
        protected ListViewModel()
        {
        }

        public abstract int Count { get; }

        public abstract ListItemModel ItemAt(int index);

        public string Titolo { get; protected set; }

        public IEnumerator<ListItemModel> GetEnumerator()
        {
            // Count is read again on every step, so a source that grows or shrinks during
            // enumeration changes where the loop stops.
            for (int i = 0; i < Count; i++)
            {
                yield return ItemAt(i);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ListViewModelEnumerable : ListViewModel
    {
        IEnumerable<ListItemModel> _source;

        public ListViewModelEnumerable(IEnumerable<ListItemModel> source)
        {
            _source = source;
        }

        public override ListItemModel ItemAt(int index)
        {
            return _source.ElementAt(index);
        }

        public override int Count
        {
            get
            {
                return _source.Count();
            }
        }
    }
}
