/*
 * Serializable 2D int grid stored as a flat row-major array, so cell (x, y) is at index y * width
 * + x. It can be built from a size, from an int[,] or as a copy of another grid.
 */
using System;
using UnityEngine;

[System.Serializable]
public class MultiIntArray
{

	//Range should default to 1, 1
	[SerializeField]
	private int[]       values;

	[SerializeField]
	private int          width = 1;

	[SerializeField]
	private int          height = 1;

	public MultiIntArray( int width, int height )
	{
		this.width = width;
		this.height = height;
		values = new int[width * height];
	}

	public MultiIntArray( int[,] array )
	{
		// The first dimension of the source array becomes the width and the second the height.
		width = array.GetLength( 0 );
		height = array.GetLength( 1 );

		values = new int[width * height];

		for( int i = 0; i < array.GetLength( 0 ); i++ )
		{
			for( int j = 0; j < array.GetLength( 1 ); j++ )
			{
				this[i, j] = array[i, j];
			}
		}
	}

	public MultiIntArray( MultiIntArray other )
	{
		width = other.Width;
		height = other.height;

		// Allocates a new array, so the copy and the source don't share cells.
		values = new int[width * height];

		for( int i = 0; i < other.Width; i++ )
		{
			for( int j = 0; j < other.Height; j++ )
			{
				this[i, j] = other[i, j];
			}
		}
	}

	public int Width
	{
		get
		{
			return width;
		}
	}

	public int Height
	{
		get
		{
			return height;
		}
	}

	public int this[ int x, int y ]
	{
		// With width 3, cell (2, 1) maps to index 1 * 3 + 2 = 5.
		get { return values[( y * width ) + x]; }
		set { values[( y * width ) + x] = value; }
	}
}
