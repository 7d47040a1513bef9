using UnityEngine;

public class ShowScreenSize : MonoBehaviour
{
    void Start()
    {
        // Width and height are joined with no separator, so 1080 by 1920 shows as "10801920".
        this.GetComponent<UnityEngine.UI.Text>().text = Screen.width.ToString() + Screen.height.ToString();
    }
}
