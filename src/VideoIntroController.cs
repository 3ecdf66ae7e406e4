using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

/// <summary>
/// Looping background video; the player is created on enable and destroyed on disable.
/// </summary>
public class VideoIntroController : MonoBehaviour {

	MediaPlayerCtrl _video;

    //The video should be in a valid Raw Image, as child.
    //Also, this RawImage should have a valid URL for the provided .mp4 file.
    public string videoPath;
    public RawImage img;

	// Use this for initialization
	public void OnEnable () {
        img.enabled = true;
        if (_video == null && !string.IsNullOrEmpty(videoPath))
        {
            _video = gameObject.AddComponent<MediaPlayerCtrl>();
            _video.m_bAutoPlay = true;
            _video.m_bLoop = true;
            _video.m_TargetMaterial = new GameObject[] { img.gameObject };
            _video.Load("file://" + AssetLocator.ResolvePath(videoPath));
        }
	}

	public void OnDisable(){
        img.enabled = false;
        if (_video != null)
            Destroy(_video);
	}
}
