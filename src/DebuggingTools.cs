/*
 * Developer hotkeys, checked every frame: with either Shift key held, releasing S reloads
 * settings, localization, layout and line data, and releasing R resizes the images in the data
 * image folder to 700 by 540.
 */
using UnityEngine;

public class DebuggingTools : MonoBehaviour
{
    void Awake()
    {
        Debug.Log("Debugging tools: hold 'shift', press R to resize source images, press S to reload settings/layout/localization files");
    }

    void Update()
    {
        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
        {
            // GetKeyUp is true only on the frame the key is released, so holding the key down runs
            // each action once.
            if (Input.GetKeyUp(KeyCode.S))
            {
                Main.Instance.Load();
                LocalizationManager.Instance.Load();
                LayoutGridManager.Instance.Load();
                LineManager.Instance.Load();
            }

            if (Input.GetKeyUp(KeyCode.R))
            {
                var r = new Resize();
                r.ProcessFolder(AssetLocator.ResolvePath("$data/img/"), new Vector2(700, 540));
            }
        }
    }
}
