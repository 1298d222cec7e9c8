/*
 * Encode turns a SaveFile into bytes; Decode turns bytes into a SaveFile.
 */
namespace FendaDex.SaveArchive
{
    internal interface ISaveFileEncoder
    {
        byte[] Encode(SaveFile saveFile);

        SaveFile Decode(byte[] saveFileContents);
    }
}
