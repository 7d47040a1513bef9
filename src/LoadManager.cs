/*
 * Loads a wallpaper's image layers and reports progress. Start listens for LoadWallPaper messages
 * and pulls the catalogue into AppConfigManager.CurWallpaper3DData. A load, accepted only in
 * Ready, stops the tilt motion, discards previous images and textures, creates one RawImage per
 * detail named by its orderIndex and requests every detail texture; DownloadTextureCallBack fills
 * and sizes the images, reports progress to the UI and Android, and after the last answer orders
 * the layers and starts the tilt motion. curWallPaperLoadingState keeps a second load out until
 * every request of the previous one has answered.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GalmeVex;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// 壁纸加载管理器
/// </summary>
public class LoadManager : MonoBehaviour
{
    /// <summary>
    /// 图片父节点
    /// </summary>
    public Transform ImgParent;

    /// <summary>
    /// 加载界面
    /// </summary>
    public GameObject LoadingPanel;

    /// <summary>
    /// 需要加载的图片数量
    /// </summary>
    private int imgCount;

    /// <summary>
    /// 返回按钮
    /// </summary>
    public Button BtnBack;

    /// <summary>
    /// 图片集
    /// </summary>
    private readonly Dictionary<int, GameObject> DicImage = new Dictionary<int, GameObject>();

    /// <summary>
    /// 计时清单
    /// </summary>
    private readonly Dictionary<int, float> DicStartTime = new Dictionary<int, float>();

    /// <summary>
    /// 图片资源字典
    /// </summary>
    private readonly Dictionary<int, Texture2D> DicPicTex = new Dictionary<int, Texture2D>();

    /// <summary>
    /// 当前壁纸加载状态
    /// </summary>
    private WallPaperLoadingState curWallPaperLoadingState = WallPaperLoadingState.Ready;

    /// <summary>
    /// 壁纸加载状态
    /// </summary>
    public enum WallPaperLoadingState
    {
        /// <summary>
        /// 准备就绪
        /// </summary>
        Ready = 0,

        /// <summary>
        /// 加载中
        /// </summary>
        Loading = 1,

        /// <summary>
        /// 加载失败
        /// </summary>
        Failed = 2,

        /// <summary>
        /// 加载成功
        /// </summary>
        Success = 3
    }

    void Start()
    {
        Messenger.AddListener<string>(EventLogic.LoadWallPaper, LoadWallPaper);
        BtnBack.onClick.AddListener(BtnBackClick);

        // The catalogue request goes out at start-up; LoadWallPaper turns ids away until its
        // callback has filled the catalogue.
        PullWallPaperList();
    }

    /// <summary>
    /// 拉取壁纸列表
    /// </summary>
    public void PullWallPaperList()
    {
        UnityWebRequestManager.Get(AppConfigManager.UrlPullPaperList, PullPaperListCallBack);
    }

    /// <summary>
    /// 加载壁纸
    /// </summary>
    public void LoadWallPaper(string param)
    {
        // A load is ignored unless the previous one has ended, failed loads included, because
        // imgCount is shared between them.
        if (curWallPaperLoadingState != WallPaperLoadingState.Ready)
        {
            return;
        }

        string id;
        int screenWidth;
        int screenHeight;
        // A malformed parameter is refused before anything changes, so the state stays Ready.
        try
        {
            // The parameter is id_width_height: "abc_1080_1920" gives id "abc", width 1080 and
            // height 1920; fewer than three parts or a non-number throws and lands in the catch.
            string[] paralist = param.Split('_');
            id = paralist[0];
            screenWidth = Int32.Parse(paralist[1]);
            screenHeight = Int32.Parse(paralist[2]);
        }
        catch (Exception)
        {
            Debug.LogError("方法LoadWallPaper参数解析失败");
            return;
        }

        curWallPaperLoadingState = WallPaperLoadingState.Loading;

        SetLoadPanelValue(0);
        LoadingPanel.SetActive(true);

        // The false message stops the tilt motion before the old images and textures are destroyed
        // below.
        Messenger.Broadcast(EventLogic.StartGravitySensor, false);


        AppConfigManager.ScreenWidth = screenWidth;
        AppConfigManager.ScreenHeight = screenHeight;

        // Textures are destroyed explicitly, because destroying the GameObjects that display them
        // does not free texture assets.
        foreach (KeyValuePair<int, Texture2D> kv in DicPicTex)
        {
            Destroy(kv.Value);
        }

        DicPicTex.Clear();

        foreach (KeyValuePair<int, GameObject> kv in DicImage)
        {
            Destroy(kv.Value);
        }

        DicImage.Clear();

        AppConfigManager.WallPaperLoadProgress = 0;

        // A catalogue without this id, empty or not pulled yet, ends the load with the loader Ready
        // again.
        if (AppConfigManager.CurWallpaper3DData == null || !AppConfigManager.CurWallpaper3DData.ContainsKey(id))
        {
            curWallPaperLoadingState = WallPaperLoadingState.Ready;
            LoadingPanel.SetActive(false);
            return;
        }

        foreach (var data in AppConfigManager.CurWallpaper3DData[id].details)
        {
            // Images are created up front so each texture callback can find its target by
            // orderIndex; a duplicate orderIndex makes Add throw partway through.
            GameObject rawImg = Instantiate(Resources.Load("Prefabs/PrefabRawImage"), ImgParent) as GameObject;
            rawImg.name = data.orderIndex.ToString();
            DicImage.Add(data.orderIndex, rawImg);
        }

        DicStartTime.Clear();

        // Set before any request goes out, because DownloadTextureCallBack and
        // GarvitySensorManager read the current id through this field.
        AppConfigManager.CurSelectWallPaperID = id;


        // imgCount counts outstanding requests: it starts at the detail count and each callback
        // lowers it by one.
        imgCount = AppConfigManager.CurWallpaper3DData[id].details.Count;


        foreach (var data in AppConfigManager.CurWallpaper3DData[id].details)
        {
            // Each request carries its orderIndex, which comes back in args.objs[1] to pick the
            // matching image.
            UnityWebRequestManager.GetTexture(
                AppConfigManager.CurWallpaper3DData[id].domain + data.detailUrl,
                data.orderIndex, DownloadTextureCallBack);
        }
    }

    /// <summary>
    /// 卸载壁纸
    /// </summary>
    public void UnloadWallPaper()
    {
        // Unloading is just the false message to GarvitySensorManager, which destroys the layers
        // it collected at start.
        Messenger.Broadcast(EventLogic.StartGravitySensor, false);
    }

    /// <summary>
    /// 获取壁纸加载进度
    /// </summary>
    public int GetWallPaperLoadProgress()
    {
        return AppConfigManager.WallPaperLoadProgress;
    }

    /// <summary>
    /// 暂停陀螺仪
    /// </summary>
    public void PauseGravitySensor(string isPause)
    {
        Messenger.Broadcast(EventLogic.PauseGravitySensor, isPause);
    }

    /// <summary>
    /// 拉取壁纸列表请求
    /// </summary>
    private void PullPaperListCallBack(UnityWebRequest.Result result, string json)
    {
        if (result != UnityWebRequest.Result.Success)
        {
            UnityToAndroidMessageCentre.CallAndroidPullWallPaperListFail("");
            Debug.LogError("PullWallPaperListFail");
            return;
        }

        try
        {
            WebData wallPaperData = JsonIO.LoadJsonToObj<WebData>(json, JsonIO.JsonAnalysisType.LitJson);
            Debug.Log(wallPaperData.returnObj.list.Count);

            // The catalogue is cleared before refilling, so entries gone from the server
            // disappear; a duplicate id makes Add throw, the catch reports failure and the
            // catalogue keeps only the entries before it.
            AppConfigManager.CurWallpaper3DData.Clear();
            for (int i = 0; i < wallPaperData.returnObj.list.Count; i++)
            {
                AppConfigManager.CurWallpaper3DData.Add(wallPaperData.returnObj.list[i].id,
                    wallPaperData.returnObj.list[i]);
            }

            // Android learns the catalogue is ready only after every entry has been added.
            UnityToAndroidMessageCentre.CallAndroidInitComplete("");
        }
        catch (System.Exception e)
        {
            UnityToAndroidMessageCentre.CallAndroidPullWallPaperListFail("");
            Debug.LogError(e.Message);
        }
    }

    /// <summary>
    /// 返回按钮点击
    /// </summary>
    private void BtnBackClick()
    {
        Messenger.Broadcast(EventLogic.StartGravitySensor, false);
    }

    /// <summary>
    /// Stores the cover's height-to-width ratio, e.g. 1920 by 1080 gives about 1.78, which
    /// DownloadTextureCallBack uses to size the layers; a null texture leaves the old ratio.
    /// </summary>
    private void DownloadCoverCallBack(Texture2D tex, string id)
    {
        if (tex)
        {
            AppConfigManager.lengthWidthRatio = (float)tex.height / tex.width;
            Debug.Log("当前壁纸长宽比为:" + AppConfigManager.lengthWidthRatio);
        }
    }

    /// <summary>
    /// 加载壁纸图片请求回调
    /// </summary>
    private void DownloadTextureCallBack(UnityWebRequestArgs args)
    {
        // Every callback counts down, even stale ones, so the state returns to Ready once all
        // outstanding requests have answered; a stale texture is destroyed, as nothing keeps it.
        imgCount--;
        if (curWallPaperLoadingState != WallPaperLoadingState.Loading)
        {
            if (args.result == UnityWebRequest.Result.Success)
            {
                Destroy((Texture2D)args.objs[0]);
            }

            if (imgCount <= 0)
            {
                curWallPaperLoadingState = WallPaperLoadingState.Ready;
            }

            return;
        }

        // A failed image makes the whole load Failed; later callbacks then take the stale branch
        // above, destroy their textures and set Ready once the last one answers.
        if (args.result != UnityWebRequest.Result.Success)
        {
            curWallPaperLoadingState = WallPaperLoadingState.Failed;
            UnityToAndroidMessageCentre.CallAndroidDownloadWallPaperFail("");
            Debug.LogError("DownloadWallPaperFail");

            // When the failed request was the last outstanding one, Ready is set here because no
            // further callback will come.
            if (imgCount <= 0)
            {
                curWallPaperLoadingState = WallPaperLoadingState.Ready;
            }

            return;
        }

        Texture2D texture = (Texture2D)args.objs[0];
        int id = (int)args.objs[1];
        if (texture)
        {
            foreach (var kv in DicImage)
            {
                if (kv.Key == id)
                {
                    kv.Value.GetComponent<RawImage>().texture = texture;
                    // Width is the screen width plus 500 and height follows the ratio but is at
                    // least the screen height plus 400: on 1080 by 1920 with ratio 2.0 the size is
                    // 1580 by 3160, while ratio 1.0 gives 1580 by 1580, raised to 2320.
                    float width = AppConfigManager.ScreenWidth + 500;

                    /*
                     * 修改RawImage的长宽比与截图大小一致
                     */
                    float height = width * AppConfigManager.lengthWidthRatio;
                    if (height < AppConfigManager.ScreenHeight + 400)
                    {
                        height = AppConfigManager.ScreenHeight + 400;
                    }

                    kv.Value.GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);
                    Debug.Log(kv.Value.transform.position + " " +
                              kv.Value.GetComponent<RectTransform>().sizeDelta);
                }
            }

            // Kept for CorSaveWallPaper and for destruction at the next load; a null texture is
            // not stored.
            DicPicTex.Add(id, texture);
        }


        int numPic = AppConfigManager.CurWallpaper3DData[AppConfigManager.CurSelectWallPaperID].details.Count;

        // Progress is the answered share truncated to a whole percent: with 4 details and imgCount
        // 1 it is (4 - 1) / 4 * 100 = 75.
        int progress = (int)(((float)(numPic - imgCount) / numPic) * 100.0f);
        AppConfigManager.WallPaperLoadProgress = progress;
        SetLoadPanelValue(progress);

        // An exception from the Android call does not stop the UI broadcast and the completion
        // step below.
        try
        {
            SendLoadingProgressToAndroid();
        }
        catch (Exception e)
        {
            Debug.LogError(e.Message);
        }

        Messenger.Broadcast(EventUIUpdate.UpdateLoadWallPaperProgress, progress);

        if (imgCount <= 0)
        {
            curWallPaperLoadingState = WallPaperLoadingState.Success;
            foreach (var kv in DicImage)
            {
                // A higher orderIndex goes further back: with three layers, indexes 0, 1 and 2
                // become siblings 2, 1 and 0, and UI draws later siblings on top, so orderIndex 0
                // is frontmost; indexes beyond Count - 1 all clamp to 0.
                int siblingIndex = DicImage.Count - 1 - kv.Key < 0 ? 0 : DicImage.Count - 1 - kv.Key;
                kv.Value.transform.SetSiblingIndex(siblingIndex);
            }

            Messenger.Broadcast(EventLogic.StartGravitySensor, true);

            LoadingPanel.SetActive(false);
            // Success is only passed through; the loader ends in Ready so the next LoadWallPaper
            // is accepted.
            curWallPaperLoadingState = WallPaperLoadingState.Ready;
        }
    }

    /// <summary>
    /// 发送获得壁纸进度到android
    /// </summary>
    private void SendLoadingProgressToAndroid()
    {
        UnityToAndroidMessageCentre.CallAndroidSetWallpaperLoadProgress(AppConfigManager.WallPaperLoadProgress
            .ToString());
    }

    /// <summary>
    /// 设置加载预制体文本显示内容
    /// </summary>
    private void SetLoadPanelValue(int value)
    {
        LoadingPanel.transform.Find("Text").GetComponent<Text>().text = value.ToString();
    }

    /// <summary>
    /// Writes each kept texture to WallPaperSavePath/id/orderIndex with the extension of its detail
    /// URL, one texture per frame.
    /// </summary>
    private IEnumerator CorSaveWallPaper()
    {
        FileTool.CreatPath(AppConfigManager.WallPaperSavePath + AppConfigManager.CurSelectWallPaperID);
        foreach (KeyValuePair<int, Texture2D> texture in DicPicTex)
        {
            yield return null;
            foreach (var data in AppConfigManager.CurWallpaper3DData[AppConfigManager.CurSelectWallPaperID].details)
            {
                if (data.orderIndex == texture.Key)
                {
                    // The extension is the text after the last '.', so a URL with no dot yields
                    // the whole URL; that, like any extension other than png or jpg in any case,
                    // writes no file.
                    string extension = data.detailUrl.Substring(data.detailUrl.LastIndexOf('.') + 1);
                    Debug.Log(extension);
                    byte[] bytes;
                    switch (extension.ToLower())
                    {
                        case "png":
                            bytes = texture.Value.EncodeToPNG();
                            FileUtils.CreateFile(
                                AppConfigManager.WallPaperSavePath + AppConfigManager.CurSelectWallPaperID + "/" +
                                data.orderIndex + ".png", bytes);
                            break;
                        case "jpg":
                            bytes = texture.Value.EncodeToJPG();
                            FileUtils.CreateFile(
                                AppConfigManager.WallPaperSavePath + AppConfigManager.CurSelectWallPaperID + "/" +
                                data.orderIndex + ".jpg", bytes);
                            break;
                    }

                    break;
                }
            }
        }
    }

    private IEnumerator CorLoadWallPaper(string id)
    {
        string path = Application.persistentDataPath + "/" + id + ".wallpaper";
        // CRC 0 skips the check, and reading starts at byte 13, past a prefix the size that
        // OffsetEncyptStream writes ahead of a single Write.
        AssetBundleCreateRequest abCreateReq = AssetBundle.LoadFromFileAsync(path, 0, 13);
        yield return abCreateReq;

        AssetBundleRequest loadReq = abCreateReq.assetBundle.LoadAssetAsync<GameObject>(id);
        yield return loadReq;
        GameObject obj = Instantiate(loadReq.asset as GameObject, transform);
        // Unload(false) frees the bundle but keeps the instantiated object and the assets it uses.
        abCreateReq.assetBundle.Unload(false);
        obj.transform.SetParent(transform);
    }

    /// <summary>
    /// Keyboard shortcuts for testing: Up pulls the catalogue again, and Down loads a fixed id at
    /// the current screen size.
    /// </summary>
    private void Update()
    {
        /*
         * demo
         */
        if (Input.GetKeyDown(KeyCode.UpArrow))
        {
            PullWallPaperList();
        }

        if (Input.GetKeyDown(KeyCode.DownArrow))
        {
            LoadWallPaper("fd39bed9-fa3e-42cf-b5b5-c71631c92f0c_" + AppConfigManager.ScreenWidth + "_" +
                          AppConfigManager.ScreenHeight);
        }
    }
}
