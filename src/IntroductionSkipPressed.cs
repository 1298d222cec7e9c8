/*
 * Handles skipping the intro. It stops the narrative flowchart, hides the intro images, cutscenes
 * and logo, runs the configured follow-up block and deactivates this object. It then sends an
 * analytics event with how much of the intro was watched.
 */
using Valroren.Analytics;
using System.Collections.Generic;
using System.Linq;
using FendaDex.Analytics;
using UnityEngine;
using Fungus;

public class IntroductionSkipPressed : MonoBehaviour
{
    public const string INTRO_BLOCK_NAME = "intro";

    public Flowchart Narrative1Flowchart;
    public string BlockToExecute;
    public GameObject WhiteImage;
    public GameObject BlueImage;
    public GameObject BlackImage;
    public GameObject CutScene1, CutScene2, CutScene3, CutScene4;
    public GameObject ValrorenLogo;

    private float commandPassed;
    private double porcentWatched;

    public void SkipIntroduction()
    {
        Narrative1Flowchart.StopAllBlocks();
        WhiteImage.SetActive(false);
        BlueImage.SetActive(false);
        BlackImage.SetActive(false);
        CutScene1.SetActive(false);
        CutScene2.SetActive(false);
        CutScene3.SetActive(false);
        CutScene4.SetActive(false);
        ValrorenLogo.SetActive(false);
        Narrative1Flowchart.ExecuteBlock(BlockToExecute);
        this.gameObject.SetActive(false);

        // Only Say commands in the "intro" block are counted. A line counts as watched if it
        // executed at least once.
        List<Command> commandList = Narrative1Flowchart.FindBlock(INTRO_BLOCK_NAME).CommandList.Where(command => command is Say).ToList();

        foreach (Say c in commandList)
        {
            if(c.executionCount >= 1)
                commandPassed++;
        }


        // commandPassed is a float, so the division is not integer division. For example, 3 of 4
        // Say lines run gives 75.
        porcentWatched = (commandPassed/commandList.Count) * 100;


        IntroductionSkippedEvent introductionSkippedEvent = new IntroductionSkippedEvent(porcentWatched);
        introductionSkippedEvent.Submit();

    }
}
