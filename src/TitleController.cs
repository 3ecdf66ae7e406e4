/*
 * Title block that fades in on Awake, and on Dispose fades out and then destroys itself; a second
 * subtitle is shown and hidden with fades. While that subtitle is active, Update places it lower
 * when the first subtitle spans two lines.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class TitleController : ItemController {
    public Text title;
    public Text subTitle;
    public Text subTitle2;
    Vector3 _subTitle2localPosition;
    public float subTitleLevel2FadeTime = 1f;
    public float subTitle2defaultPosition = -50;
    public float subTitle2DownOffsetForDoubleLine = -70;

    override protected void Awake(){
        base.Awake();
        subTitle2.gameObject.SetActive(false);
        FadeTo(1, Timing.Settings.titleFadeIn);
    }

    void Update(){
        if (subTitle2.gameObject.activeInHierarchy)
            subTitle2.transform.localPosition = new Vector3(0, subTitle.text.Contains("\n") ? subTitle2DownOffsetForDoubleLine : subTitle2defaultPosition);
    }

	public override void Dispose(){
        FadeTo(0, Timing.Settings.titleFadeIn / GammeDisplayManager.Instance.TimeSpeedMultiplier(anchorIndex), delegate(){
			Destroy(this.gameObject);
		});
	}

    public void ShowSubTitleLevel2(string subtitle)
    {
        
        LocalizedText.SetTextKey(subTitle2, subtitle);
        // A hide fade still running must not switch the subtitle off again.
        subTitle2.DOKill();
        subTitle2.gameObject.SetActive(true);
        // Alpha is reset to zero so each show fades in from transparent.
        subTitle2.color = new Color(1, 1, 1, 0);
        subTitle2.DOFade(1, subTitleLevel2FadeTime);
    }

    public void HideSubTitleLevel2()
    {
        // The object is deactivated only after the fade ends.
        subTitle2.DOFade(0, subTitleLevel2FadeTime).OnComplete(delegate () { subTitle2.gameObject.SetActive(false);});
    }
}
