/*
 * Serializable 2D bool grid that Unity can save. It is stored as a flat row-major array, so cell
 * (x, y) lives at index y * width + x.
 */
using UnityEngine;

[System.Serializable]
public class MultiBoolArray {

    [SerializeField]
    private int          width;

    [SerializeField]
    private int          height;

    [SerializeField]
    private bool[]       values;

    public MultiBoolArray(int width, int height) {
        this.width = width;
        this.height = height;
        values = new bool[width * height];
    }

	/// <summary>
	/// The first dimension of the source array becomes the width and the second the height.
	/// </summary>
	public MultiBoolArray(bool[,] array) {
		this.width = array.GetLength(0);
		this.height = array.GetLength(1);
		values = new bool[this.width * this.height];
		for(int i = 0; i < array.GetLength(0); i ++)
		{
			for(int j = 0; j < array.GetLength(1); j ++)
			{
				this[i,j] = array[i,j];
			}
		}
	}

	public int Width {
		get { 
			return width;
		}
	}

	public int Height {
		get { 
			return height;
		}
	}

    public bool this[int x, int y] {
        // With width 4, cell (1, 2) maps to index 2 * 4 + 1 = 9.
        get { return values[(y * width) + x]; }
        set { values[(y * width) + x] = value; }
    }
}
