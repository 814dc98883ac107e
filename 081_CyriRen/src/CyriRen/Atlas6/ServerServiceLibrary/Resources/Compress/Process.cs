/*
 * Compresses and decompresses whole files or byte arrays with raw Deflate data, with no gzip or
 * zlib header. The file methods read the entire input into memory through ReadFully and pass it to
 * the matching byte-array method. They then write the result to an output file that is created or
 * truncated, so memory use grows with the file size.
 */
using System.IO;
using System.IO.Compression;

namespace CyriRen.Atlas6.ServerServiceLibrary.Resources.Compress
{
  public class Process
  {
    public static void CompressFile(string inFile, string outFile)
    {
      // FileMode.Create replaces any existing output file, so a failed read can still leave an
      // empty output file behind.
      using (var output = new FileStream(outFile, FileMode.Create))
      using (var input = new FileStream(inFile, FileMode.Open))
      {
        var compressedArray = CompressByteArray(ReadFully(input));
        output.Write(compressedArray, 0, compressedArray.Length);
        input.Close();
        output.Flush();
        output.Close();
      }
    }

    public static void DecompressFile(string inFile, string outFile)
    {
      using (var input = new FileStream(inFile, FileMode.Open))
      using (var output = new FileStream(outFile, FileMode.Create))
      {
        var decompressedArray = DecompressByteArray(ReadFully(input));
        output.Write(decompressedArray, 0, decompressedArray.Length);
        input.Close();
        output.Flush();
        output.Close();
      }
    }

    public static byte[] ReadFully(Stream input)
    {
      using (var ms = new MemoryStream())
      {
        input.CopyTo(ms);
        return ms.ToArray();
      }
    }

    public static byte[] CompressByteArray(byte[] data)
    {
      var ms = new MemoryStream();
      // The DeflateStream must be disposed before ToArray so that its final block is flushed into
      // ms; reading ms inside the using block would return truncated data.
      using (var ds = new DeflateStream(ms, CompressionLevel.Optimal))
        ds.Write(data, 0, data.Length);
      return ms.ToArray();
    }

    public static byte[] DecompressByteArray(byte[] data)
    {
      // The input must be raw Deflate data such as CompressByteArray produces; gzip or zlib
      // headers are not accepted here.
      var ms = new MemoryStream(data);
      var ds = new MemoryStream();
      using (var s = new DeflateStream(ms, CompressionMode.Decompress))
        s.CopyTo(ds);
      return ds.ToArray();
    }
  }
}
