// Stand-in for the SevenZipSharp library (the 7-Zip wrapper), with only the members Form1 calls.
// It unpacks the two kinds of archive the catalogue lists: .zip through System.IO.Compression,
// .iso through DiscUtils.Iso9660. The 7-Zip library named by SetLibraryPath is not loaded.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using DiscUtils.Iso9660;

namespace SevenZip
{
    public abstract class SevenZipBase
    {
        protected static string LibraryPath;

        public static void SetLibraryPath(string libraryPath)
        {
            LibraryPath = libraryPath;
        }
    }

    public sealed class SevenZipExtractor : SevenZipBase, IDisposable
    {
        private readonly string archiveFullName;

        public SevenZipExtractor(string archiveFullName)
        {
            this.archiveFullName = archiveFullName;
        }

        private bool IsIso
        {
            get { return Path.GetExtension(archiveFullName).ToLowerInvariant() == ".iso"; }
        }

        // The archive's entries, folders and files.
        public ReadOnlyCollection<string> ArchiveFileData
        {
            // In SevenZipSharp this property holds ArchiveFileInfo records with a name, size and
            // folder flag, while this stub gives only path strings: zip folders keep their
            // trailing slash, and ISO names lose their ";1" version suffix and leading backslash.
            get
            {
                List<string> entries = new List<string>();
                if (IsIso)
                {
                    using (FileStream iso = File.OpenRead(archiveFullName))
                    {
                        CDReader reader = new CDReader(iso, true);
                        foreach (string entry in reader.GetDirectories("", "*.*", SearchOption.AllDirectories))
                        {
                            entries.Add(IsoName(entry));
                        }
                        foreach (string entry in reader.GetFiles("", "*.*", SearchOption.AllDirectories))
                        {
                            entries.Add(IsoName(entry));
                        }
                    }
                }
                else
                {
                    using (ZipArchive zip = ZipFile.OpenRead(archiveFullName))
                    {
                        foreach (ZipArchiveEntry entry in zip.Entries)
                        {
                            entries.Add(entry.FullName);
                        }
                    }
                }
                return entries.AsReadOnly();
            }
        }

        // An ISO entry ("\\dir\\name.ext;1") as a relative path of this system.
        private static string IsoName(string entry)
        {
            int version = entry.LastIndexOf(';');
            return (version > 0 ? entry.Substring(0, version) : entry).TrimStart('\\').Replace('\\', Path.DirectorySeparatorChar);
        }

        // Each call above opens and closes the archive: nothing is held between calls.
        public void Dispose()
        {
        }

        public void ExtractArchive(string directory)
        {
            if (!IsIso)
            {
                ZipFile.ExtractToDirectory(archiveFullName, directory);
                return;
            }
            using (FileStream iso = File.OpenRead(archiveFullName))
            {
                CDReader reader = new CDReader(iso, true);
                foreach (string dir in reader.GetDirectories("", "*.*", SearchOption.AllDirectories))
                {
                    Directory.CreateDirectory(Path.Combine(directory, IsoName(dir)));
                }
                foreach (string file in reader.GetFiles("", "*.*", SearchOption.AllDirectories))
                {
                    using (Stream source = reader.OpenFile(file, FileMode.Open))
                    using (FileStream target = File.Create(Path.Combine(directory, IsoName(file))))
                    {
                        source.CopyTo(target);
                    }
                }
            }
        }
    }
}
