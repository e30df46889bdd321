/*
 * Implements the shared file-access interface on Android. Every relative name is resolved against
 * the app's MyDocuments folder and the work is handed to System.IO. The assembly attribute
 * registers the class so shared Xamarin.Forms code can get it through DependencyService.
 */
using System;
using System.Collections.Generic;
using System.IO;

[assembly: Xamarin.Forms.Dependency(typeof(ZendeTo.Droid.FileSaveAndLoad))]

namespace ZendeTo.Droid
{
    public class FileSaveAndLoad : IFileSaveAndLoad
    {
        public FileSaveAndLoad()
        {
               
        }

        public List<string> GetDirectoryFiles(string directory)
        {
            var documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments); 
            
            // Directory.GetFiles returns full paths rather than bare names, and throws if the
            // combined directory does not exist.
            return new List<string>(Directory.GetFiles(Path.Combine(documentsPath, directory)));
        }
        
        public byte[] LoadFile(string filename)
        {
            var documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments); 
            // Path.Combine drops the documents path when filename is itself rooted, so an absolute
            // name reads from that location instead.
            var filePath = Path.Combine(documentsPath, filename);

            return File.ReadAllBytes(filePath);
        }

        public bool SaveFile(string filename, byte[] data)
        {
            var documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments); 
            
            var filePath = Path.Combine(documentsPath, filename);
            File.WriteAllBytes(filePath, data);

            // The result is true whenever the write completes; I/O failures surface as exceptions
            // from File.WriteAllBytes rather than as false.
            return true;
        }

        public bool FileExists(string filename)
        {
            var documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments); 
            var filePath = Path.Combine(documentsPath, filename);

            return File.Exists(filePath);
        }

    }
}
