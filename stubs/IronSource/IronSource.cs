// Stand-in for the IronSource ads SDK's agent (ads: plain, no ads): it logs what it is given.
using UnityEngine;

public class IronSource
{
    static readonly IronSource agent = new IronSource();

    IronSource()
    {
    }

    public static IronSource Agent
    {
        get { return agent; }
    }

    public void onApplicationPause(bool isPaused)
    {
        Debug.Log("[IronSource] onApplicationPause(" + isPaused + ")");
    }
}
