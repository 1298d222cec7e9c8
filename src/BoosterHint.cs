/*
 * Picks one pre-game booster to suggest for the current level. ChooseHint reads the level's
 * collect goals from GoalsManager and the piece ids from PieceConfig, then lowers PrimaryGoal to
 * the highest-ranked goal present. SelectBetterHint then maps that goal and the player's pre-game
 * booster counts to a BoosterPossible value. The remote booster config switches between two
 * booster sets, each with its own preference orders. PrimaryGoal is the only state the two methods
 * share, so SelectBetterHint must run after ChooseHint has set it.
 */
using System;
using System.Collections.Generic;
using Match3;
using Valroren;
using Valroren.RemoteConfig;
using UnityEngine;

public class BoosterHint
{
    /// <summary>
    /// Result of SelectBetterHint. NULL comes back only when PrimaryGoal is still NULL, which
    /// ChooseHint never passes on.
    /// </summary>
    public enum BoosterPossible
    {
        MOREMOVES,
        LINEAREABOOSTER,
        RAINBOW,
        NULL,
        DOUBLEAREABOOSTER,
        DOUBLELINEBOOSTER,
        RAINBOWAREABOOSTER
    }
    
    /// <summary>
    /// Member order is the goal priority. ChooseHint only moves PrimaryGoal to a smaller value, so
    /// an earlier member beats a later one: FRUITS over TREASURE, TREASURE over COCONUT, and so on.
    /// NULL is last, so anything replaces it, and reordering the members changes which goal wins.
    /// </summary>
    private enum PossibleGoals
    {
        FRUITS,
        TREASURE,
        COCONUT,
        DRINK,
        BUBBLE,
        PEARL,
        TWIG,
        NULL
    }

    /// <summary>
    /// Starts at NULL and is never reset, so each ChooseHint call on the same instance can only
    /// keep or lower the goal left by earlier calls.
    /// </summary>
    private PossibleGoals PrimaryGoal = PossibleGoals.NULL;

    public BoosterHint() {}

    private BoosterHint.BoosterPossible SelectBetterHint()
    {
        BoosterHint.BoosterPossible result = BoosterHint.BoosterPossible.NULL;
        Valroren.RemoteConfig.BoosterRemoteConfig onlyArtConfig = Valroren.RemoteConfig.ValrorenEconomyRemoteConfig.GetBoosterRemoteConfig();
        // With new boosters enabled only the double area, double line and rainbow area counts
        // matter; otherwise only more moves, line area and rainbow count. Each goal group tries
        // the owned boosters in a fixed order. When the player owns none (a count of zero or
        // less), it still falls back to the group's first choice.
        if (StringUtils.ToBool(onlyArtConfig.enableNewBoosters))
        {
            int preGameBoosterAmount = PlayerStatus.GetPreGameBoosterAmount(BoosterInfo.PreGameBoosters.DOUBLE_AREA);
            int preGameBoosterAmount2 = PlayerStatus.GetPreGameBoosterAmount(BoosterInfo.PreGameBoosters.DOUBLE_LINE);
            int preGameBoosterAmount3 = PlayerStatus.GetPreGameBoosterAmount(BoosterInfo.PreGameBoosters.RAINBOW_AREA);
            if (this.PrimaryGoal == BoosterHint.PossibleGoals.FRUITS || this.PrimaryGoal == BoosterHint.PossibleGoals.TREASURE || this.PrimaryGoal == BoosterHint.PossibleGoals.COCONUT || this.PrimaryGoal == BoosterHint.PossibleGoals.PEARL || this.PrimaryGoal == BoosterHint.PossibleGoals.TWIG)
            {
                if (preGameBoosterAmount3 > 0)
                {
                    result = BoosterHint.BoosterPossible.RAINBOWAREABOOSTER;
                }
                else if (preGameBoosterAmount > 0)
                {
                    result = BoosterHint.BoosterPossible.DOUBLEAREABOOSTER;
                }
                else if (preGameBoosterAmount2 > 0)
                {
                    result = BoosterHint.BoosterPossible.DOUBLELINEBOOSTER;
                }
                else
                {
                    result = BoosterHint.BoosterPossible.RAINBOWAREABOOSTER;
                }
            }
            if (this.PrimaryGoal == BoosterHint.PossibleGoals.DRINK || this.PrimaryGoal == BoosterHint.PossibleGoals.BUBBLE)
            {
                if (preGameBoosterAmount2 > 0)
                {
                    result = BoosterHint.BoosterPossible.DOUBLELINEBOOSTER;
                }
                else if (preGameBoosterAmount3 > 0)
                {
                    result = BoosterHint.BoosterPossible.RAINBOWAREABOOSTER;
                }
                else if (preGameBoosterAmount > 0)
                {
                    result = BoosterHint.BoosterPossible.DOUBLEAREABOOSTER;
                }
                else
                {
                    result = BoosterHint.BoosterPossible.DOUBLELINEBOOSTER;
                }
            }
        }
        else
        {
            int preGameBoosterAmount4 = PlayerStatus.GetPreGameBoosterAmount(BoosterInfo.PreGameBoosters.MORE_MOVES);
            int preGameBoosterAmount5 = PlayerStatus.GetPreGameBoosterAmount(BoosterInfo.PreGameBoosters.LINE_AREA);
            int preGameBoosterAmount6 = PlayerStatus.GetPreGameBoosterAmount(BoosterInfo.PreGameBoosters.RAINBOW);
            // In the older set, fruit and coconut goals prefer rainbow, then line area, then more
            // moves.
            if (this.PrimaryGoal == BoosterHint.PossibleGoals.FRUITS || this.PrimaryGoal == BoosterHint.PossibleGoals.COCONUT)
            {
                if (preGameBoosterAmount6 > 0)
                {
                    result = BoosterHint.BoosterPossible.RAINBOW;
                }
                else if (preGameBoosterAmount5 > 0)
                {
                    result = BoosterHint.BoosterPossible.LINEAREABOOSTER;
                }
                else if (preGameBoosterAmount4 > 0)
                {
                    result = BoosterHint.BoosterPossible.MOREMOVES;
                }
                else
                {
                    result = BoosterHint.BoosterPossible.RAINBOW;
                }
            }
            if (this.PrimaryGoal == BoosterHint.PossibleGoals.TREASURE || this.PrimaryGoal == BoosterHint.PossibleGoals.BUBBLE || this.PrimaryGoal == BoosterHint.PossibleGoals.PEARL || this.PrimaryGoal == BoosterHint.PossibleGoals.TWIG)
            {
                if (preGameBoosterAmount5 > 0)
                {
                    result = BoosterHint.BoosterPossible.LINEAREABOOSTER;
                }
                else if (preGameBoosterAmount6 > 0)
                {
                    result = BoosterHint.BoosterPossible.RAINBOW;
                }
                else if (preGameBoosterAmount4 > 0)
                {
                    result = BoosterHint.BoosterPossible.MOREMOVES;
                }
                else
                {
                    result = BoosterHint.BoosterPossible.LINEAREABOOSTER;
                }
            }
            // Drink is the only goal in this set that ranks more moves above rainbow. Example:
            // line area 0, more moves 3 and rainbow 4 give MOREMOVES.
            if (this.PrimaryGoal == BoosterHint.PossibleGoals.DRINK)
            {
                if (preGameBoosterAmount5 > 0)
                {
                    result = BoosterHint.BoosterPossible.LINEAREABOOSTER;
                }
                else if (preGameBoosterAmount4 > 0)
                {
                    result = BoosterHint.BoosterPossible.MOREMOVES;
                }
                else if (preGameBoosterAmount6 > 0)
                {
                    result = BoosterHint.BoosterPossible.RAINBOW;
                }
                else
                {
                    result = BoosterHint.BoosterPossible.LINEAREABOOSTER;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Works in two passes. The loop over collect goals keeps the highest-ranked piece goal found,
    /// the treasure check may then override it, and the outcome is handed to SelectBetterHint.
    /// </summary>
    public BoosterHint.BoosterPossible ChooseHint()
    {
        PieceConfig pieceConfig = Resources.Load<PieceConfig>("Configs/Match3/General/PiecesConfig");
        Dictionary<int, CollectGoalState> pieceCollectGoals = GoalsManager.instance.GetPieceCollectGoalsDictionary();
        CollectGoalState treasureCollectGoalStatus = GoalsManager.instance.GetTreasureCollectGoalStatus();
        foreach (KeyValuePair<int, CollectGoalState> keyValuePair in pieceCollectGoals)
        {
            // The > tests mean a key can only lower PrimaryGoal. A key matching no category, or
            // one whose goal ranks no higher than the current goal, leaves it unchanged.
            if (pieceConfig.BasicPieces.Contains(keyValuePair.Key) && this.PrimaryGoal > BoosterHint.PossibleGoals.FRUITS)
            {
                this.PrimaryGoal = BoosterHint.PossibleGoals.FRUITS;
            }
            else if (pieceConfig._coconutId == keyValuePair.Key && this.PrimaryGoal > BoosterHint.PossibleGoals.COCONUT)
            {
                this.PrimaryGoal = BoosterHint.PossibleGoals.COCONUT;
            }
            else if (pieceConfig.JuiceId == keyValuePair.Key && this.PrimaryGoal > BoosterHint.PossibleGoals.DRINK)
            {
                this.PrimaryGoal = BoosterHint.PossibleGoals.DRINK;
            }
            else if (pieceConfig.IsBubble(keyValuePair.Key) && this.PrimaryGoal > BoosterHint.PossibleGoals.BUBBLE)
            {
                this.PrimaryGoal = BoosterHint.PossibleGoals.BUBBLE;
            }
            else if (pieceConfig.PearlId == keyValuePair.Key && this.PrimaryGoal > BoosterHint.PossibleGoals.PEARL)
            {
                this.PrimaryGoal = BoosterHint.PossibleGoals.PEARL;
            }
            else if (pieceConfig._twig1Id == keyValuePair.Key && this.PrimaryGoal > BoosterHint.PossibleGoals.TWIG)
            {
                this.PrimaryGoal = BoosterHint.PossibleGoals.TWIG;
            }
        }
        // Treasure replaces any goal ranked after it when the treasure goal is positive. It is
        // also the default when no piece goal matched, even if the treasure goal is zero. Example:
        // coconut and juice goals leave COCONUT after the loop, and a treasure goal of 3 then
        // turns it into TREASURE, while FRUITS would stay.
        if (this.PrimaryGoal == BoosterHint.PossibleGoals.NULL || (treasureCollectGoalStatus.goal > 0 && this.PrimaryGoal > BoosterHint.PossibleGoals.TREASURE))
        {
            this.PrimaryGoal = BoosterHint.PossibleGoals.TREASURE;
        }
        BoosterHint.BoosterPossible result = this.SelectBetterHint();
        return result;
    }

    /// <summary>
    /// Calls ChooseHint and discards the returned booster, so only PrimaryGoal changes.
    /// </summary>
    private void Awake()
    {
        this.ChooseHint();
    }
}
