// Stand-in for Fungus's EventHandler and its Game Started handler (Fungus): starts the Block whose eventHandler it is.
using System.Collections;
using UnityEngine;

namespace Fungus
{
    /// <summary>
    /// ParentBlock returns the Block of the nearest Flowchart, on this object or above, whose
    /// handler is this one, and otherwise falls back to the serialized parentBlock. ExecuteBlock
    /// starts that Block through its own Flowchart.
    /// </summary>
    [AddComponentMenu("")]
    public class EventHandler : MonoBehaviour
    {
        [SerializeField] protected Block parentBlock;

        public virtual Block ParentBlock
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                {
                    var flowchart = t.GetComponent<Flowchart>();
                    if (flowchart == null)
                    {
                        continue;
                    }
                    foreach (var block in flowchart.GetComponents<Block>())
                    {
                        if (block._EventHandler == this)
                        {
                            return block;
                        }
                    }
                    break;
                }
                return parentBlock;
            }
            set { parentBlock = value; }
        }

        public virtual bool ExecuteBlock()
        {
            var block = ParentBlock;
            if (block == null)
            {
                Debug.LogWarning("Fungus: event handler " + name + " has no block");
                return false;
            }
            var flowchart = block.GetFlowchart();
            return flowchart != null && flowchart.ExecuteBlock(block);
        }
    }

    [AddComponentMenu("")]
    public class GameStarted : EventHandler
    {
        [SerializeField] protected bool waitForFrame = true;

        protected virtual void Start()
        {
            if (waitForFrame)
            {
                StartCoroutine(GameStartCoroutine());
            }
            else
            {
                ExecuteBlock();
            }
        }

        protected virtual IEnumerator GameStartCoroutine()
        {
            yield return new WaitForEndOfFrame();
            ExecuteBlock();
        }
    }
}
