using System;

namespace SolvaTra.Common
{
    /// <summary>
    /// A part of the add-in. The add-in module creates the components, registers them under their
    /// Name, calls Initialize on the UI thread, later InitializeAsync on a worker thread, and
    /// disposes them when it disconnects. The hooks a component does not need do nothing.
    /// </summary>
    public abstract class ComponentBase : IDisposable
    {
        public abstract string Name { get; }

        public virtual void Initialize()
        {
        }

        public virtual void InitializeAsync()
        {
        }

        public virtual void Dispose()
        {
        }
    }
}
