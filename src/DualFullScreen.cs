/*
 * Reads the window width, height and fullscreen flag from a JSON file at Start and applies them
 * with Screen.SetResolution when the loader returns the text.
 */
using UnityEngine;

public class DualFullScreen :JMonoBehaviour {

	[System.Serializable]
	public class ScreenSize{
		public int width;
		public int height;
		public bool fullscreen;
	}
	public ScreenSize screenSize;
	public string screenSizefile;
	// Use this for initialization
	void Start () {

		AssetLoader.Instance.LoadString (AssetLocator.ResolvePath (screenSizefile), OnScreenSizeLoaded);
	}

	void OnScreenSizeLoaded(System.Object objectLoaded, int requestId){
		string json = objectLoaded as string;
        // The loaded values replace any set in the inspector.
        screenSize = Newtonsoft.Json.JsonConvert.DeserializeObject<ScreenSize>(json);

		Screen.SetResolution (screenSize.width, screenSize.height, screenSize.fullscreen);
	}

}
