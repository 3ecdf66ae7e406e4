/*
 * Serializable record of one flower's name, colour, loop and transition media paths, their sizes,
 * start and end values, offsets and magnifier coordinates.
 */
using UnityEngine;

[System.Serializable]
public class FlowerSetting {
	public string id;
	public int gammeId;
public string name;
public string color;
public string loopPath;
public string transitionPath;

public int loopSize;
public int hoverSize;
public int transitionSize;

public int loopStart;
public int loopEnd;

public int transitionStart;
public int transitionEnd;

public int offsetX;
public int offsetY;

public int magnifier_x;

public int magnifier_y;
	
}
