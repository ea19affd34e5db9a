using System;
using System.Threading.Tasks;

namespace GALNEREL.BelviDor.Communication
{
    /// <summary>
    /// Defines members that are required to send commands to a lock.
    /// </summary>
    public interface ILockCommunicationInterface : IDisposable
    {
        /// <summary>
        /// Gets the interface ID.
        /// </summary>
        string Id { get; }
        /// <summary>
        /// Gets the interface name.
        /// </summary>
        string Name { get; }
        /// <summary>
        /// Gets a value indicating whether the interface is connected with a lock.
        /// </summary>
        bool IsConnected { get; }
        /// <summary>
        /// Gets a value indicating whether the interface is initialized.
        /// </summary>
        bool IsInitialized { get; }
        /// <summary>
        /// Gets a value indicating whether the interface is busy.
        /// </summary>
        bool IsBusy { get; }
        /// <summary>
        /// Initializes the interface. This should be run before a command is executed.
        /// </summary>
        /// <returns>
        /// A task representing the async operation. The task result contains a <see langword="true"/> value if the initialization operation succeeded, otherwise <see langword="false"/>.
        /// </returns>
        Task<bool> InitializeAsync();
        /// <summary>
        /// Sends a command to the lock.
        /// </summary>
        /// <param name="commandPacket">
        /// The command which will be send.
        /// </param>
        /// <returns>
        /// A task representing the async operation. The task result contains the received response data.
        /// </returns>
        Task<ILockCommandResponse> SendCommandAsync(IReadOnlyLockCommandPacket commandPacket);
        /// <summary>
        /// Gets fired when the connection state has been changed. This indicates a change of the property <see cref="IsConnected"/>.
        /// </summary>
        event EventHandler ConnectionStateChanged;
    }
}
