/*
 * Gives the wallpaper layers a tilt parallax. A true StartGravitySensor message collects
 * ImgParent's children, gives each a per-axis offset scale and records its resting position;
 * Update then eases every layer toward its resting position plus the device acceleration times
 * that scale. A false message stops the motion and destroys the layers, and a pause message
 * freezes them in place without losing state.
 */
using GalmeVex;
using UnityEngine;

/// <summary>
/// 重力感应管理器
/// </summary>
public class GarvitySensorManager : MonoBehaviour
{
    public Transform[] HierarchyImages;
    public Transform ImgParent;

    /// <summary>
    /// 是否开启重力感应
    /// </summary>
    private bool isStartGravitySensor = false;

    /// <summary>
    /// Resting localPosition per layer, captured when the sensor starts and used as the centre the
    /// layers move around.
    /// </summary>
    private Vector3[] oriHierarchyImagePos;

    /// <summary>
    /// 标准偏移量
    /// </summary>
    private Vector2[] standardStepOffsets;

    /// <summary>
    /// 加速度阈值
    /// </summary>
    private const float accelerationThreshold = 0.005f;

    /// <summary>
    /// 上一帧x加速度
    /// </summary>
    private float lastFrameAccelerationX = 0.0f;

    /// <summary>
    /// 上一帧y加速度
    /// </summary>
    private float lastFrameAccelerationY = 0.0f;

    /// <summary>
    /// X轴向总偏移量
    /// </summary>
    public float totalOffsetX = 300f;

    /// <summary>
    /// Y轴向总偏移量
    /// </summary>
    public float totalOffsetY = 150f;

    /// <summary>
    /// 是否暂停陀螺仪
    /// </summary>
    private bool isPauseGravitySensor = false;

    void Start()
    {
        // The Inspector defaults of totalOffsetX and totalOffsetY are replaced here by the
        // configured maxima.
        Messenger.AddListener<bool>(EventLogic.StartGravitySensor, StartGravitySensor);
        Messenger.AddListener<string>(EventLogic.PauseGravitySensor, PauseGravitySensor);
        totalOffsetX = AppConfigManager.MaxHorizontalOffset;
        totalOffsetY = AppConfigManager.MaxVerticalOffset;
    }

    /// <summary>
    /// 开启重力感应
    /// </summary>
    public void StartGravitySensor(bool isStart)
    {
        
        if (!isStart)
        {
            isStartGravitySensor = false;

            if (HierarchyImages == null)
            {
                return;
            }

            // Stopping destroys the layer objects themselves, so a later start works from whatever
            // children ImgParent holds at that time.
            for (int i = 0; i < HierarchyImages.Length; i++)
            {
                Destroy(HierarchyImages[i].gameObject);
            }

            HierarchyImages = null;
            return;
        }

        int count = ImgParent.childCount;
        HierarchyImages = new Transform[count];
        standardStepOffsets = new Vector2[count];
        for (int i = 0; i < count; i++)
        {
            HierarchyImages[i] = ImgParent.GetChild(i);

            // The default scale falls off linearly with child index: with totalOffsetX 300 and
            // three children, layers 0, 1 and 2 get 300, 200 and 100, so the first child moves
            // most.
            float xOffset = totalOffsetX - (i * (totalOffsetX / HierarchyImages.Length));
            float yOffset = totalOffsetY - (i * (totalOffsetY / HierarchyImages.Length));
            standardStepOffsets[i] = new Vector2(xOffset, yOffset);

            // Needs CurSelectWallPaperID to be a key of CurWallpaper3DData, which LoadManager sets
            // before it broadcasts the start.
            var curDetail = AppConfigManager.CurWallpaper3DData[AppConfigManager.CurSelectWallPaperID].details;
            for (int j = 0; j < curDetail.Count; j++)
            {
                // A detail overrides the default only for the layer named by its orderIndex, and only
                // when offsetflag is "1".
                if (!HierarchyImages[i].name.Equals(curDetail[j].orderIndex.ToString()) ||
                    !curDetail[j].offsetflag.Equals("1"))
                {
                    continue;
                }

                // pixelX and pixelY are fractions of the maximum, clamped to 0..max: with a
                // maximum of 300, "0.5" gives 150 and "2" gives 300.
                var offsetX = Mathf.Clamp(float.Parse(curDetail[j].pixelX) * totalOffsetX, 0, totalOffsetX);
                var offsetY = Mathf.Clamp(float.Parse(curDetail[j].pixelY) * totalOffsetY, 0, totalOffsetY);
                standardStepOffsets[i] = new Vector2(offsetX, offsetY);

                break;
            }
        }

        oriHierarchyImagePos = new Vector3[HierarchyImages.Length];
        for (int i = 0; i < HierarchyImages.Length; i++)
        {
            oriHierarchyImagePos[i] = HierarchyImages[i].localPosition;
        }

        isStartGravitySensor = true;
        isPauseGravitySensor = false;
    }

    // Update is called once per frame
    void Update()
    {
        GravitySensor();
    }

    #region 重力感应

    private void GravitySensor()
    {
        if (!isStartGravitySensor)
        {
            return;
        }

        if (isPauseGravitySensor)
        {
            return;
        }

        // Tilt changes of 0.005 or less per axis are ignored to avoid jitter; only a larger change
        // moves the target, toward which the layers ease every frame.
        if (Mathf.Abs(Input.acceleration.x - lastFrameAccelerationX) > accelerationThreshold ||
            Mathf.Abs(Input.acceleration.y - lastFrameAccelerationY) > accelerationThreshold)
        {
            lastFrameAccelerationX = Input.acceleration.x;
            lastFrameAccelerationY = Input.acceleration.y;
        }

        for (int i = 0; i < HierarchyImages.Length; i++)
        {
            // Lerp with 10 * deltaTime closes about a sixth of the remaining gap per frame at 60
            // fps; an x acceleration of 0.2 on a 300 scale targets 60 units right of the resting
            // position.
            HierarchyImages[i].localPosition = Vector3.Lerp(
                HierarchyImages[i].localPosition,
                oriHierarchyImagePos[i] + new Vector3(lastFrameAccelerationX * standardStepOffsets[i].x,
                    lastFrameAccelerationY * standardStepOffsets[i].y, 0),
                10 * Time.deltaTime);
        }
    }

    /// <summary>
    /// 暂停陀螺仪
    /// </summary>
    private void PauseGravitySensor(string isPause)
    {
        // bool.TryParse ignores case, and any other text leaves the flag false, which resumes the
        // motion.
        bool.TryParse(isPause, out isPauseGravitySensor);
    }

    #endregion
}
