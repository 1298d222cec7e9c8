/*
 * Shows a smoothed frame time and frame rate in a UI Text every frame. It reuses one
 * StringBuilder, which Start creates before the first Update.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FPSDisplay : MonoBehaviour {
    public Text fpsText;

    float deltaTime = 0.0f;
    float msec = 0.0f;
    float fps = 0.0f;
    string text;

    System.Text.StringBuilder sb;
    private string fpsFormat;

    // Use this for initialization
    void Start () {
        fpsFormat = "{0:0.0} ms ({1:0.} fps)";
        sb = new System.Text.StringBuilder();
    }
	
	// Update is called once per frame
	void Update () {
        // Moving average that moves 10% toward each new frame time: an average of 0.020 s and a
        // frame of 0.030 s give 0.021 s.
        deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
        msec = deltaTime * 1000.0f;
        fps = 1.0f / deltaTime;

        // Clears the builder in place so each frame reuses the same instance.
        sb.Remove(0, sb.Length);
        sb.AppendFormat(fpsFormat, msec, fps);
        fpsText.text = sb.ToString();
    }
}
