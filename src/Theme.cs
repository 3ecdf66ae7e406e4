/*
 * Theme holding contents; Init adds three empty ones when the list is empty.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class Theme : Item
{
	public List<Content> contentList;
	
	public void Init(int index){
		if(contentList.Count == 0){
			for (int a = 0; a < 3; a++) {
				contentList.Add(new Content());
			}
		}
		for(int a = 0; a < contentList.Count; a++)
			contentList[a].Init(index * 10  + a );
	}
}
