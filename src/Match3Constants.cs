/*
 * Shared values for the match-3 game: tile markers, layer indices, board size, flick-gesture
 * thresholds, resource paths for configs and effects, timings, and piece IDs. Most are const and
 * are compiled into the code that uses them. LAST_STAGE is a mutable static, and ratingStages is a
 * readonly array reference whose elements can still be changed.
 */
using UnityEngine;

public static class Match3Constants
{
    /*********** Pieces ***********/

    public const int WALL = 1;

    /// <summary>
    /// Both markers are negative, so neither can equal any of the positive piece IDs listed below.
    /// </summary>
    public const int EMPTY_TILE = -1;

    public const int UNDEFINED_TILE = -2;

    /// <summary>
    /// Layer indices run from 0 to 3, and NUMBER_OF_LAYERS matches that count, so the indices fit
    /// an array of that length.
    /// </summary>
    public const int CHAIN_LAYER = 0;

    public const int MATCHABLE_LAYER = 1;

    public const int GRASS_LAYER = 2;

    public const int TREASURE_LAYER = 3;

    public const int NUMBER_OF_LAYERS = 4;

    /*********** Configs ***********/

    public const int BOARD_HEIGHT = 9;

    /// <summary>
    /// The board is 11 columns wide and 9 rows high.
    /// </summary>
    public const int BOARD_WIDTH = 11;

    /*********** Others ***********/

    public const float FLICK_GESTURE_THRESHOLD = 0.1f;

    public const float FLICK_GESTURE_FLICK_TIME = 1f;

    public const float FLICK_GESTURE_MIN_DISTANCE = 0.1f;

    public const string RELEASE_PROGRESSION_CONFIG = "ProgressionConfig";

    public const string PROGRESSION_CONFIG_RELATIVE_PATH = "Configs/Match3/Progression";
    public const string STAGES_CONFIG_RELATIVE_PATH = "Configs/Match3/Stages";

    public const string PIECES_CONFIG_PATH = "Configs/Match3/General/PiecesConfig";

    public const string PATTERNS_CONFIG_PATH = "Configs/Match3/Patterns/Patterns";
    public const string PRESWAP_PATTERNS_CONFIG_PATH = "Configs/Match3/Patterns/PreSwapPatterns/PreSwapPatterns";

    public const string TREASURES_CONFIG_PATH = "Configs/Match3/General/TreasuresConfig";

    public const string NEW_DAY_FX_PATH = "Prefabs/CityBuilding/NewDayEffect";
    public const string NEW_CHAPTER_FX_PATH = "Prefabs/CityBuilding/NewChapterEffect";

    public const string TEST_RESOURCES = "TestResources/";
    /// <summary>
    /// Test stages use the same "TestResources/" prefix as the other test resources.
    /// </summary>
    public const string TEST_STAGES = TEST_RESOURCES;


    /// <summary>
    /// Not const, so this value can be changed at runtime and is read from its field on each use.
    /// </summary>
    public static int LAST_STAGE = 563;

    public const int SHUFFLES_TO_GAMEOVER = 2;

    /// <summary>
    /// readonly fixes only the array reference; the stage numbers inside it remain writable.
    /// </summary>
    public static readonly int[] ratingStages = new int[] {7, 12, 20, 36, 48, 60};

    public const int DELAY_BETWEEN_COMBO_FX = 25;
    public const int BOOSTER_ANIMATION_TIME = 25;
    public const int DELAY_BETWEEN_RAINBOW_BOLTS = 4;
    public const int DELAY_BEFORE_RAINBOW_DESTROY = 40;
    public const int BONUS_SPECIAL_PIECES_PER_ROUND = 7;
    public const int END_GAME_BONUS_COIN = 5;
    public const float HARD_LEVEL_BONUS_MULTIPLIER = 2f;
    
    // Booster special pieces constants
    public const int InitialBoosterPregameAmount = 3;

    // Scrap pieces point
    public const int TWIG_LVL_2_ID = 47;
    /// <summary>
    /// The IDs are not contiguous per piece type; for example, grass level 1 is 11 and grass level
    /// 2 is 36.
    /// </summary>
    public const int TWIG_LVL_1_ID = 46;
    public const int GRASS_LVL_2_ID = 36;
    public const int GRASS_LVL_1_ID = 11;
    public const int PEARL_LVL_3_ID = 50;
    public const int PEARL_LVL_2_ID = 49;
    public const int PEARL_LVL_1_ID = 48;
    public const int BOX_LVL_1_ID = 31;
    public const int BOX_LVL_2_ID = 32;
    public const int BOX_LVL_3_ID = 33;
    public const int BOX_LVL_4_ID = 34;
    public const int BOX_LVL_5_ID = 35;

    // Chests points
    public const int COCONUT_ID = 38;

    public const int CHAIN_ID = 9;
}
