/*
 * Fills the editor's treasure palette with one button per configured treasure, each showing its
 * sprite and a width-by-height label such as 2x3, and can clear every selection at once.
 */
using UnityEngine;
using UnityEngine.UI;
using Match3.Config;

namespace Match3.StageEditor 
{
public class TreasureTilesPanel : MonoBehaviour {

    public GameObject tileButton;

    public static TreasureTilesPanel instance;
    
    void Awake()
    {
        instance = this;
    }
    
    void Start ()
    {
        foreach (var treasure in TileEditorManager.instance.treasureConfig.treasures)
        {
            var go = Instantiate(tileButton, Vector3.zero, Quaternion.identity, transform);
            var treasureButton = go.GetComponent<TreasureTileButton>();
                
            // The preview uses the treasure prefab's SpriteRenderer sprite, and the config is set
            // here, before the button's own Start copies its dimension.
            treasureButton.sprite.sprite = treasure.prefab.GetComponent<SpriteRenderer>().sprite;
            treasureButton.size.text = treasure.dimension.x +"x"+ treasure.dimension.y;
            go.transform.localPosition = Vector3.zero;
            treasureButton.treasureConfig = treasure;
        }
    }

    public void DeselectAll()
    {
        // Clears the treasure being placed and the current treasure, then unchecks every toggle
        // under this panel.
        TileEditorManager.instance.treasurePlacing = null;
        TileEditorManager.instance.currentTreasure = null;
        foreach (var toggle in GetComponentsInChildren<Toggle>())
        {
            toggle.isOn = false;
        }
    }
}
}
