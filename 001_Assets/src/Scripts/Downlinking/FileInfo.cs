/*
 * Describes one satellite file; Name, Extension and Uuid are derived from Metadata on every
 * access.
 */
using System.IO;

namespace EVRAFEN.Downlinking
{
    public struct FileInfo
    {
        public SatFileMetadata Metadata;

        /// <summary>
        /// GetFileNameWithoutExtension returns null only for a null name, so id is the fallback;
        /// "scan.png" gives "scan".
        /// </summary>
        public string Name => Path.GetFileNameWithoutExtension(Metadata.name) ?? Metadata.id;

        public string FileID;

        public string Extension => Path.GetExtension(Metadata.name);

        public string SatID;

        public string Uuid => Metadata.id;

        public FileType Type;
    }
}
