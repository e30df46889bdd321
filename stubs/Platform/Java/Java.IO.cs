// Stands in for Java.IO: File (a path on the device's disk) and FileNotFoundException.
namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        readonly string path;
        public File(string path) { this.path = path; }
        public string AbsolutePath => System.IO.Path.GetFullPath(path);
    }

    public class FileNotFoundException : Java.Lang.Exception
    {
        public FileNotFoundException(string message) : base(message) { }
    }
}
