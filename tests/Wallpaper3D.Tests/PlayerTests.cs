/*
 * Drives the shared player scene with text commands and checks the console output, the layers
 * under ImgParent and the panels. All tests share one Player and store, so most begin by loading
 * Mountain Lake, and any test that changes the catalogue address or the demo panel restores it in
 * a finally block.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using GalmeVex;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The jobs through the scene that the player builds, as the app and the user drive them.
/// </summary>
public class PlayerTests : IClassFixture<SceneFixture>
{
    /// <summary>
    /// A wallpaper id followed by _1080_1920; Lake is Mountain Lake, which has three layers.
    /// </summary>
    private const string LoadLake = "send LoadWallPaper " + SceneFixture.Lake + "_1080_1920";

    private const string LoadForest = "send LoadWallPaper a7b3c9d1-2e4f-4a6b-8c0d-9e1f2a3b4c5d_1080_1920";

    private readonly SceneFixture scene;
    private readonly Transform layers;

    public PlayerTests(SceneFixture scene)
    {
        this.scene = scene;
        // The loaded layers are its children, one per detail.
        layers = scene.Player.LoadManager.ImgParent;
    }

    [Fact]
    public void CatalogueArrivesAtStartAndAFailedPullIsReported()
    {
        Assert.Contains("Android: u3dInitLoaded()", scene.StartOutput);
        Wallpaper3DData lake = AppConfigManager.CurWallpaper3DData[SceneFixture.Lake];
        Assert.Equal("Mountain Lake", lake.name);
        Assert.Equal(new[] { "0", "1", "2" }, lake.details.Select(detail => detail.orderIndex.ToString()));
        Assert.Equal("0.4", lake.details[1].pixelX);

        string url = AppConfigManager.UrlPullPaperList;
        // Nothing listens on a fresh free port, so the next pull of the list fails; the up-arrow
        // key is expected to start that pull.
        AppConfigManager.UrlPullPaperList = $"http://127.0.0.1:{SceneFixture.FreePort()}/getCategoryImage.do";
        try
        {
            Assert.Contains("Android: pullWallpaperFail()", scene.Run("key UpArrow"));
        }
        finally
        {
            AppConfigManager.UrlPullPaperList = url;
        }
    }

    [Fact]
    public void LoadWallPaperMakesALayerPerDetailAndReportsProgress()
    {
        string output = scene.Run(LoadLake);

        Assert.Equal(3, layers.childCount);
        // The highest orderIndex comes first, so child 0 is the layer at the back.
        Assert.Equal(new[] { "2", "1", "0" }, Enumerable.Range(0, 3).Select(i => layers.GetChild(i).name));
        for (int i = 0; i < 3; i++)
        {
            Vector2 size = layers.GetChild(i).GetComponent<RectTransform>().sizeDelta;
            // 1580 is 1080 + 2 × 250 and 2320 is 1920 + 2 × 200, using the full offsets of the
            // tilt test.
            Assert.Equal(1580, size.x);
            Assert.True(size.y >= 2320);
            // 18 is the width of the store's layer images; the covers are 9 wide.
            Assert.Equal(18, layers.GetChild(i).GetComponent<RawImage>().texture.width);
        }

        // One report per finished layer of three, truncated: 1/3 gives 33 and 2/3 gives 66.
        Assert.Equal(new[] { "33", "66", "100" },
            Regex.Matches(output, @"setWallpaperLoadProgress\((\d+)\)").Select(match => match.Groups[1].Value));
        Assert.Equal("100%", scene.Player.PanelDEMO.LoadingPanel.transform.Find("Text").GetComponent<Text>().text);
        Assert.Contains("GetWallPaperLoadProgress returned 100", scene.Run("send GetWallPaperLoadProgress"));
        Assert.False(scene.Player.LoadManager.LoadingPanel.activeSelf);
        Assert.False(scene.Player.PanelDEMO.gameObject.activeSelf);
    }

    [Fact]
    public void LoadWallPaperRefusesAMalformedArgumentOrUnknownIdAndReportsAMissingLayer()
    {
        // Loading Lake first lets the refused loads below show that its three layers stay in
        // place.
        scene.Run(LoadLake);

        // An argument without the _1080_1920 form starts no load: no progress and no loading
        // panel.
        string output = scene.Run("send LoadWallPaper nonsense");
        Assert.DoesNotContain("setWallpaperLoadProgress", output);
        Assert.Equal(3, layers.childCount);
        Assert.False(scene.Player.LoadManager.LoadingPanel.activeSelf);

        Assert.DoesNotContain("Error", scene.Run("send LoadWallPaper unknown_1080_1920"));
        Assert.False(scene.Player.LoadManager.LoadingPanel.activeSelf);

        // The fixture deleted broken's 2.png, so its last layer fails; the next good load still
        // reaches 100.
        Assert.Contains("Android: loadWallpaperFail()", scene.Run("send LoadWallPaper broken_1080_1920"));
        Assert.Contains("setWallpaperLoadProgress(100)", scene.Run(LoadLake));
    }

    [Fact]
    public void TiltMovesTheLayersTowardTheirOffsetsUnlessPaused()
    {
        scene.Run(LoadLake);
        scene.Run("tilt 0 0");
        scene.Run("tilt 0.6 0.6");

        // One frame eases 10 * FrameTime of the way; the back layer has the full offsets 250 and 200,
        // the middle one (orderIndex 1, offsetflag "1") pixelX 0.4 and pixelY 0.2 of them.
        float step = 10 * Player.FrameTime;
        Vector3 back = layers.GetChild(0).localPosition;
        Vector3 middle = layers.GetChild(1).localPosition;
        Assert.Equal(0.6f * 250 * step, back.x, 3);
        Assert.Equal(0.6f * 200 * step, back.y, 3);
        Assert.Equal(0.6f * 100 * step, middle.x, 3);
        Assert.Equal(0.6f * 40 * step, middle.y, 3);

        scene.Run("send PauseGravitySensor true");
        scene.Run("tilt -0.6 -0.6");
        Assert.Equal(middle, layers.GetChild(1).localPosition);

        scene.Run("send PauseGravitySensor false");
        // Once resumed, the pending -0.6 tilt pulls the middle layer back toward negative x.
        Assert.True(layers.GetChild(1).localPosition.x < middle.x);

        // Forest Path's custom offsets belong to its layers 0 (pixelX 0.6) and 2, not to the children
        // at those indexes: layer 3, at the back, keeps the full default 250.
        scene.Run(LoadForest);
        scene.Run("tilt 0 0");
        // The wait lets Forest's layers settle at rest before the measured tilt.
        scene.Run("wait 2");
        scene.Run("tilt 0.6 0.6");
        Assert.Equal(0.6f * 250 * step, layers.Find("3").localPosition.x, 3);
        // 150 is 0.6 × 250; Find looks layers up by name, and each name is its orderIndex.
        Assert.Equal(0.6f * 150 * step, layers.Find("0").localPosition.x, 3);
    }

    [Fact]
    public void UnloadAndBackRemoveTheLayersAndBringTheDemoPanelBack()
    {
        // Both commands must leave no layers and show the demo panel again, each starting from a
        // fresh Lake load.
        foreach (string command in new[] { "send UnloadWallPaper", "click BtnBack" })
        {
            scene.Run(LoadLake);
            Assert.Equal(3, layers.childCount);

            scene.Run(command);
            Assert.Equal(0, layers.childCount);
            Assert.True(scene.Player.PanelDEMO.gameObject.activeSelf);
        }
    }

    [Fact]
    public void DemoPanelPagesThroughTheCatalogueAndLoadsTheClickedWallpaper()
    {
        Transform buttons = scene.Player.PanelDEMO.ParentBtnWallPaperSelect;
        scene.Run("click BtnBack");
        // Back shows the demo panel; Refresh fills it with one button per catalogue entry,
        // "broken" included.
        scene.Run("click BtnRefresh");
        Assert.Equal(4, buttons.childCount);
        Transform lake = buttons.Find(SceneFixture.Lake);
        Assert.Equal("Mountain Lake", lake.Find("Text").GetComponent<Text>().text);
        Assert.Equal(9, lake.GetComponent<Image>().sprite.texture.width);

        string store = Directory.CreateTempSubdirectory().FullName;
        // Seventeen copies named w00 to w16; D2 keeps the ordinal folder order equal to the
        // numeric one, so pages of 15 leave w15 and w16 for page two.
        for (int i = 0; i < 17; i++)
        {
            SceneFixture.CopyWallpaper(Path.Combine(SceneFixture.Wallpapers, SceneFixture.Lake),
                Path.Combine(store, "w" + i.ToString("D2")));
        }

        string url = AppConfigManager.UrlPullPaperList;
        AppConfigManager.UrlPullPaperList = SceneFixture.StartServer(store);
        try
        {
            scene.Run("click BtnRefresh");
            Assert.Equal(15, buttons.childCount);
            scene.Run("click BtnNextPage");
            scene.Run("click BtnNextPage");
            Assert.Equal(new[] { "w15", "w16" }, Enumerable.Range(0, buttons.childCount).Select(i => buttons.GetChild(i).name));
            scene.Run("click BtnRefresh");
            Assert.Equal(15, buttons.childCount);
            scene.Run("click BtnNextPage");
            Assert.Equal(new[] { "w15", "w16" }, Enumerable.Range(0, buttons.childCount).Select(i => buttons.GetChild(i).name));
            // BtnLastPage steps back from page two to the first page.
            scene.Run("click BtnLastPage");
            Assert.Equal(15, buttons.childCount);
            Assert.Equal("w00", buttons.GetChild(0).name);

            // The click selects and loads w03, a copy of Lake, so three layers appear.
            scene.Run("click w03");
            Assert.Equal("w03", AppConfigManager.CurSelectWallPaperID);
            Assert.Equal(3, layers.childCount);
            Assert.False(scene.Player.PanelDEMO.gameObject.activeSelf);
        }
        finally
        {
            AppConfigManager.UrlPullPaperList = url;
            scene.Run("click BtnBack");
            scene.Run("click BtnRefresh");
        }
    }

    [Fact]
    public void SpinnerTurns40DegreesASecondAndIsUprightEachTimeItIsShown()
    {
        GameObject panel = scene.Player.LoadManager.LoadingPanel;
        panel.SetActive(false);
        panel.SetActive(true);
        for (int i = 0; i < 4; i++)
        {
            FrameLoop.Tick(0.25f);
        }

        // Four ticks of 0.25 s make one second, a 40-degree turn about z; only z and w are
        // compared, since x and y stay zero for such a turn.
        Quaternion turned = Quaternion.AngleAxis(-40, Vector3.forward);
        Assert.Equal(turned.z, scene.Player.Spinner.localRotation.z, 4);
        Assert.Equal(turned.w, scene.Player.Spinner.localRotation.w, 4);

        panel.SetActive(false);
        panel.SetActive(true);
        Assert.Equal(Quaternion.identity, scene.Player.Spinner.rotation);
        panel.SetActive(false);
    }

    [Fact]
    public void DebugLogIsSilentOutsideDebugMode()
    {
        AppConfigManager.IsDebugMode = false;
        try
        {
            // Init reads IsDebugMode, so it is called again after the flag changes, and after that
            // the log must write nothing.
            Assert.Equal("", SceneFixture.Capture(() =>
            {
                AppConfigManager.Init();
                Debug.Log("hidden");
            }));
        }
        finally
        {
            AppConfigManager.IsDebugMode = true;
            AppConfigManager.Init();
        }
    }
}
