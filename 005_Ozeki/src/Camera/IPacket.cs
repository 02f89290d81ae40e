/*
 * A disposable packet that is filled by reading from a socket, turned into bytes by Prepare, and
 * tracked by timestamps and state flags.
 */
using System.Net.Sockets;
using System;
using System.Collections.Generic;

namespace Ozeki.Camera;

public interface IPacket : IDisposable
{
    void CompleteFrom(Socket socket);
    IEnumerable<byte> Prepare();

    DateTime Created { get; }
    /// <summary>
    /// Nullable so that a packet which has not been transferred yet can have no value.
    /// </summary>
    DateTime? Transferred { get; }
    bool IsComplete { get; }
    bool IsReadOnly { get; }
    bool Disposed { get; }
    long Length { get; }
}
