/*
 * Fills a width-by-height grid with child sprite objects so that one sprite appears repeated
 * across an area. On Awake it collects the ChangeableSprite components under this object and drops
 * itself from them. It then creates children until there are width*height, lays them out when new
 * ones were added, and makes its own renderer transparent so only the tiles show. Sprite changes
 * sent to this object are forwarded to every tile in _tilesSprites.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// ExecuteInEditMode makes Awake, and so the tile build, run in the editor as well as in play mode.
/// </summary>
[ExecuteInEditMode]
public class TiledSprite : ChangeableSprite
{
    /// <summary>
    /// Per-column step added to each tile's x and y, scaled by the column index i;
    /// verticalAlignmentOffset does the same per row index j.
    /// </summary>
    public Vector2 horizontalAlignmentOffset = Vector2.zero;
    public Vector2 verticalAlignmentOffset = Vector2.zero;
    /// <summary>
    /// Local z spacing between tiles: tile n gets z = zOffset * n, so with 0.001 the sixth tile
    /// (index 5) sits at 0.005.
    /// </summary>
    public float zOffset = 0.001f;
    public int height = 1;
    public int width = 1;

    /// <summary>
    /// Parallel lists, with entry n in each referring to the same tile; RearrangeTiles indexes both
    /// with one counter.
    /// </summary>
    List<ChangeableSprite> _tilesSprites = new List<ChangeableSprite>();
    List<GameObject> _tilesObjects = new List<GameObject>();

    Vector3 _tmpPosition;
    readonly string NAME_TEMPLATE = "{0}_tile_{1}";

    void RearrangeTiles()
    {
        Vector3 position = transform.position;

        int index = 0;

        // In case the mesh pivot is in the middle
        float xAdjustment = width / 2;
        // Both halves use integer division before the conversion to float, so width 3 gives 1 and
        // width 4 gives 2, and tile i then starts at i - 1 or i - 2 from the pivot.
        float yAdjustment = height / 2;

        // Applies pivot adjustment and offset
        float horiokontalOffsetIncrement = 0f;
        float verticalOffsetIncrement = 0f;

        // Tiles are visited column by column, so index = i * height + j; with height 2, tile (1,0)
        // has index 2.
        for(int i = 0; i < width; i++)
        {
            for(int j = 0; j < height; j++)
            {
                horiokontalOffsetIncrement = horizontalAlignmentOffset.x * i + verticalAlignmentOffset.x * j;
                // Example: width 3, position.x 10 and no offsets place the columns at x 9, 10 and
                // 11.
                _tmpPosition.x = i - xAdjustment + position.x + horiokontalOffsetIncrement;

                verticalOffsetIncrement = horizontalAlignmentOffset.y * i + verticalAlignmentOffset.y * j;
                _tmpPosition.y = j - yAdjustment + position.y + verticalOffsetIncrement;

                // World x and y are set first, then the local position is read back so that z can
                // be set relative to the parent without disturbing the placed x and y.
                _tilesObjects[index].transform.position = _tmpPosition;
                _tmpPosition = _tilesObjects[index].transform.localPosition;
                _tmpPosition.z = zOffset * index;
                _tilesObjects[index].transform.localPosition = _tmpPosition;
                _tilesObjects[index].transform.localScale = Vector3.one;
                _tilesObjects[index].name = string.Format(NAME_TEMPLATE, name, i);

                // Passing false for showFX pushes the parent's current sprite to each tile.
                _tilesSprites[index].ChangeSpriteTo(spriteRenderer.sprite, false);

                index++;
            }
        }        
    }

    void BuildTiledImage()
    {
        _tilesSprites.Clear();
        // This includes the TiledSprite itself, since it is a ChangeableSprite on the same object;
        // the loop below separates it out.
        GetComponentsInChildren(_tilesSprites);

        _tilesObjects.Clear();
        int numTiles = _tilesSprites.Count;

        ChangeableSprite cs;

        int selfIndex = -1;

        int i;
        for(i = 0; i < numTiles; i++)
        {
            cs = _tilesSprites[i];

            if(cs != this)
            {
                _tilesObjects.Add(cs.gameObject);
            }
            else
            {
                selfIndex = i;
            }
        }

        if(selfIndex > -1)
        {
            _tilesSprites.RemoveAt(selfIndex);
        }

        int dim = height * width;

        // Missing tiles are created as children with a SpriteRenderer and a ChangeableSprite, and
        // then all tiles are laid out; when no tiles are added, the layout is not recomputed here.
        if(_tilesObjects.Count < dim)
        {
            int numTilesToAdd = dim - _tilesObjects.Count;

            for(int count = numTilesToAdd; count > 0; count--)
            {
                GameObject newGO = new GameObject();
                SpriteRenderer r = newGO.AddComponent<SpriteRenderer>();
                ChangeableSprite c = newGO.AddComponent<ChangeableSprite>();
                newGO.transform.SetParent(transform);
                _tilesObjects.Add(newGO);
                _tilesSprites.Add(c);
            }

            RearrangeTiles();
        }
        else if(dim > 0)
        {
            // Surplus tiles are destroyed from the end of the object list until exactly
            // width*height remain; a zero or negative grid size removes nothing.
            while(_tilesObjects.Count > dim)
            {
                GameObject toRemove = _tilesObjects[_tilesObjects.Count - 1];
                _tilesObjects.Remove(toRemove);
                // DestroyImmediate removes the object at once, which also works when this runs in
                // the editor.
                DestroyImmediate(toRemove);
            }
        }
    }

    public override void ChangeSpriteTo(Sprite s, bool showFX)
    {
        int count = _tilesSprites.Count;

        for(int i = 0; i < count; i++)
        {
            _tilesSprites[i].ChangeSpriteTo(s, showFX);
        }
    }

    void Awake()
    {
        // The tiles are built before this object's own renderer is faded, and the fade changes
        // only alpha, keeping the colour.
        BuildTiledImage();
        //The Tiles are already overlapped to simulate a single sprite
        //hide this object's own sprite renderer
        Color c = spriteRenderer.color;
        c.a = 0;
        spriteRenderer.color = c;
    }
}
