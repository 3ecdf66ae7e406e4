/*
 * Logs the inspector-set content as JSON, waits half a second, then passes it to the slide show
 * controller's Init with 0 as the second argument.
 */
using UnityEngine;
using System.Collections;
using Newtonsoft.Json;

public class SlideShowUnitTest : MonoBehaviour 
{
    public Content c;

    public SlideShowController ctrl;

    GammeDisplayController _gamme;

    IEnumerator Start()
    {
        Debug.Log(JsonConvert.SerializeObject(c));
        yield return new WaitForSeconds(0.5f);
        ctrl.Init(c, 0);
    }
}
