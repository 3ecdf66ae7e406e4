/*
 * Base for titled entries; GetTitle turns each vertical bar into a line break.
 */
using UnityEngine;

public class Item {
    public string title;

	public string GetTitle(){
		return ProcessString(title);
	}

	protected string ProcessString(string tmp){
		return tmp.Replace('|','\n');
	} 
}
