/*
 * Adds to FadeController the theme, content and anchor indices that identify an item, a debug name
 * setter, and helpers that add a Wiggle set up from the main settings or remove it.
 */
using System;
using UnityEngine;

public class ItemController : FadeController
{
	public int themeIndex;
	public int contentIndex;
	public int anchorIndex;

	public void SetNameForDebug(string name)
	{
		transform.name = name;
	}

    protected void AddWiggle()
    {
        Wiggle wb = this.gameObject.AddComponent<Wiggle>();
        wb.radius = Main.Instance.settings.wiggleRadius;
		wb.distanceLimit = Main.Instance.settings.wiggleDistance;		
    }

    protected void RemoveWiggle()
    {
        UnityEngine.Object.Destroy(this.gameObject.GetComponent<Wiggle>());
    }
}
