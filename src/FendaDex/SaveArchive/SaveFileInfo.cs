/*
 * Identifies an archive on disk together with its game text. Equality and hashing use only the
 * archive path, so two infos for the same path count as one in a set even when their text differs.
 */
using UnityEngine.Assertions;

namespace FendaDex.SaveArchive
{
    public class SaveFileInfo
    {
        public string GameInformation { get; private set; }

        internal string ArchivePath { get; private set; }

        internal SaveFileInfo(string gameInformation, string path)
        {
            // A null game text is rejected while an empty one is accepted; the path must be
            // non-empty.
            gameInformation.ThrowIfNull(nameof(gameInformation));
            path.ThrowIfNullOrEmpty(nameof(path));

            GameInformation = gameInformation;
            ArchivePath = path;
        }

        public override int GetHashCode()
        {
            return ArchivePath.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            SaveFileInfo saveFileInfo = obj as SaveFileInfo;
            return saveFileInfo != null && this.ArchivePath == saveFileInfo.ArchivePath;
        }
    }
}
