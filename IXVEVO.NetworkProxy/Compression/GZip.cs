/*
 * Gzip-compresses the full contents of an in-memory stream into a new MemoryStream. The result is
 * returned positioned at its end, so callers must rewind it before reading.
 */
using System.IO;
using System.IO.Compression;

namespace IXVEVO.NetworkProxy.Compression
{
    public static class GZip
    {
        public static MemoryStream Compress(MemoryStream contentStream)
        {
            var compressedStream = new MemoryStream();
            // leaveOpen is true, so disposing the GZipStream in Squash writes the gzip trailer
            // without closing the returned stream.
            Squash(new GZipStream(compressedStream, CompressionMode.Compress, true), contentStream);

            return compressedStream;
        }

        private static void Squash(Stream compressionStream, MemoryStream contentStream)
        {
            try
            {
                // Rewinding copies the whole input, wherever the caller left its position.
                contentStream.Position = 0;
                contentStream.CopyTo(compressionStream);
                contentStream.Flush();
                compressionStream.Flush();
            }
            finally
            {
                compressionStream?.Dispose();
            }
        }
    }
}
