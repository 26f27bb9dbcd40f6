using WindowsPhoneCommands.Helpers;

namespace WindowsPhoneCommands
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Xml.XPath;

    /// <summary>
    /// All values are read once in the constructor; the private setters are never called again.
    /// </summary>
    public class XapFile
    {
        private readonly string _filePath;
        /// <summary>
        /// The unique GUID identifying the app.
        /// </summary>
        public string Guid { get; private set; }
        /// <summary>
        /// The title of the app.
        /// </summary>
        public string Title { get; private set; }
        /// <summary>
        /// The author of the app.
        /// </summary>
        public string Author { get; private set; }
        
        public string Genre { get; private set; }
        /// <summary>
        /// The version of the app.
        /// </summary>
        public string Version { get; private set; }
        /// <summary>
        /// The relative path of the app's icon within the XAP file.
        /// </summary>
        public string Icon { get; private set; }

        /// <summary>
        /// Create a new instance of XapFile by reading a XAP on the local file system.
        /// </summary>
        /// <param name="file">The path of the XAP file.</param>
        public XapFile(string file)
        {
            // Checked up front so a bad path fails before any archive is opened.
            if (!File.Exists(file))
                throw new FileNotFoundException(file);

            _filePath = file;

            ReadManifest();
        }

        /// <summary>
        /// Read the manifest for the app from the XAP file.
        /// </summary>
        private void ReadManifest()
        {
            // Get the stream of WMAppManifest.xml from the XAP file.
            // http://msdn.microsoft.com/en-us/library/ff769510(v=VS.92).aspx
            using (var manifest = GetFileStreamFromXap("WMAppManifest.xml"))
            {
                // Read the manifest into an XPath navigator.
                var doc = new XPathDocument(manifest);
                // Takes the first App element anywhere in the document; if there is none, every
                // property stays null.
                var nav = doc.CreateNavigator().SelectSingleNode("//App");
                if (nav != null)
                {
                    //store all the attributes for this app.
                    Guid = nav.GetAttribute("ProductID", string.Empty).Replace("{", "").Replace("}", "");
                    Title = nav.GetAttribute("Title", string.Empty);
                    Author = nav.GetAttribute("Author", string.Empty);
                    Genre = nav.GetAttribute("Genre", string.Empty);
                    Version = nav.GetAttribute("Version", string.Empty);

                    // The leading "//" searches from the document root, not from the App node held
                    // in nav.
                    var icon = nav.SelectSingleNode("//App//IconPath");
                    if(icon != null)
                        Icon = icon.ToString();
                }
            }
        }

        /// <summary>
        /// Locate a specific file within the XAP and return its stream.
        /// </summary>
        /// <param name="file">The file to find and stream.</param>
        private Stream GetFileStreamFromXap(string file)
        {
            // Stays null when no entry matches; if several entries share the name in different
            // folders, the last one extracted replaces the earlier ones.
            MemoryStream stream = null;

            // Open the XAP as a Zip file.
            var z = ZipStorer.Open(_filePath, FileAccess.Read);
            // The entry is copied into memory, so the archive can be closed here and the returned
            // stream still reads after disposal.
            try
            {
                // Get the central directory of the XAP.
                var dir = z.ReadCentralDir();
                // Iterate over our list of files.
                foreach (var entry in dir.Where(entry => Path.GetFileName(entry.FilenameInZip) == file))
                {
                    // Store our MemoryStream within our file handle.
                    stream = new MemoryStream(2048);
                    z.ExtractFile(entry, stream);
                    // Extraction leaves the position at the end, so rewind before the XML reader
                    // consumes the stream.
                    stream.Seek(0, SeekOrigin.Begin);
                }
            }
            finally
            {
                if (z != null)
                    z.Dispose();
            }

            // Return the stream of our requested file.
            return stream;
        }
    }
}
