namespace CyriRen.Atlas6.ServerServiceLibrary.Resources
{
  /// <summary>
  /// One file of a service instance. Path null puts it in the service folder, a relative path
  /// (a locale such as "de") in that subfolder, a rooted path in that folder. Overwrite false keeps
  /// a file that is already there (e.g. a data cache); Remove false keeps it on uninstall unless the
  /// uninstall is a clean one.
  /// </summary>
  public class InstallFile
  {
    public InstallFile(string filename, InstallFileContent content, string path = null, bool overwrite = true, bool remove = true)
    {
      Filename = filename;
      Content = content;
      Path = path;
      Overwrite = overwrite;
      Remove = remove;
    }

    public string Filename { get; private set; }
    public InstallFileContent Content { get; private set; }
    public string Path { get; private set; }
    public bool Overwrite { get; private set; }
    public bool Remove { get; private set; }

    public string Folder(string servicePath)
    {
      return string.IsNullOrEmpty(Path) ? servicePath : System.IO.Path.Combine(servicePath, Path);
    }

    public string FullFilename(string servicePath)
    {
      return System.IO.Path.Combine(Folder(servicePath), Filename);
    }
  }
}
