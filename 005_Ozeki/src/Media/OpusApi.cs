using System;
using System.Runtime.InteropServices;
using System.IO;
using Ozeki.Common;

namespace Ozeki.Media
{
    /// <summary>
    /// Loads the native Opus library and exposes its functions.
    /// </summary>
    internal static class OpusApi
    {
        #region OPUS VARIABLES
        // values for request type
        public const int OPUS_APPLICATION_VOIP = 2048;
        /// <summary>
        /// These request codes are passed as the request argument of opus_encoder_ctl.
        /// </summary>
        public const int OPUS_SET_BITRATE_REQUEST = 4002;
        public const int OPUS_SET_VBR_REQUEST = 4006;
        public const int OPUS_SET_MAX_BANDWIDTH_REQUEST = 4004;
        public const int OPUS_SET_INBAND_FEC_REQUEST = 4012;
        public const int OPUS_SET_DTX_REQUEST = 4016;
        // values for bandwidth
        public const int OPUS_BANDWIDTH_NARROWBAND = 1101;
        public const int OPUS_BANDWIDTH_MEDIUMBAND = 1102;
        public const int OPUS_BANDWIDTH_WIDEBAND = 1103;
        public const int OPUS_BANDWIDTH_SUPERWIDEBAND = 1104;
        public const int OPUS_BANDWIDTH_FULLBAND = 1105;

        //declaration for the c function call (opus_encoder_create)
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IntPtr opus_encoder_create_delegate(int Fs, int channels, int application, out int error);
        /// <summary>
        /// A static variable, delegate initialized to the *_delegate type function.
        /// After initialization, it will point to an actual unmanaged function just like a C style function pointer.
        /// This makes it possible to call a native function from a managed function pointer.
        /// </summary>
        public static opus_encoder_create_delegate opus_encoder_create;

        //declaration for the c function call (opus_encoder_destroy)
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void opus_encoder_destroy_delegate(IntPtr st);
        /// <summary>
        /// A static variable, delegate initialized to the *_delegate type function.
        /// After initialization, it will point to an actual unmanaged function just like a C style function pointer.
        /// This makes it possible to call a native function from a managed function pointer.
        /// </summary>
        public static opus_encoder_destroy_delegate opus_encoder_destroy;

        //declaration for the c function call (opus_encoder_ctl)
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int opus_encoder_ctl_delegate(IntPtr st, int request, int value);
        /// <summary>
        /// A static variable, delegate initialized to the *_delegate type function.
        /// After initialization, it will point to an actual unmanaged function just like a C style function pointer.
        /// This makes it possible to call a native function from a managed function pointer.
        /// </summary>
        public static opus_encoder_ctl_delegate opus_encoder_ctl;

        //declaration for the c function call (opus_encode)
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int opus_encode_delegate(IntPtr st, short[] pcm, int frame_size, byte[] data, int max_data_bytes);
        /// <summary>
        /// A static variable, delegate initialized to the *_delegate type function.
        /// After initialization, it will point to an actual unmanaged function just like a C style function pointer.
        /// This makes it possible to call a native function from a managed function pointer.
        /// </summary>
        public static opus_encode_delegate opus_encode;

        //declaration for the c function call (opus_decoder_create)
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IntPtr opus_decoder_create_delegate(int Fs, int channels, out int error);
        /// <summary>
        /// A static variable, delegate initialized to the *_delegate type function.
        /// After initialization, it will point to an actual unmanaged function just like a C style function pointer.
        /// This makes it possible to call a native function from a managed function pointer.
        /// </summary>
        public static opus_decoder_create_delegate opus_decoder_create;

        //declaration for the c function call (opus_decoder_destroy)
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void opus_decoder_destroy_delegate(IntPtr st);
        /// <summary>
        /// A static variable, delegate initialized to the *_delegate type function.
        /// After initialization, it will point to an actual unmanaged function just like a C style function pointer.
        /// This makes it possible to call a native function from a managed function pointer.
        /// </summary>
        public static opus_decoder_destroy_delegate opus_decoder_destroy;

        //declaration for the c function call (opus_decode)
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int opus_decode_delegate(IntPtr st, byte[] data, int len, short[] pcm, int frame_size, int decode_fec);
        /// <summary>
        /// A static variable, delegate initialized to the *_delegate type function.
        /// After initialization, it will point to an actual unmanaged function just like a C style function pointer.
        /// This makes it possible to call a native function from a managed function pointer.
        /// </summary>
        public static opus_decode_delegate opus_decode;

        //declaration for the c function call (opus_strerror)
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IntPtr opus_strerror_delegate(int error);
        /// <summary>
        /// A static variable, delegate initialized to the *_delegate type function.
        /// After initialization, it will point to an actual unmanaged function just like a C style function pointer.
        /// This makes it possible to call a native function from a managed function pointer.
        /// </summary>
        public static opus_strerror_delegate opus_strerror;
        #endregion

        #region DLL PINVOKES
        /// <summary>
        /// Windows loader functions, used only when running on Windows.
        /// </summary>
        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr LoadLibrary([MarshalAs(UnmanagedType.LPWStr)] string lpFileName);

        [DllImport("kernel32", SetLastError = true)]
        private static extern IntPtr GetProcAddress(IntPtr hModule, string procName);

        [DllImport("kernel32", SetLastError = true)]
        private static extern bool FreeLibrary(IntPtr hModule);

        /// <summary>
        /// Linux loader functions from libdl, used only when running on Linux.
        /// </summary>
        [DllImport("libdl.so.2")]
        private static extern IntPtr dlopen(string fileName, int flags);

        // Function to resolve symbols
        [DllImport("libdl.so.2")]
        private static extern IntPtr dlsym(IntPtr handle, string symbol);

        /// <summary>
        /// Load passes RTLD_NOW so every symbol is resolved when the library opens rather than on
        /// first call.
        /// </summary>
        const int RTLD_LAZY = 1;  // Lazy binding
        const int RTLD_NOW = 2;   // Immediate binding

        [DllImport("libdl.so.2")]
        private static extern int dlclose(IntPtr handle);

        /// <summary>
        /// Guards loading and unloading so the handle and delegates change together.
        /// </summary>
        private static readonly object _lock = new object();
        
        // Whether the library has been loaded
        private static bool _initialized = false;

        // Stores a handle to the opened library so that its exported functions can be looked up
        private static nint _dllHandle;
        #endregion

        /// <summary>
        /// Returns a placeholder text when the library is not loaded, instead of calling a null
        /// delegate.
        /// </summary>
        public static string GetErrorString(int error)
        {
            if (opus_strerror == null)
            {
                return "opus_strerror not loaded";
            }
            IntPtr strPointer = opus_strerror(error);
            // The native message is read as an ANSI C string from memory the library owns; it is
            // not freed here.
            return Marshal.PtrToStringAnsi(strPointer);
         }

        /// <summary>
        /// Maps a sample rate to the narrowest Opus bandwidth covering it; e.g. 16000 gives
        /// wideband, 44100 gives fullband.
        /// </summary>
        public static int GetBandwidth(int sampleRate)
        {
            // Thresholds are inclusive, so exactly 8000 Hz still maps to narrowband.
            if (sampleRate <= 8000)
            {
                return OPUS_BANDWIDTH_NARROWBAND;
            }
            if (sampleRate <= 12000)
            {
                return OPUS_BANDWIDTH_MEDIUMBAND;
            }
            if (sampleRate <= 16000)
            {
                return OPUS_BANDWIDTH_WIDEBAND;
            }
            if (sampleRate <= 24000)
            {
                return OPUS_BANDWIDTH_SUPERWIDEBAND;
            }
            return OPUS_BANDWIDTH_FULLBAND;
        }

        /// <summary>
        /// Loads the Opus library. When it is loaded, delegates are created for the exported functions.
        /// Further calls do nothing while the library stays loaded.
        /// </summary>
        public static void Load()
        {
            // If the opus library is already loaded, do nothing.
            if (_initialized)
                return;

            // Encapsulate the following to make this object thread safe.
            lock (_lock)
            {
                // Check again inside the locking mechanism.
                if (_initialized)
                    return;

                // Get the path of the ressources
                string _dllPath = OpusApi.UnpackOpusLibrary();

                // On any OS other than Windows or Linux no handle is set and the zero check below
                // throws; in practice UnpackOpusLibrary throws first.
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    // Load the DLL and store its memory location in a temporary nint
                    _dllHandle = LoadLibrary(_dllPath);
                }
                else
                {
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                        _dllHandle = dlopen(_dllPath, RTLD_NOW);
                }

                // A zero handle means the loader failed, e.g. the file is missing or built for the
                // wrong architecture.
                if (_dllHandle == IntPtr.Zero)
                {
                    throw new VoIPException(10007, "Opus codec initialization has failed.");
                }

                //create the native variables by getting the pointer and creating a delegate out of it;
                opus_encoder_create = LoadFunction<opus_encoder_create_delegate>("opus_encoder_create");

                opus_encoder_destroy = LoadFunction<opus_encoder_destroy_delegate>("opus_encoder_destroy");

                opus_encoder_ctl = LoadFunction<opus_encoder_ctl_delegate>("opus_encoder_ctl");

                opus_encode = LoadFunction<opus_encode_delegate>("opus_encode");

                opus_decoder_create = LoadFunction<opus_decoder_create_delegate>("opus_decoder_create");

                opus_decoder_destroy = LoadFunction<opus_decoder_destroy_delegate>("opus_decoder_destroy");

                opus_decode = LoadFunction<opus_decode_delegate>("opus_decode");

                opus_strerror = LoadFunction<opus_strerror_delegate>("opus_strerror");

                // When OpusLibrary is loaded, set the flag to be true.
                _initialized = true;
            }
        }

        /// <summary>
        /// To unload Opus library.
        /// </summary>
        public static void Unload()
        {
            // Encapsulates the following functions to make them thread safe.
            lock (_lock)
            {
                // If the DLL has loaded no functions and has a memory location handle of 0 or null pointer, do nothing.
                if (_dllHandle == IntPtr.Zero)
                    return;

                // Frees the native library while existing encoder or decoder handles may still
                // point into it; callers must destroy those first.
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    // Unload the DLL
                    FreeLibrary(_dllHandle);
                }
                else
                {
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                        dlclose(_dllHandle);
                }

                // Clearing the handle and flag lets a later Load open the library again.
                _dllHandle = IntPtr.Zero;
                _initialized = false;

                // Reset delegates;
                opus_encoder_create = null;
                opus_encoder_destroy = null;
                opus_encoder_ctl = null;
                opus_encode = null;
                opus_decoder_create = null;
                opus_decoder_destroy = null;
                opus_decode = null;
                opus_strerror = null;
            }
        }

        /// <summary>
        /// Unpacks the resources and returns the path of the Opus library for the current platform.
        /// </summary>
        private static string UnpackOpusLibrary()
        {
            // Picks the library build matching the process bitness, as a 32-bit process cannot
            // load a 64-bit library.
            if (Environment.Is64BitProcess)
            {
                // Resources are unpacked before the path is built, so the file exists when it is
                // loaded.
                ResourceManager.UnpackX64Resources();
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    return Path.Combine(ResourceManager.GetX64ResourcePath(), "opus_x64.dll");
                }
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    return Path.Combine(ResourceManager.GetX64ResourcePath(), "opus_x64.so");
                }

                throw new PlatformNotSupportedException("Unsupported OS for Opus codec.");
            }
            ResourceManager.UnpackX86Resources();
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return Path.Combine(ResourceManager.GetX86ResourcePath(), "opus_x86.dll");
            }
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                return Path.Combine(ResourceManager.GetX86ResourcePath(), "opus_x86.so");
            }
            throw new PlatformNotSupportedException("Unsupported OS for Opus codec.");
        }

        /// <summary>
        /// It looks up the desired function and returns a delegate which is ready to run this function. 
        /// </summary>
        private static T LoadFunction<T>(string name) where T : Delegate // Generic function with the condition to be a delegate type.
        {
            IntPtr functionPtr = IntPtr.Zero;

            // The symbol is looked up by its exported name in the handle opened by Load.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                functionPtr = GetProcAddress(_dllHandle, name);
            else
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                    functionPtr = dlsym(_dllHandle, name);
            }

            // Check if PInvoke call failed
            if (functionPtr == IntPtr.Zero)
            {
                // A missing export is fatal because every delegate is needed for encoding and
                // decoding.
                throw new VoIPException(10007, $"Could not load native function. Function name: {name}");
            }

            // Converts unmanaged function pointer to a managed delegate and return it
            return Marshal.GetDelegateForFunctionPointer<T>(functionPtr);
        }
    }

}
