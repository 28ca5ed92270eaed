using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Utilities;

namespace CommonUI.AutoComplete
{
    /// <summary>
    /// One search: its query and the handle that cancels it when a newer search starts.
    /// </summary>
    public class SearchData
    {
        public SearchData(string query)
        {
            Query = query;
            OperationHandle = new OperationHandle();
        }

        public string Query { get; private set; }

        public IOperationHandle OperationHandle { get; private set; }
    }
}
