/*
 * On start, writes the current screen resolution into this object's UI Text.
 */
using UnityEngine;

public class ShowScreenSize : MonoBehaviour
{
    void Start()
    {
        // 1080 by 1920 shows as "1080x1920".
        this.GetComponent<UnityEngine.UI.Text>().text = Screen.width.ToString() + "x" + Screen.height.ToString();
    }
}
