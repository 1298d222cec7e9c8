/*
 * Declares a class that has no members, state or behavior.
 */
using UnityEngine;

public class LoadStageConfigSupport {
}
