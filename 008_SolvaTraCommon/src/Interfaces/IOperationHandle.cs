namespace SolvaTra.Common.Interfaces
{
    public interface IOperationHandle
    {
        bool IsCanceled { get; }

        void Cancel();
    }
}
