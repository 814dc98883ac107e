namespace CyriRen.Atlas6.ServerServiceLibrary.Resources
{
  /// <summary>
  /// The bytes of a file an installer carries. Compressed content is raw Deflate as written by
  /// Compress.Process (the Utils "compressfiles" command) and is expanded when read.
  /// </summary>
  public class InstallFileContent
  {
    private readonly byte[] _content;

    public InstallFileContent(byte[] content, bool compressed = false)
    {
      _content = content;
      Compressed = compressed;
    }

    public bool Compressed { get; private set; }

    /// <summary>
    /// Null when the installer's resource was not found.
    /// </summary>
    public byte[] Bytes
    {
      get { return (_content != null && Compressed) ? Compress.Process.DecompressByteArray(_content) : _content; }
    }
  }
}
