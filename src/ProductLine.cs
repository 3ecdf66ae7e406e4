/*
 * Product line holding themes; Init fills placeholder titles when the title is empty, then numbers
 * its themes.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class ProductLine : Item {

    public string subTitle;
    public List <Theme> themeList;

    public void Init(int index)
    {
        if (string.IsNullOrEmpty(title))
        {
            title = "ProductLine " + index;
            subTitle = "Subtitle";
        }

        for (int a = 0; a < themeList.Count; a++)
            themeList[a].Init(index * 10 + a + 1);
    }

	public string GetSubTitle(){
		return ProcessString(subTitle);
	}
}
