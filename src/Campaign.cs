/*
 * Holds the campaign's product lines; Init numbers them from 1 so each can fill placeholder
 * titles.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class Campaign {
	public List<ProductLine> productLineList; 
	public string assetPath = "http://www.somesite.com/data/";
	public void Init(){
        for (int a = 0; a < productLineList.Count; a++)
            productLineList[a].Init(a + 1);
	}
}
