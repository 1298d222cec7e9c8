/*
 * Holds the metadata written as JSON at the front of each archive; the attribute values name the
 * JSON keys. FilesOrder and FileSizes describe the file contents that follow the header, using the
 * same paths as keys.
 */
using System;
using System.Collections.Generic;
using FendaDex.Persistence.SerializationAttributes;

namespace FendaDex.SaveArchive
{
    [Serializable]
    internal class SaveFileHeader :  ISaveFileHeader
    {
        [TPSerializeName("engine")]
        public string GameEngine { get; set; }

        /// <summary>
        /// The order in which file contents follow the header, which the encoder uses both for
        /// writing and for reading.
        /// </summary>
        [TPSerializeName("order")]
        public ICollection<string> FilesOrder { get; set; }

        [TPSerializeName("sizes")]
        public Dictionary<string, int> FileSizes { get; set; }

        /// <summary>
        /// Set by the encoder on every Encode, overwriting any value from the builder.
        /// </summary>
        [TPSerializeName("metadataVersion")]
        public int ArchiveFixtureVersion { get; set; }

        [TPSerializeName("contentsVersion")]
        public int GameFixtureVersion { get; set; }

        [TPSerializeName("tpVersion")]
        public int LibraryFixtureVersion { get; set; }

        [TPSerializeName("gameInformationText")]
        public string GameInformationText { get; set; }

        [TPSerializeName("cloudSaveID")]
        public string CloudSaveID { get; set; }

        [TPSerializeName("timestamp")]
        public DateTime UtcTimestamp { get; set; }
    }
}
