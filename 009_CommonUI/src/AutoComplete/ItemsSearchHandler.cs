using System;
using System.Threading;

namespace CommonUI.AutoComplete
{
    /// <summary>
    /// Runs searches through OnSearch; a new search cancels the previous one, and only the results
    /// of the latest search reach OnSearchCompleted, on the thread that started it.
    /// </summary>
    public class ItemsSearchHandler<T>
    {
        private SearchData _current;
        private SynchronizationContext _context;

        public Action<SearchData> OnSearch { get; set; }

        public Action<SearchData, T[]> OnSearchCompleted { get; set; }

        public void SearchItems(string query)
        {
            if (_current != null)
            {
                _current.OperationHandle.Cancel();
            }
            _context = SynchronizationContext.Current;
            var data = new SearchData(query);
            _current = data;
            if (OnSearch != null)
            {
                OnSearch(data);
            }
        }

        public void SearchCompleted(SearchData data, T[] results)
        {
            SendOrPostCallback deliver = state =>
            {
                if (data == _current && !data.OperationHandle.IsCanceled && OnSearchCompleted != null)
                {
                    OnSearchCompleted(data, results);
                }
            };
            var context = _context;
            if (context != null && context != SynchronizationContext.Current)
            {
                context.Post(deliver, null);
            }
            else
            {
                deliver(null);
            }
        }
    }
}
