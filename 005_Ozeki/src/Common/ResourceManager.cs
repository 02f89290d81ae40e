/*
 * Copies native libraries that are embedded as zip resources onto disk, into a folder per SDK
 * version under common application data, with one subfolder per architecture. Each Unpack method
 * takes the shared lock and creates its architecture folder through a caching path getter. It then
 * picks Linux or Windows resource names by OS and Mono check, and passes each one to
 * UnpackResource. UnpackResource looks in the executing assembly first, then in a platform
 * assembly; it writes the bytes, unzips them, deletes the zip if extraction succeeds, and can
 * strip an architecture tag from an extracted file name. The path getters compute their folder
 * once and keep it in static fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Ozeki.Common
{
    /// <summary>
    /// This class is responsible for extracting natives from OzekiSDk.dll and storing them on disk. After the files are successfully extracted,
    /// the path to the files can be acquired by calling ResourceManager.GetX86ResourcePath/GetX64ResourcePath/GetArmResourcePath
    /// </summary>
    public static class ResourceManager
    {
        private static readonly string PUBLISHER = "Ozeki";
        private static readonly string PRODUCT = "Ozeki SDK";
        /// <summary>
        /// The version is the last path segment, so each SDK version extracts into its own folder
        /// and does not overwrite another version's libraries.
        /// </summary>
        private static readonly string VERSION = VersionHelper.GetSDKVersionString();
        /// <summary>
        /// Shared by the three Unpack methods, so only one of them writes into the resource folders
        /// at a time.
        /// </summary>
        private static readonly object _syncObj = new object();
        /// <summary>
        /// First assembly UnpackResource searches for a manifest resource; the platform assembly is
        /// tried only when this lookup returns null.
        /// </summary>
        private static Assembly assembly = getAssembly();
        /// <summary>
        /// An empty string means not computed yet; the getters fill these fields on first call and
        /// reuse them afterwards.
        /// </summary>
        private static string resourcePath = "";
        private static string x64ResourcePath = "";
        private static string x86ResourcePath = "";
        private static string ArmResourcePath = "";

        private static Assembly getAssembly()
        {
            return Assembly.GetExecutingAssembly();
        }

        /// <summary>
        /// Maps the OS to the assembly expected to hold that platform's resources, whose names
        /// start with "OzekiSDK_Windows" or "OzekiSDK_Linux"; any other OS value falls back to the
        /// executing assembly.
        /// </summary>
        private static Assembly getAssemblyForPlatform(OsType osType)
        {
            switch (osType)
            {
                case OsType.WINDOWS:
                    return getAssemblyByName("OzekiSDK_Windows");
                case OsType.LINUX:
                    return getAssemblyByName("OzekiSDK_Linux");
                default:
                    return Assembly.GetExecutingAssembly();
            }
        }

        private static Assembly getAssemblyByName(string name)
        {
            // Substring match on the full name: "OzekiSDK_Windows" matches a loaded assembly whose
            // full name begins "OzekiSDK_Windows, Version=...", and the first such match wins.
            Assembly thisAssembly = AppDomain.CurrentDomain.GetAssemblies().ToList().FirstOrDefault(x => x.FullName.Contains(name));
            // Any exception while locating or loading the file is swallowed, leaving the executing
            // assembly fallback below.
            try
            {
                // try to load the named assembly from a dll file in the same directory
                if (thisAssembly == null)
                {
                    // Looks for name plus ".dll" in the directory that holds the executing
                    // assembly.
                    string currentDir = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                    currentDir = Path.Combine(currentDir, name + ".dll");

                    if (File.Exists(currentDir))
                    {
                        thisAssembly = System.Reflection.Assembly.LoadFile(currentDir);
                    }
                } 
            } catch
            {
            }

            // load the current assembly if the named assembly could not be found
            if (thisAssembly == null)
            {
                // Ensures a non-null result; if the resource is missing here too, UnpackResource
                // throws.
                thisAssembly = Assembly.GetExecutingAssembly();
            }
            return thisAssembly;
        }

        /// <summary>
        /// This function unpacks the x86 resources into a preset directory.
        /// </summary>
        public static void UnpackX86Resources()
        {
            lock (_syncObj)
            {
                // CreateDirectory also creates the missing parent folders of the version path.
                string path = GetX86ResourcePath();
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);

                // Mono counts as Linux even on Windows, so the .so resource names are used in that
                // case.
                if (CommonOS.Os == OsType.LINUX || CommonOS.IsRunningOnMono())
                {
                    // Unpack Linux resources
                    string _path = Path.Combine(path, "LinuxNativeLib.so");
                    string _zip = Path.Combine(path, "LinuxNativeLib.zip");
                    // On Linux the existing .so is deleted and the archive is always extracted
                    // again, whereas the Windows branch skips any library already present.
                    if (File.Exists(_path))
                        File.Delete(_path);
                    UnpackResource("OzekiSDK_Linux.Resources.LinuxNativeLib.zip", _zip);

                    _path = Path.Combine(path, "opus_x86.so");
                    _zip = Path.Combine(path, "opus_x86.zip");
                    if (File.Exists(_path))
                        File.Delete(_path);
                    UnpackResource("OzekiSDK_Linux.Resources.opus_x86.zip", _zip);
                }
                else
                {
                    // Unpack Windows resources
                    string _path = Path.Combine(path, "NativeLib.dll");
                    string _zip = Path.Combine(path, "NativeLib.zip");
                    if (!File.Exists(_path))
                        UnpackResource("OzekiSDK_Windows.Resources.NativeLib.zip", _zip);

                    _path = Path.Combine(path, "libmp3lame.dll");
                    _zip = Path.Combine(path, "libmp3lame.zip");
                    if (!File.Exists(_path))
                        UnpackResource("OzekiSDK_Windows.Resources.LibMp3Lame.X86.libmp3lame.zip", _zip);

                    _path = Path.Combine(path, "MPEG4NativeLib.dll");
                    _zip = Path.Combine(path, "MPEG4NativeLib.zip");
                    if (!File.Exists(_path))
                        UnpackResource("OzekiSDK_Windows.Resources.MPEG4NativeLib.zip", _zip);

                    // The presence check uses the extracted dll name, not the zip name; for
                    // ffmpeg, avcodec-57.dll stands for the whole archive.
                    _zip = Path.Combine(path, "opus_x86.zip");
                    if (!File.Exists(Path.Combine(path, "opus_x86.dll")))
                        UnpackResource("OzekiSDK_Windows.Resources.opus_x86.zip", _zip);

                    _zip = Path.Combine(path, "ffmpegx86.zip");
                    if (!File.Exists(Path.Combine(path, "avcodec-57.dll")))
                        UnpackResource("OzekiSDK_Windows.Resources.ffmpegx86.ffmpegx86.zip", _zip);

                    _path = Path.Combine(path, "vcomp100.dll");
                    string _fpath = Path.Combine(path, "vcomp100.zip");
                    if (!File.Exists(_path))
                        UnpackResource("OzekiSDK_Windows.Resources.vcomp100.zip", _fpath);
                }
            }
        }

        /// <summary>
        /// This function unpacks the arm resources into a preset directory.
        /// </summary>
        public static void UnpackArmResources()
        {
            lock (_syncObj)
            {
                string path = GetArmResourcePath();
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);

                // Without Linux or Mono, only the empty arm folder is created.
                if (CommonOS.Os != OsType.LINUX && !CommonOS.IsRunningOnMono())
                    // Currently there are no arm resources for Windows.
                    return;

                string DLLPath = Path.Combine(path, "LinuxNativeLib(arm).so");
                string zipPath = Path.Combine(path, "LinuxNativeLib(arm).zip");
                string _path = Path.Combine(path, "LinuxNativeLib.so");
                // The renamed library must not already exist, because File.Move throws when the
                // destination file exists.
                if (File.Exists(_path))
                    File.Delete(_path);
                // rename is true, so after extraction "LinuxNativeLib(arm).so" is moved to
                // "LinuxNativeLib.so", the name deleted just above.
                UnpackResource("OzekiSDK_Linux.Resources.LinuxNativeLib(arm).zip", zipPath, true, DLLPath);
            }
        }

        /// <summary>
        /// This function unpacks the x64 resources into a preset directory.
        /// </summary>
        public static void UnpackX64Resources()
        {
            lock (_syncObj)
            {
                string path = GetX64ResourcePath();
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);

                if (CommonOS.Os == OsType.LINUX || CommonOS.IsRunningOnMono())
                {
                    // Unpack linux resources
                    string DLLPath = Path.Combine(path, "LinuxNativeLib(x64).so");
                    string _path = Path.Combine(path, "LinuxNativeLib.so");
                    string zipPath = Path.Combine(path, "LinuxNativeLib(x64).zip");

                    if (File.Exists(_path))
                        File.Delete(_path);
                    // Same pattern as arm: extracts "LinuxNativeLib(x64).so" and renames it to the
                    // "LinuxNativeLib.so" deleted just before.
                    UnpackResource("OzekiSDK_Linux.Resources.LinuxNativeLib(x64).zip", zipPath, true, DLLPath);

                    _path = Path.Combine(path, "opus_x64.so");
                    zipPath = Path.Combine(path, "opus_x64.zip");

                    if (File.Exists(_path))
                        File.Delete(_path);
                    UnpackResource("OzekiSDK_Linux.Resources.opus_x64.zip", zipPath);
                }
                else
                {
                    // Unpack x64 resources
                    string zipPath = Path.Combine(path, "NativeLib(x64).zip");
                    if (!File.Exists(Path.Combine(path, "NativeLib(x64).dll")))
                        UnpackResource("OzekiSDK_Windows.Resources.NativeLib(x64).zip", zipPath);

                    zipPath = Path.Combine(path, "MPEG4NativeLib(x64).zip");
                    if (!File.Exists(Path.Combine(path, "MPEG4NativeLib(x64).dll")))
                        UnpackResource("OzekiSDK_Windows.Resources.MPEG4NativeLib(x64).zip", zipPath);

                    zipPath = Path.Combine(path, "opus_x64.zip");
                    if (!File.Exists(Path.Combine(path, "opus_x64.dll")))
                        UnpackResource("OzekiSDK_Windows.Resources.opus_x64.zip", zipPath);

                    zipPath = Path.Combine(path, "ffmpegx64.zip");
                    // Same sentinel file as x86, but checked in the x64 folder, so the two
                    // architectures are tracked separately.
                    if (!File.Exists(Path.Combine(path, "avcodec-57.dll")))
                        UnpackResource("OzekiSDK_Windows.Resources.ffmpegx64.ffmpegx64.zip", zipPath);

                    // Here DLLPath holds the zip destination and zipFilePath holds the extracted
                    // dll; the dll is renamed to vcomp100.dll, the file checked on the next line.
                    string DLLPath = Path.Combine(path, "vcomp100(x64).zip");
                    string zipFilePath = Path.Combine(path, "vcomp100(x64).dll");
                    if (!File.Exists(Path.Combine(path, "vcomp100.dll")))
                        UnpackResource("OzekiSDK_Windows.Resources.vcomp100(x64).zip", DLLPath, true, zipFilePath);

                    zipPath = Path.Combine(path, "libmp3lame.zip");
                    if (!File.Exists(Path.Combine(path, "libmp3lame.dll")))
                        UnpackResource("OzekiSDK_Windows.Resources.LibMp3Lame.X64.libmp3lame.zip", zipPath);
                }
            }
        }

        /// <summary>
        /// Retrieves the application resource path
        /// </summary>
        private static string GetResourcePath()
        {
            if (string.IsNullOrEmpty(resourcePath))
            {
                // Builds <common application data>/Ozeki/Ozeki SDK/<version>, shared by all users
                // of the machine.
                string commonPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), PUBLISHER);
                commonPath = Path.Combine(commonPath, PRODUCT);
                commonPath = Path.Combine(commonPath, VERSION);
                resourcePath = commonPath;
            }
            return resourcePath;
        }

        /// <summary>
        /// This function returns the _local_machine x64 resource path. This directory is outside of the program file, in the public user settings.
        /// </summary>
        public static string GetX64ResourcePath()
        {
            // Appends "x64" to the version folder; the x86 and arm getters follow the same
            // pattern.
            if (string.IsNullOrEmpty(x64ResourcePath))
                x64ResourcePath = Path.Combine(GetResourcePath(), "x64");

            return x64ResourcePath;
        }

        /// <summary>
        /// This function returns the _local_machine x86 resource path. This directory is outside of the program file, in the public user settings.
        /// </summary>
        public static string GetX86ResourcePath()
        {
            if (string.IsNullOrEmpty(x86ResourcePath))
                x86ResourcePath = Path.Combine(GetResourcePath(), "x86");
            
            return x86ResourcePath;
        }

        /// <summary>
        /// This function returns the _local_machine arm resource path. This directory is outside of the program file, in the public user settings.
        /// </summary>
        public static string GetArmResourcePath()
        {
            if (string.IsNullOrEmpty(ArmResourcePath))
                ArmResourcePath = Path.Combine(GetResourcePath(), "arm");

            return ArmResourcePath;
        }

        /// <summary>
        /// This function unpacks a resource from ozekisdk.dll into a file.
        /// </summary>
        private static void UnpackResource(string resourceName, string path, bool rename = false, string dllpath = "")
        {
            // Resource names are full manifest names, for example
            // "OzekiSDK_Windows.Resources.opus_x86.zip".
            Stream stream = assembly.GetManifestResourceStream(resourceName);
            if (stream == null)
                stream = getAssemblyForPlatform(CommonOS.Os).GetManifestResourceStream(resourceName);

            using (stream)
            {
                // Null after both lookups: logs and throws VoIPException 10008; the message names
                // the executing assembly even though the platform assembly was also searched.
                if (stream == null)
                {
                    string errorMessage = "Could not load " + resourceName + " from assembly: " + assembly.FullName;
                    OzLogger.Log(OzSDK.LogSource, LogLevel.ERROR, errorMessage);
                    throw new VoIPException(10008, errorMessage);
                }

                // The whole resource is read into memory; its length is cast to int, and
                // ReadExactly throws if the stream ends before the buffer is full.
                byte[] bytes = new byte[(int)stream.Length];
                stream.ReadExactly(bytes, 0, bytes.Length);

                // FileMode.Create replaces any file already at this path.
                using (FileStream file = new FileStream(path, FileMode.Create))
                {
                    file.Write(bytes, 0, bytes.Length);
                }
            }
            // Only zip destinations are extracted, into the zip's own folder; a failed extraction
            // leaves the zip on disk.
            if (path.EndsWith(".zip"))
            {
                string directory = Path.GetDirectoryName(path);
                var files = new List<string>();
                if (OzZip.TryUnZip(path, directory, out files))
                    File.Delete(path);

                // Removes "(x64)" and "(arm)" from the file name, e.g. "vcomp100(x64).dll" becomes
                // "vcomp100.dll"; nothing happens if the file was not extracted.
                if (rename && !string.IsNullOrEmpty(dllpath))
                {
                    string _dllpath = Path.GetFileName(dllpath);
                    if (File.Exists(dllpath))
                        File.Move(dllpath, Path.Combine(directory, _dllpath.Replace("(x64)", "").Replace("(arm)", "")));
                }
            }
        }
    }
}
