/*
 * Lists the catalogue as pages of 15 select buttons. The refresh button pulls the catalogue into
 * AppConfigManager.CurWallpaper3DData and rebuilds page 0; the page buttons destroy the current
 * buttons and build another slice; each button's click sends LoadWallPaper with the id and screen
 * size and shows the loading panel. While LoadManager loads, this panel shows the progress
 * percentage; it hides itself when the tilt motion starts and reappears when it stops.
 */
using System.Collections.Generic;
using GalmeVex;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// 壁纸选择界面
/// </summary>
public class PanelDEMO : MonoBehaviour
{
    /// <summary>
    /// 上一页按钮
    /// </summary>
    public Button BtnLastPage;

    /// <summary>
    /// 刷新列表按钮
    /// </summary>
    public Button BtnRefresh;

    /// <summary>
    /// 壁纸选择按钮容器
    /// </summary>
    public Transform ParentBtnWallPaperSelect;

    /// <summary>
    /// 下一页按钮
    /// </summary>
    public Button BtnNextPage;

    /// <summary>
    /// 壁纸选择按钮对象池
    /// </summary>
    private readonly List<GameObject> ListBtnWallPaperSelect = new List<GameObject>();
    
    /// <summary>
    /// 加载界面
    /// </summary>
    public GameObject LoadingPanel;

    /// <summary>
    /// 显示在一个页面上的壁纸数量
    /// </summary>
    private const int ONEPAGEPAPERNUM = 15;

    /// <summary>
    /// 当前页码
    /// </summary>
    private int curPageNum;

    private void Start()
    {
        BtnRefresh.onClick.AddListener(BtnRefreshClick);
        BtnLastPage.onClick.AddListener(BtnLastPageClick);
        BtnNextPage.onClick.AddListener(BtnNextPageClick);
        Messenger.AddListener<bool>(EventLogic.StartGravitySensor, StartGravitySensorCallBack);
        Messenger.AddListener<int>(EventUIUpdate.UpdateLoadWallPaperProgress, UpdateLoadWallPaperProgress);
    }

    /// <summary>
    /// 点击上一页按钮
    /// </summary>
    private void BtnLastPageClick()
    {
        // Page numbers start at 0, so the previous-page button does nothing on the first page.
        if (curPageNum <= 0)
        {
            return;
        }

        curPageNum--;

        LoadNewPage();
    }


    private void BtnNextPageClick()
    {
        // Moves on only if entries exist beyond the current page: with 30 entries page 1 ends at
        // entry 30 and stays, while with 31 page 2 shows one button.
        if (AppConfigManager.CurWallpaper3DData.Count <= (curPageNum + 1) * ONEPAGEPAPERNUM)
        {
            return;
        }

        curPageNum++;
        LoadNewPage();
    }

    /// <summary>
    /// 加载新页面
    /// </summary>
    private void LoadNewPage()
    {
        for (int i = 0; i < ListBtnWallPaperSelect.Count; i++)
        {
            Destroy(ListBtnWallPaperSelect[i]);
        }

        ListBtnWallPaperSelect.Clear();

        int count = 0;

        // Entries are walked in the dictionary's enumeration order; on page 1, entries 1 to 15 are
        // skipped and 16 to 30 become buttons.
        int targetNum = curPageNum * ONEPAGEPAPERNUM;
        foreach (KeyValuePair<string, Wallpaper3DData> curWallpaper3DData in AppConfigManager.CurWallpaper3DData)
        {
            count++;

            if (count <= targetNum)
            {
                continue;
            }

            if (count > ONEPAGEPAPERNUM * (curPageNum + 1))
            {
                break;
            }

            GameObject btn = Instantiate(Resources.Load<GameObject>("Prefabs/BtnWallPaperSelect"), ParentBtnWallPaperSelect);
            btn.name = curWallpaper3DData.Key;
            btn.GetComponent<BtnWallPaperSelect>().SetInfo(curWallpaper3DData.Key, curWallpaper3DData.Value.name);
            btn.GetComponent<BtnWallPaperSelect>().OnClick += BtnWallPaperSelectCallBack;
            ListBtnWallPaperSelect.Add(btn);
        }

        foreach (KeyValuePair<string, Wallpaper3DData> curWallpaper3DData in AppConfigManager.CurWallpaper3DData)
        {
            // Covers are requested for every catalogue entry, not just this page;
            // DownloadTextureCallBack applies only those whose id matches a button now listed.
            UnityWebRequestManager.GetTexture(curWallpaper3DData.Value.domain + curWallpaper3DData.Value.coverUrl,
                curWallpaper3DData.Key, DownloadTextureCallBack);
        }
    }

    /// <summary>
    /// 刷新壁纸列表
    /// </summary>
    private void BtnRefreshClick()
    {
        UnityWebRequestManager.Get(AppConfigManager.UrlPullPaperList, PullPaperListCallBack);
    }

    /// <summary>
    /// 拉取壁纸列表请求处理
    /// </summary>
    private void PullPaperListCallBack(UnityWebRequest.Result result, string json)
    {
        if (result != UnityWebRequest.Result.Success)
        {
            Debug.LogError("PullPaperListCallBack Failed");
            return;
        }

        try
        {
            WebData wallPaperData = JsonIO.LoadJsonToObj<WebData>(json, JsonIO.JsonAnalysisType.LitJson);
            Debug.Log(wallPaperData.returnObj.list.Count);

            // The same catalogue rebuild as in LoadManager, but failures are only logged here; a
            // duplicate id throws into the catch with the catalogue partly filled and the old
            // buttons still shown.
            AppConfigManager.CurWallpaper3DData.Clear();
            for (int i = 0; i < wallPaperData.returnObj.list.Count; i++)
            {
                AppConfigManager.CurWallpaper3DData.Add(wallPaperData.returnObj.list[i].id,
                    wallPaperData.returnObj.list[i]);
            }

            for (int i = 0; i < ListBtnWallPaperSelect.Count; i++)
            {
                Destroy(ListBtnWallPaperSelect[i]);
            }

            ListBtnWallPaperSelect.Clear();
            // The list is rebuilt from the first page.
            curPageNum = 0;
            int count = 0;
            foreach (KeyValuePair<string, Wallpaper3DData> curWallpaper3DData in AppConfigManager.CurWallpaper3DData)
            {
                // The pre-increment makes the 16th entry break the loop, so at most 15 buttons are
                // made, and only their covers are requested.
                if (++count > ONEPAGEPAPERNUM)
                {
                    break;
                }

                GameObject btn = Instantiate(Resources.Load<GameObject>("Prefabs/BtnWallPaperSelect"),
                    ParentBtnWallPaperSelect);
                btn.name = curWallpaper3DData.Key;
                btn.GetComponent<BtnWallPaperSelect>().SetInfo(curWallpaper3DData.Key, curWallpaper3DData.Value.name);
                btn.GetComponent<BtnWallPaperSelect>().OnClick += BtnWallPaperSelectCallBack;
                ListBtnWallPaperSelect.Add(btn);
                UnityWebRequestManager.GetTexture(curWallpaper3DData.Value.domain + curWallpaper3DData.Value.coverUrl,
                    curWallpaper3DData.Key, DownloadTextureCallBack);
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError(e.Message);
        }
    }

    /// <summary>
    /// 选择壁纸按钮点击
    /// </summary>
    private void BtnWallPaperSelectCallBack(string wallPaperID)
    {
        // Buttons are disabled so no second load or page change starts while this one runs;
        // StartGravitySensorCallBack enables them again.
        EnableAllBtn(false);
        UpdateLoadWallPaperProgress(0);
        LoadingPanel.SetActive(true);
        // LoadManager.LoadWallPaper splits this on '_' into id, width and height.
        Messenger.Broadcast(EventLogic.LoadWallPaper,
            $"{wallPaperID}_{AppConfigManager.ScreenWidth}_{AppConfigManager.ScreenHeight}");
    }

    /// <summary>
    /// 点击按钮加载封面图回调
    /// </summary>
    private void DownloadTextureCallBack(UnityWebRequestArgs args)
    {
        if (args.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError("壁纸封面下载失败");
            return;
        }

        Texture2D tex = (Texture2D)args.objs[0];
        // objs[1] is the id given with the request; button names were set to ids, so matching on
        // the name finds the button.
        string id = (string)args.objs[1];
        foreach (GameObject go in ListBtnWallPaperSelect)
        {
            if (go.name.Equals(id))
            {
                // The sprite spans the whole texture, with its pivot at the bottom-left corner.
                Sprite sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.zero);
                go.GetComponent<Image>().sprite = sprite;
            }
        }
    }

    /// <summary>
    /// 开启重力感应事件回调
    /// </summary>
    private void StartGravitySensorCallBack(bool isStart)
    {
        // The panel is shown exactly while the tilt motion is off, and the false message that
        // LoadWallPaper sends at the start of every load also re-enables the buttons and hides
        // this LoadingPanel.
        gameObject.SetActive(!isStart);
        EnableAllBtn(!isStart);
        LoadingPanel.SetActive(false);
    }

    private void UpdateLoadWallPaperProgress(int progress)
    {
        LoadingPanel.transform.Find("Text").GetComponent<Text>().text = progress + "%";
    }

    private void EnableAllBtn(bool enable)
    {
        // Setting enabled on a Button component stops it taking clicks without hiding it.
        BtnRefresh.enabled = enable;
        BtnLastPage.enabled = enable;
        BtnNextPage.enabled = enable;
        foreach (GameObject go in ListBtnWallPaperSelect)
        {
            go.GetComponent<Button>().enabled = enable;
        }
    }
}
