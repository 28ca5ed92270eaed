using System;

namespace SolvaTra.Common.Interfaces
{
    /// <summary>
    /// A control shown on behalf of another window: RealOwnerHandle is that window.
    /// </summary>
    public interface IHostedControl
    {
        IntPtr RealOwnerHandle { get; }
    }
}
