/*
 * Singleton component that holds the campaign description and, on Awake, lets the debug helper
 * either generate placeholder content or start a JSON load, then runs Init to number the entries.
 * Generation fills defaults and writes a random-sized JPEG icon for every content at its icon
 * path, cut from tmpImage. Loading replaces the held campaign when the string loader calls
 * OnLoaded.
 */
using UnityEngine;
using System.IO;
using Newtonsoft.Json;

public class ContentDesc : JMonoSingleton<ContentDesc> {
	public Campaign desc;
	public DescDebug test;

	public void Awake(){
		test.Do(desc);
		desc.Init();
	}

	[System.Serializable]
	public class DescDebug{
		public bool generateRnd;
		public bool loadJson;
		public Texture2D tmpImage;

		public string descFile = "mivatia_sample.json";
		public void Do(Campaign desc){
			// generateRnd wins when both flags are set; with neither set, the serialized campaign
			// is used as it is.
			if (generateRnd)
				Generate(desc);
			else if (loadJson)
				LoadFromDisk(descFile, desc);
		}

		void LoadFromDisk(string path, Campaign toLoad){
			AssetLoader.Instance.LoadString(AssetLocator.ResolvePath(path), OnLoaded);
		}

		void OnLoaded(System.Object data, int reqId)
        {
			string json = data as string;
			ContentDesc.Instance.desc = JsonConvert.DeserializeObject<Campaign>(json);
		}

		/// <summary>
		/// Fills the placeholders and writes a temporary icon where each content's icon is loaded from.
		/// </summary>
		void Generate(Campaign desc){
			desc.Init();
			foreach (var productLine in desc.productLineList)
				foreach (var theme in productLine.themeList)
					foreach (var content in theme.contentList)
						CreateTmpImage("$data/" + content.iconPath);
		}

		private void CreateTmpImage(string path){
			// Each side ends up between 400 and 800 pixels.
			int rWidth = 400 + Mathf.RoundToInt(400 * Random.value);
			int rHeight = 400 + Mathf.RoundToInt(400 * Random.value);

			Texture2D rTexture = new Texture2D(rWidth, rHeight);
			rTexture.SetPixels(tmpImage.GetPixels(0, 0, rWidth, rHeight));
			rTexture.Apply();
			byte[] bytes = rTexture.EncodeToJPG();

			string fullPath = AssetLocator.ResolvePath(path);
			// Keeps everything before the last slash, so a/b/icon_1.png yields the folder a/b,
			// which is created before the write.
			string dirPath = fullPath.Substring(0,fullPath.LastIndexOf('/')); 
			Debug.Log(dirPath);
			if(!Directory.Exists(dirPath)) 
				Directory.CreateDirectory(dirPath);
			File.WriteAllBytes(fullPath, bytes);
		}
	}
}
