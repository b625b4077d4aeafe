using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Ucs
{
    public class UUcsApi : IUUcsApi
    {
        private const string Library = "ucs_ms";

        // A frame has a 14-character header and at most 0xFF characters of data.
        private const int ReplySize = 1024;

        [DllImport(Library, EntryPoint = "eftp_create")]
        private static extern IntPtr Create(string configFile);

        [DllImport(Library, EntryPoint = "eftp_do")]
        private static extern int Do(IntPtr self, string request, StringBuilder reply);

        [DllImport(Library, EntryPoint = "eftp_destroy")]
        private static extern void Destroy(IntPtr self);

        /// <summary>
        /// Makes the library's folder the working directory, so its relative configuration name
        /// resolves there, and binds the library's exports.
        /// </summary>
        public void Load(string dir)
        {
            Directory.SetCurrentDirectory(dir);
            Marshal.PrelinkAll(typeof(UUcsApi));
        }

        public string eftp_create(string configFile)
        {
            var handle = Create(configFile);
            return handle == IntPtr.Zero ? string.Empty : handle.ToInt64().ToString();
        }

        public string eftp_do(string handle, string request, ref string reply)
        {
            var buffer = new StringBuilder(ReplySize);
            var code = Do(ToPointer(handle), request, buffer);
            reply = buffer.ToString();
            return code.ToString();
        }

        public void eftp_destroy(string handle)
        {
            Destroy(ToPointer(handle));
        }

        /// <summary>
        /// The exports stay bound by the runtime for the life of the process, so there is nothing
        /// to unload.
        /// </summary>
        public void Free()
        {
        }

        private static IntPtr ToPointer(string handle)
        {
            return string.IsNullOrWhiteSpace(handle) ? IntPtr.Zero : new IntPtr(long.Parse(handle));
        }
    }
}
