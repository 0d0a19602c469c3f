namespace IXVEVO.PlatformCertificate.TCG.Commons.Utilities;

using Org.BouncyCastle.Math;
using System.Diagnostics.CodeAnalysis;

[ExcludeFromCodeCoverage]
public static class OctetConverter
{
    /// <summary>
    /// This function converts hex string to bytearray of said size.
    /// It assumes the input to be big endian and will do appropriate
    /// padding, etc. to return an array of "size" length.
    /// </summary>
    public static byte[] GetOctetByteArray(string value, int size)
    {
        try
        {
            // BigInteger.ToByteArray may prepend a zero sign byte, for example "FF" gives 00 FF,
            // so the loop below copies from the right end and drops any excess.
            var inputIn = new BigInteger(value, 16).ToByteArray();
            var inputSize = inputIn.Length;
            var outputArray = new byte[size];

            // Copies right-aligned and zero-fills on the left; "1A2" with size 4 gives 00 00 01
            // A2, and input longer than size keeps only its low-order bytes.
            for (var i = 0; i < size; i++)
            {
                var outputIndex = size - i - 1;
                var inputIndex = inputSize - i - 1;
                outputArray[outputIndex] = inputIndex >= 0 ? inputIn[inputIndex] : (byte)0;
            }

            return outputArray;
        }
        catch (Exception e)
        {
            // Unparsable hex yields an empty array instead of throwing, so callers encode a
            // zero-length value.
            Console.WriteLine("Failed to convert input to octet array. Reason: " + e.Message);
            return Array.Empty<byte>();
        }
    }
}
