using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.Loader;
using MelonLoader;

[assembly: MelonInfo(typeof(LumberjackMod.LumberCore), Schedule2.Loader.Id, Schedule2.Loader.Ver, Schedule2.Loader.Author)]
[assembly: MelonGame("TVGS", "Schedule I")]

namespace Schedule2
{
    /// <summary>Opens an embedded resource, unpacking it first when it was stored gzipped.</summary>
    internal static class Res
    {
        private static readonly Assembly Asm = typeof(Res).Assembly;

        // Gzip members start 1f 8b; a raw DLL starts MZ.
        public static Stream Open(string name)
        {
            var raw = Asm.GetManifestResourceStream(name);
            if (raw == null) return null;
            int a = raw.ReadByte(), b = raw.ReadByte();
            raw.Position = 0;
            if (a != 0x1f || b != 0x8b) return raw;

            var ms = new MemoryStream();
            using (var gz = new GZipStream(raw, CompressionMode.Decompress)) gz.CopyTo(ms);
            ms.Position = 0;
            return ms;
        }
    }
}
