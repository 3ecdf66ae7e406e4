/*
 * Describes one content and its slides; Init fills a missing title, icon path or slide list from
 * the index it is given.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class Content : Item
{    
	public string iconPath;
	public List<Slide> slideList;
	
	public void Init(int index){
		if(string.IsNullOrEmpty(title))
			title = "Content " + index;
		
		if(string.IsNullOrEmpty(iconPath))
			iconPath = "icons/icon_" + index + ".png";

		if (slideList == null || slideList.Count == 0) {
			slideList = new List<Slide>();
			// Random.Range with int bounds excludes the upper value, so two to four empty slides
			// are created.
			for(int a = UnityEngine.Random.Range(2,5), b = 0; b < a; b++)
				slideList.Add (new Slide());
		}
	}
}

[System.Serializable]
public class Slide{
	public enum Style{img,video,img360,video360};
	public string title;
	public string path;
    public string thumbPath;
	public Style type;
}
