// Stand-in for the ZipStorer helper (outside code) that XapFile reads a XAP with:
// only the members XapFile calls, handing the work on to System.IO.Compression.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace WindowsPhoneCommands.Helpers
{
    /// <summary>
    /// Wraps a ZipArchive: Open opens the file, ReadCentralDir lists entries by full name, and
    /// ExtractFile copies one into a stream, always returning true.
    /// </summary>
    public class ZipStorer : IDisposable
    {
        public class ZipFileEntry
        {
            public string FilenameInZip { get; internal set; }
            internal ZipArchiveEntry Entry;
        }

        private readonly ZipArchive _archive;

        private ZipStorer(ZipArchive archive)
        {
            _archive = archive;
        }

        public static ZipStorer Open(string filename, FileAccess access)
        {
            var stream = new FileStream(filename, FileMode.Open, access == FileAccess.Read ? FileAccess.Read : FileAccess.ReadWrite);
            return new ZipStorer(new ZipArchive(stream, access == FileAccess.Read ? ZipArchiveMode.Read : ZipArchiveMode.Update));
        }

        public List<ZipFileEntry> ReadCentralDir()
        {
            return _archive.Entries.Select(e => new ZipFileEntry { FilenameInZip = e.FullName, Entry = e }).ToList();
        }

        public bool ExtractFile(ZipFileEntry entry, Stream stream)
        {
            using (var source = entry.Entry.Open())
            {
                source.CopyTo(stream);
            }
            return true;
        }

        public void Dispose()
        {
            _archive.Dispose();
        }
    }
}
