/*
 * Serializable positions and size used to lay out a gamme and its title.
 */
using UnityEngine;

[System.Serializable]
public class LayoutGamme
{
	public Point position;
	public Point titlePosition;
	public Point size;
}
