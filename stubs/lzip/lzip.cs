// Stand-in for the lzip zip plug-in: entry2Buffer reads one entry of a zip archive held in a byte
// buffer, with System.IO.Compression.
using System.IO;
using System.IO.Compression;

public static class lzip
{
    /// <summary>Leaves buffer unchanged when the archive has no such entry.</summary>
    public static void entry2Buffer(ref int size, string zipArchive, string entry, ref byte[] buffer, byte[] fileBuffer)
    {
        using (var archive = new ZipArchive(new MemoryStream(fileBuffer)))
        {
            var e = archive.GetEntry(entry);
            if (e == null) return;
            var output = new MemoryStream();
            using (var s = e.Open()) s.CopyTo(output);
            buffer = output.ToArray();
            size = buffer.Length;
        }
    }
}
