using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Ozeki
{
    /// <summary>
    /// The operating systems the SDK tells apart. The upper-case names are other spellings.
    /// </summary>
    public enum OsType
    {
        /// <summary>Windows.</summary>
        Windows,
        /// <summary>Linux.</summary>
        Linux,
        /// <summary>macOS.</summary>
        MacOS,
        /// <summary>Windows (other spelling).</summary>
        WINDOWS = Windows,
        /// <summary>Linux (other spelling).</summary>
        LINUX = Linux,
    }

    /// <summary>
    /// Facts about the operating system the SDK runs on.
    /// </summary>
    public static class CommonOS
    {
        /// <summary>The operating system.</summary>
        public static OsType Os
        {
            get
            {
                if (OperatingSystem.IsWindows())
                {
                    return OsType.Windows;
                }
                return OperatingSystem.IsMacOS() ? OsType.MacOS : OsType.Linux;
            }
        }

        /// <summary>
        /// True when the runtime is Mono.
        /// </summary>
        public static bool IsRunningOnMono()
        {
            return Type.GetType("Mono.Runtime") != null;
        }

        /// <summary>
        /// The name and version of the operating system, with the process architecture when asked.
        /// </summary>
        public static string GetOsVersion(bool withArchitecture)
        {
            string version = RuntimeInformation.OSDescription;
            return withArchitecture ? version + " " + RuntimeInformation.ProcessArchitecture : version;
        }
    }
}

namespace Ozeki.Common
{
    /// <summary>
    /// The version of the SDK.
    /// </summary>
    public static class VersionHelper
    {
        /// <summary>
        /// The version of this assembly, e.g. "1.0.0.0".
        /// </summary>
        public static string GetSDKVersionString()
        {
            return typeof(VersionHelper).Assembly.GetName().Version.ToString();
        }
    }

    /// <summary>
    /// The SDK's own log source.
    /// </summary>
    public static class OzSDK
    {
        /// <summary>The log source of the SDK.</summary>
        public static OzLogSource LogSource { get; } = OzLogSource.Create("Ozeki SDK");
    }

    /// <summary>
    /// Unpacks zip files.
    /// </summary>
    public static class OzZip
    {
        /// <summary>
        /// Extracts a zip into a folder (overwriting files there) and lists the files written; false
        /// when the zip can't be read.
        /// </summary>
        public static bool TryUnZip(string zipPath, string directory, out List<string> files)
        {
            files = new List<string>();
            try
            {
                using (ZipArchive archive = ZipFile.OpenRead(zipPath))
                {
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        if (entry.Name.Length == 0)
                        {
                            continue;
                        }
                        string target = Path.GetFullPath(Path.Combine(directory, entry.FullName));
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        entry.ExtractToFile(target, true);
                        files.Add(target);
                    }
                }
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is InvalidDataException || ex is UnauthorizedAccessException)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// A media error with its number.
    /// </summary>
    public class MediaException : Exception
    {
        /// <summary>
        /// Creates the error.
        /// </summary>
        public MediaException(int errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        /// <summary>The error number.</summary>
        public int ErrorCode { get; private set; }
    }

    /// <summary>
    /// A base for classes that free resources: Dispose runs Dispose(true) once.
    /// </summary>
    public abstract class DisposableClass : IDisposable
    {
        private int _disposed;

        /// <summary>
        /// Frees the resources.
        /// </summary>
        public void Dispose()
        {
            if (System.Threading.Interlocked.Exchange(ref _disposed, 1) != 0)
            {
                return;
            }
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Frees the resources; disposing is false from a finalizer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
    }

    /// <summary>
    /// A safe handle of a native object that a given function releases. Zero and minus one are
    /// invalid. The owner is kept alive as long as the handle.
    /// </summary>
    public class DelegatingSafeHandleZeroOneIsInvalid : SafeHandle
    {
        private readonly Action<IntPtr> _release;
        private readonly object _owner;

        /// <summary>
        /// Wraps a native handle with its release function.
        /// </summary>
        public DelegatingSafeHandleZeroOneIsInvalid(IntPtr handle, Action<IntPtr> release, object owner) : base(IntPtr.Zero, true)
        {
            _release = release;
            _owner = owner;
            SetHandle(handle);
        }

        /// <summary>True for zero and minus one.</summary>
        public override bool IsInvalid => handle == IntPtr.Zero || handle == new IntPtr(-1);

        /// <summary>
        /// Calls the release function.
        /// </summary>
        protected override bool ReleaseHandle()
        {
            _release?.Invoke(handle);
            return true;
        }
    }

    /// <summary>
    /// Calls with the raw handle of a safe handle, keeping it from being released meanwhile.
    /// </summary>
    public static class SafeHandleEx
    {
        /// <summary>
        /// Runs the action with the raw handle.
        /// </summary>
        public static void WithHandle(this SafeHandle safeHandle, Action<IntPtr> action)
        {
            WithHandle(safeHandle, h =>
            {
                action(h);
                return true;
            });
        }

        /// <summary>
        /// Runs the function with the raw handle.
        /// </summary>
        /// <exception cref="ObjectDisposedException">The handle is null or already released.</exception>
        public static T WithHandle<T>(this SafeHandle safeHandle, Func<IntPtr, T> func)
        {
            if (safeHandle == null || safeHandle.IsClosed)
            {
                throw new ObjectDisposedException(nameof(SafeHandle));
            }
            bool added = false;
            try
            {
                safeHandle.DangerousAddRef(ref added);
                return func(safeHandle.DangerousGetHandle());
            }
            finally
            {
                if (added)
                {
                    safeHandle.DangerousRelease();
                }
            }
        }
    }
}
