/*
 * Pairs a save header with the raw bytes of each saved file, keyed by file path.
 */
using System.Collections.Generic;

namespace FendaDex.SaveArchive
{
    internal class SaveFile
    {
        public SaveFileHeader Header { get; set; }
        
        public Dictionary<string, byte[]> FilesInSave { get; set; }
    }
}
