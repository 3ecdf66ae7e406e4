/*
 * Serializable integer coordinate with a size that defaults to 100.
 */
using UnityEngine;

[System.Serializable]
public class Point
{
	public Point(int x, int y){this.x = x; this.y = y;}
	
	public int x;
	public int y;
	public int size = 100;
}
