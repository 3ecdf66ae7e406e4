/*
 * Serializable layout for one grid level: title position plus image and corner positions.
 */
using UnityEngine;

[System.Serializable]
public class LayoutGrid
{
	public int level ;
	public Point titlePosition;
	public Point[] imagePositions;
    public Point[] imageCornerPositions;
}
