/*
 * Deactivates the active scene object named QATools when DisableQATool is called.
 */
using UnityEngine;

namespace Valroren
{
    public class QAToolsDisable : MonoBehaviour
    {
        public void DisableQATool()
        {
            GameObject go = GameObject.Find("QATools");
            go.SetActive(false);
        }
    }
}
