/*
 * Serializable set of DOTween startup options: safe mode, logging, tween and sequence capacities.
 */
using System;
using DG.Tweening;

[Serializable]
public class DotweenSettings
{
    public bool useSafeMode;
    public LogBehaviour logBehaviour;
    public int tweensCapacity;
    public int sequencesCapacity;
    public bool showEditorReport;
}
