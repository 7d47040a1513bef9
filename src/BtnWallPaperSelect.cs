/*
 * A selectable list entry: SetInfo stores a wallpaper id and writes the display name into the
 * child named Text, and a click raises OnClick with that id.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 壁纸选择按钮脚本
/// </summary>
[RequireComponent(typeof(Button))]
public class BtnWallPaperSelect : MonoBehaviour
{
    private Button btn;

    /// <summary>
    /// 壁纸id
    /// </summary>
    private string id;

    /// <summary>
    /// 点击事件，提供点击后的壁纸id
    /// </summary>
    public event UnityEngine.Events.UnityAction<string> OnClick;

    private void Start()
    {
        btn = GetComponent<Button>();
        btn.onClick.AddListener(OnBtnClick);
    }

    private void OnBtnClick()
    {
        // SetInfo may run before Start, as it never touches btn; a click before SetInfo, or with
        // no subscriber, only logs an error.
        if (OnClick == null || id == null)
        {
            Debug.LogError("按钮点击事件未注册或按钮id未注册");
            return;
        }

        OnClick(id);
    }

    /// <summary>
    /// 设置按钮样式，modify
    /// </summary>
    public void SetInfo(string index, string name)
    {
        id = index;
        transform.Find("Text").GetComponent<Text>().text = name;
    }
}
