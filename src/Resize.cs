/*
 * Walks a directory tree and shrinks every .jpg or .png whose width or height exceeds a maximum,
 * unless its path contains an excluded substring, overwriting each file in place. ProcessFolder
 * stores the settings and creates one Texture2D that every image is loaded into and scaled on,
 * then destroys it in a finally block. Recurse depends on that texture, so it must only run
 * through ProcessFolder.
 */
using UnityEngine;
using System.IO;

public class Resize{
	private string [] _excludeList;
	private Vector2 _maxSize = new Vector2(700,540);
	private int _jpgQuality = 90;
	private Texture2D _texture;

	public Resize(){
	}

	public void ProcessFolder(string path, Vector2 maxSize, int jpgQuality, string[] excludeList){
		_excludeList = excludeList;
		_maxSize = maxSize;
		_jpgQuality = jpgQuality;
		_texture = new Texture2D (1, 1, TextureFormat.RGB24, true);

		try {
			Recurse (path);
		}
		finally {
			Object.Destroy (_texture);
		}
	}

	public void ProcessFolder(string path, Vector2 maxSize){
		// Defaults to quality 90 and skips paths containing "360".
		ProcessFolder (path, maxSize, 90, new string[]{"360"});
	}

	private void Recurse(string path){
		foreach (string s in Directory.GetFiles(path)){
			// The extension check is lowercased, so ".JPG" matches, but ".jpeg" does not.
			if ( (s.ToLower().EndsWith(".jpg") || s.ToLower().EndsWith(".png")) && NeedResize(s)){
				var oldSz = GetSize(s);
				var newSz = TargetSize (s);
				bool isJpg = s.ToLower().EndsWith(".jpg");

				Debug.Log((isJpg?"JPG":"PNG") + " : ("+oldSz.x + "," + oldSz.y + ") => (" + newSz.x + "," + newSz.y + ") = " + s);
				_texture.LoadImage (File.ReadAllBytes (s));
				TextureScale.Bilinear (_texture, Mathf.FloorToInt(newSz.x), Mathf.FloorToInt(newSz.y));
				File.WriteAllBytes (s, isJpg ? _texture.EncodeToJPG (_jpgQuality) : _texture.EncodeToPNG ());
			}
		}
		foreach (string folder in Directory.GetDirectories(path))
			Recurse (folder);
	}

	private bool NeedResize(string f){
		var sz = GetSize (f);
		// An unreadable file yields 0x0 from GetSize and so is never resized.
		if (sz.x <= _maxSize.x && sz.y <= _maxSize.y)
			return false;
		foreach (var filter in _excludeList) {
			// Only the path is lowercased, so an exclude filter with capitals never matches.
			if (f.ToLower ().Contains (filter)) {
				Debug.LogWarning ("Won't resize file that contains '" + filter + "' = " + f);
				return false;
			}
		}
		return true;
	}

	private Vector2 TargetSize(string f){
		var sz = GetSize (f);
		// Example with a 700x540 maximum: 1000x1000 scales by 0.7 to 700x700, then by 540/700 to
		// 540x540.
		if (sz.x > _maxSize.x) {
			sz *= (_maxSize.x / sz.x);
			// Flooring here lets the height check below work on whole pixels.
			sz.x = Mathf.FloorToInt (sz.x);
			sz.y = Mathf.FloorToInt (sz.y);
		}
		if (sz.y > _maxSize.y) {
			sz *= (_maxSize.y / sz.y);
			sz.x = Mathf.FloorToInt (sz.x);
			sz.y = Mathf.FloorToInt (sz.y);
		}

		return sz;
	}

	private Vector2 GetSize(string f){
		int width = 0;
		int height = 0;
		try {
			ImageUtils.ImageSize im = ImageUtils.ImageUtils.GetDimensions(f);
			width = im.width;
			height = im.height;
		}
		catch (System.Exception e) {
			Debug.LogWarning ("Could not read file: " + f + " exception=" + e.Message);
		}
		return new Vector2 (width, height);
	}
}
