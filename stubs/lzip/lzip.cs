// Stand-in for the lzip zip plugin's decompress_File (the native plugin is not part of this build): extracts with System.IO.Compression.
#pragma warning disable CS8981 // the plugin's class name is lower-case
using System;
using System.IO;
using System.IO.Compression;

public static class lzip {
    // Extracts the archive (or, when buf is given, the archive held in buf) into outDir, overwriting.
    // Returns 1 on success, -1 when the archive cannot be read or written out; progress[0] gets the number of entries.
    public static int decompress_File(string zip, string outDir, int[] progress, byte[] buf) {
        try {
            Stream stream = buf != null ? new MemoryStream(buf) : File.OpenRead(zip);
            using (var archive = new ZipArchive(stream, ZipArchiveMode.Read)) {
                archive.ExtractToDirectory(outDir, true);
                if (progress != null && progress.Length > 0) {
                    progress[0] = archive.Entries.Count;
                }
            }
            return 1;
        }
        catch (Exception e) when (e is IOException || e is InvalidDataException || e is UnauthorizedAccessException) {
            return -1;
        }
    }
}
