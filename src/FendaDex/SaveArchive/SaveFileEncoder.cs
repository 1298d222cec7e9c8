/*
 * Turns a SaveFile into one byte array and back. The array is the header serialized as UTF-8 JSON,
 * followed directly by each file's bytes in FilesOrder sequence, with no separator or length
 * prefix. Encoding first validates the save, then stamps the archive version and rewrites every
 * path relative to the persistent data folder before serializing, so the passed SaveFile is
 * changed in place. Decoding finds where file data starts by subtracting the sum of the header's
 * sizes from the total length. It then slices out each file in order and turns the stored relative
 * paths back into absolute ones under that folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using FendaDex.Persistence;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

namespace FendaDex.SaveArchive
{
    internal class SaveFileEncoder : ISaveFileEncoder
    {
        /// <summary>
        /// Written into each header as its archive version on every Encode. Decode does not compare
        /// it against anything.
        /// </summary>
        private const int ARCHIVE_ENCODE_VERSION = 2;

        private static readonly Encoding FILE_ENCODING = Encoding.UTF8;
        /// <summary>
        /// Recomputed on each access as the full form of the persistent data path. Every path
        /// conversion and containment check is made against it.
        /// </summary>
        private static string FILES_ROOT_DIRECTORY { get { return Path.GetFullPath(Application.persistentDataPath); } }

        public byte[] Encode(SaveFile saveFile)
        {
            ValidateFile(saveFile);
            // The version and the relative paths must be in place before EncodeHeader, because the
            // header is serialized from the object as it stands. ValidateFile runs first because
            // its containment check needs the absolute paths.
            saveFile.Header.ArchiveFixtureVersion = ARCHIVE_ENCODE_VERSION;

            // After this call the caller's SaveFile holds relative paths in both its header and
            // its files map, which is the form stored in the archive.
            MakeFilePathsRelative(saveFile);

            byte[] headerBytes = EncodeHeader(saveFile);
            return GenerateSaveFileContent(saveFile, headerBytes);
        }

        public SaveFile Decode(byte[] saveFileContents)
        {
            saveFileContents.ThrowIfNull(nameof(saveFileContents));

            string headerJson = FILE_ENCODING.GetString(saveFileContents);
            SaveFileHeader header;
            try
            {
                header = TPObjectSerializer.Instance.DeserializeFromJson<SaveFileHeader>(headerJson);
            }
            catch (Exception exception)
            {
                // Any deserializer failure is rethrown as FormatException, with the original kept
                // as the inner exception.
                throw new FormatException("The header is not in a valid json format", exception);
            }

            // Example: a 150-byte buffer whose header lists sizes 30 and 20 gives an offset of 150
            // - 50 = 100. The first file then spans bytes 100 to 129 and the second spans bytes
            // 130 to 149.
            int fileOffset = GetFilesOffset(header, saveFileContents);
            Dictionary<string, byte[]> filesInSave = DecodeFilesInSave(header, saveFileContents, fileOffset);

            // DecodeFilesInSave reads the header's names as stored and makes only its own keys
            // absolute. The header lists are converted afterwards, so they match the keys of the
            // returned map.
            ConvertFilePaths(ToAbsolutePath, header);

            return new SaveFile
            {
                Header = header,
                FilesInSave = filesInSave
            };
        }

        private static byte[] EncodeHeader(SaveFile saveFile)
        {
            string headerJson = SerializeHeader(saveFile.Header);
            return FILE_ENCODING.GetBytes(headerJson);
        }

        private static string SerializeHeader(SaveFileHeader fileHeader)
        {
            return TPObjectSerializer.Instance.SerializeToJson(fileHeader);
        }

        private static byte[] GenerateSaveFileContent(SaveFile saveFile, byte[] headerBytes)
        {
            // The buffer is sized as the header bytes plus the recorded sizes. Each recorded size
            // must therefore equal its file's byte length for the copies below to fit.
            int totalSize = GetTotalSizeOfFilesInSave(saveFile.Header);
            totalSize += headerBytes.Length;

            byte[] saveFileContents = new byte[totalSize];
            int offset = 0;
            // CopyArray returns how many elements it copied, which moves the write position past
            // each block.
            offset += CopyArray(headerBytes, saveFileContents, offset);
            // Files are written in FilesOrder sequence, the same sequence DecodeFilesInSave uses
            // to read them back.
            foreach (string filePath in saveFile.Header.FilesOrder)
            {
                byte[] file = saveFile.FilesInSave[filePath];
                offset += CopyArray(file, saveFileContents, offset);
            }

            return saveFileContents;
        }

        private static int GetTotalSizeOfFilesInSave(SaveFileHeader fileHeader)
        {
            // A missing header or sizes map counts as zero bytes of file data.
            if (fileHeader == null || fileHeader.FileSizes == null)
            {
                return 0;
            }

            var fileSizes = fileHeader.FileSizes.Values;
            // Aggregate is called without a seed, so an empty sizes map throws
            // InvalidOperationException instead of returning 0.
            return fileSizes.Aggregate((size1, size2) => size1 + size2);
        }

        private static void ValidateFile(SaveFile saveFile)
        {
            saveFile.ThrowIfNull(nameof(saveFile));
            saveFile.Header.ThrowIfNull($"{nameof(saveFile)}.Header");

            if (saveFile.FilesInSave == null || saveFile.FilesInSave.Count == 0)
            {
                throw new ArgumentException("Cannot create a save with no files");
            }

            if (string.IsNullOrEmpty(saveFile.Header.CloudSaveID))
            {
                throw new ArgumentException("Save file must have a CloudSaveId");
            }

            ICollection<string> filesOrder = saveFile.Header.FilesOrder;
            Dictionary<string, int> filesSizes = saveFile.Header.FileSizes;
            // Taken together, the three checks require FilesOrder and FileSizes to be non-null and
            // all three collections to be equally long. They also require every path in FilesOrder
            // to appear in both maps.
            if (AreFilesListInconsistent(saveFile, filesOrder, filesSizes))
            {
                throw new ArgumentException("Inconsistent files lists");
            }

            // This check runs on the absolute paths, before MakeFilePathsRelative rewrites them.
            if (saveFile.FilesInSave.Keys.Any(filePath => !IsUnderApplicationDirectory(filePath)))
            {
                throw new ArgumentException("All file paths must be under application directory: " + FILES_ROOT_DIRECTORY);
            }

            if (string.IsNullOrEmpty(saveFile.Header.GameEngine))
            {
                throw new ArgumentException("Engine provided is null");
            }
        }

        private static bool AreFilesListInconsistent(SaveFile saveFile, ICollection<string> filesOrder, Dictionary<string, int> filesSizes)
        {
            return EitherIsNull(filesOrder, filesSizes)
                || FilesCountAreDifferent(filesOrder, saveFile.FilesInSave, filesSizes)
                || DifferentFileNamesIn(saveFile.FilesInSave, filesOrder, filesSizes);
        }

        private static bool DifferentFileNamesIn(IDictionary<string, byte[]> filesInSave, IEnumerable<string> filesOrder, IDictionary<string, int> filesSizes)
        {
            return filesOrder.Any(filePath => !filesInSave.ContainsKey(filePath) || !filesSizes.ContainsKey(filePath));
        }

        private static bool EitherIsNull(ICollection<string> filesOrder, Dictionary<string, int> filesSizes)
        {
            return filesOrder == null || filesSizes == null;
        }

        private static bool FilesCountAreDifferent(ICollection<string> filesOrder, IDictionary<string, byte[]> filesInSave, ICollection filesSizes)
        {
            return filesOrder.Count != filesInSave.Count || !(filesSizes.Count == filesInSave.Count);
        }

        private static int GetFilesOffset(SaveFileHeader fileHeader, byte[] saveFileContents)
        {
            return saveFileContents.Length - GetTotalSizeOfFilesInSave(fileHeader);
        }

        private static Dictionary<string, byte[]> DecodeFilesInSave(SaveFileHeader fileHeader, byte[] saveFileContents, int fileOffset)
        {
            fileHeader.ThrowIfNull(nameof(fileHeader));
            fileHeader.FilesOrder.ThrowIfNull($"{nameof(fileHeader)}.{nameof(fileHeader.FilesOrder)}");
            fileHeader.FileSizes.ThrowIfNull($"{nameof(fileHeader)}.{nameof(fileHeader.FileSizes)}");

            // Counts are compared first; the loop below then checks that each ordered name has a
            // recorded size.
            if (fileHeader.FilesOrder.Count != fileHeader.FileSizes.Count)
            {
                throw new FormatException("Inconsistent sizes in file lists");
            }

            Dictionary<string, byte[]> files = new Dictionary<string, byte[]>(fileHeader.FilesOrder.Count);
            int offset = fileOffset;
            foreach (string fileName in fileHeader.FilesOrder)
            {
                int fileSize;
                if (!fileHeader.FileSizes.TryGetValue(fileName, out fileSize))
                {
                    throw new FormatException("Inconsistent files in lists");
                }

                // Example: with a 150-byte buffer, offset 130 and size 30, the end position 160
                // exceeds 150, so reading stops here.
                if (saveFileContents.Length < offset + fileSize)
                {
                    throw new EndOfStreamException("Save file ended unexpectedly");
                }

                byte[] file = new byte[fileSize];
                // Here the target is the smaller array, so CopyArray reads fileSize bytes starting
                // at offset in the source.
                CopyArray(saveFileContents, file, offset);

                string filePath = ToAbsolutePath(fileName);
                // GetFullPath collapses segments such as .. before the containment check. A stored
                // name that climbs out of the data folder is therefore caught here and the decode
                // fails.
                if (!IsUnderApplicationDirectory(Path.GetFullPath(filePath)))
                {
                    throw new FormatException("File path in save is outside the application directory");
                }
                // A name repeated in FilesOrder makes Add throw ArgumentException.
                files.Add(filePath, file);

                offset += fileSize;
            }

            return files;
        }

        /// <summary>
        /// Copies in one of two directions, chosen by which array is longer. If the source is
        /// longer, the target is filled completely, reading from offset in the source; this
        /// extracts a file. Otherwise the whole source is written at offset in the target; this
        /// places a block. Example: a 30-byte file and a 150-byte archive at offset 100 use archive
        /// bytes 100 to 129 in both directions. A null array copies nothing and returns 0.
        /// </summary>
        private static int CopyArray<T>(T[] sourceArray, T[] targetArray, int offset)
        {
            if (sourceArray == null || targetArray == null)
            {
                return 0;
            }

            int targetIndex = 0;
            int sourceIndex = 0;
            int length;
            if (sourceArray.Length > targetArray.Length)
            {
                sourceIndex = offset;
                length = targetArray.Length;
            }
            else
            {
                targetIndex = offset;
                length = sourceArray.Length;
            }

            Array.Copy(sourceArray, sourceIndex, targetArray, targetIndex, length);
            return length;
        }

        private static void MakeFilePathsRelative(SaveFile saveFile)
        {
            ConvertFilePaths(ToRelativePath, saveFile.Header);

            // FilesInSave is replaced with a new map rather than edited, so the caller's SaveFile
            // ends up holding the copy with relative keys.
            saveFile.FilesInSave = ConvertFilePaths(ToRelativePath, saveFile.FilesInSave);
        }

        private static string ToAbsolutePath(string filePath)
        {
            return filePath.EnsureAbsolute(FILES_ROOT_DIRECTORY);
        }

        private static string ToRelativePath(string filePath)
        {
            return filePath.MakeRelativeTo(FILES_ROOT_DIRECTORY);
        }

        private static void ConvertFilePaths(Func<string, string> convertFunction, SaveFileHeader saveFileHeader)
        {
            saveFileHeader.FileSizes = ConvertFilePaths(convertFunction, saveFileHeader.FileSizes);
            // ToList turns the lazy Select into a concrete list. The header then holds settled
            // values, and Count does not rerun the conversion.
            saveFileHeader.FilesOrder = ConvertFilePaths(convertFunction, saveFileHeader.FilesOrder).ToList();
        }

        private static Dictionary<string, T> ConvertFilePaths<T>(Func<string, string> convertFunction,
            Dictionary<string, T> valuesByFilePath)
        {
            // If two paths convert to the same string, ToDictionary throws ArgumentException.
            return valuesByFilePath.ToDictionary(pair => convertFunction(pair.Key), pair => pair.Value);
        }

        private static IEnumerable<string> ConvertFilePaths(Func<string, string> convertFunction,
            IEnumerable<string> filePaths)
        {
            return filePaths.Select(convertFunction);
        }

        private static bool IsUnderApplicationDirectory(string filePath)
        {
            return filePath.IsUnderDirectory(FILES_ROOT_DIRECTORY);
        }
    }
}
