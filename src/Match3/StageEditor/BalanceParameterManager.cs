/*
 * Holds the stage editor's balance controls, two toggles and three input fields, and publishes the
 * component through a static instance assigned in Awake. The two bool properties keep no state of
 * their own; they read and write the toggles' isOn. Each Set method writes an integer into the
 * matching field as text and logs it.
 */
using UnityEngine;
using UnityEngine.UI;
using FendaDex;

namespace Match3.StageEditor {
public class BalanceParametersManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so it is null before then. With several copies in a scene it refers to
    /// whichever one woke last.
    /// </summary>
    public static BalanceParametersManager instance;

    [SerializeField]
    public Toggle MissingFruitToggle;

    [SerializeField] 
    public Toggle DoubleFruitToggle;

    [SerializeField] 
    public InputField DelayMoves;

    [SerializeField] 
    public InputField MovesThrehold;

    [SerializeField]
    public InputField MinimumDropProbability;

public bool MissingFruitEnabled
    {
        get
        {
            return MissingFruitToggle.isOn;
        }
        set
        {
            MissingFruitToggle.isOn = value;
        }
    }

    public bool DoubleFruitEnabled
    {
        get
        {
            return DoubleFruitToggle.isOn;
        }
        set
        {
            DoubleFruitToggle.isOn = value;
        }
    }  


    public void SetDelayMoves(int value)
    {
        DelayMoves.text = value.ToString();
        FendaDex.FenleLix.Log("Number of DelayMoves: " +  value.ToString());
    }

    public void SetMovesThrehold(int value)
    {
        MovesThrehold.text = value.ToString();
        FendaDex.FenleLix.Log("Number of MovesThrehold: " + value.ToString());
        
    }

    public void SetMinimumDropProbability(int value)
    {
        MinimumDropProbability.text = value.ToString();
        FendaDex.FenleLix.Log("Number of MinimumDropProbability: " + value.ToString());
        
    }
    
    
    void Awake()
    {
        instance = this;
    }

}
}
