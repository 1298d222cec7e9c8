/*
 * Contract for a story content package: its name, chapter, character, background and
 * changeable-object configs (also async), and a rating dialog prefab.
 */
using UnityEngine;

namespace Valroren.CityBuilding
{
    public interface IStoryPackage
    {
        string GetPackageName();

        ChapterDLCConfig GetChapterDlcConfig();

        Fungus.CharacterPoolConfig GetCharacterPoolConfig();

        BGPieceList GetBGDlcConfig();

        MapElementConfigsList GetChangleableObjectDlcConfig();

        AsyncOperation GetChangeableObjectDlcConfigAsync();

        GameObject GetRatingDialogPrefab();
    }
}
