/*
 * Represents one treasure choice in the stage editor's palette and tracks the rotation and flip
 * applied to its preview sprite, along with the footprint that results. When selected, it hands
 * itself to TileEditorManager, which can read back its dimension, flip and rotation.
 */
using UnityEngine;
using UnityEngine.UI;
using Match3.Config;

namespace Match3.StageEditor 
{
public class TreasureTileButton : MonoBehaviour {
    public Text size;
    public Button rotate;
    public Button flip;
    public Image sprite;
    public TreasureConfig treasureConfig;
    
    private GridPositionF _currentDimension;
    
    void Start()
    {
        // Joins the ToggleGroup of the nearest parent and copies the config's dimension, so
        // rotating never alters the config itself.
        GetComponent<Toggle>().group = GetComponentInParent<ToggleGroup>();
        _currentDimension = new GridPositionF(treasureConfig.dimension.x, treasureConfig.dimension.y);
    }

    public void RotateSprite()
    {
        // Each turn is 90 degrees clockwise and swaps width and height, e.g. a 2x3 footprint
        // becomes 3x2.
        sprite.transform.Rotate(0, 0, -90);

        //the real dimesions only change with rotation
        var temp = _currentDimension.x;
        _currentDimension.x = _currentDimension.y;
        _currentDimension.y = temp;
    }
    public void FlipSprite()
    {
        var scale = sprite.transform.localScale;
        scale.x = -scale.x;
        sprite.transform.localScale = scale;
    }

    public void SelectTreasure()
    {

        // Only a toggle that is now on selects this treasure; brush selection is cleared either
        // way.
        if (GetComponent<Toggle>().isOn)
        {
            TileEditorManager.instance.SelectTreasure(this);
        } 
        TileEditorManager.instance.DeleselectAllBrush();
        
    }

    public GridPositionF GetDimension()
    {
        return _currentDimension;
    }

    public bool isFlipped()
    {
        return sprite.transform.localScale.x < 0;
    }

    public int GetRotation()
    {
        // Reads the world z angle, which Unity reports in the range 0 to 360, so one rotation
        // gives 270.
        return (int)sprite.transform.rotation.eulerAngles.z;
    }
}
}
