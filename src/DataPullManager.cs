/*
 * A component whose Start and refresh callback have empty bodies.
 */
using GalmeVex;
using LitJson;
using UnityEngine;
using UnityEngine.Networking;

public class DataPullManager : MonoBehaviour
{
    void Start()
    {
    }

    private void RefreshPaperListCallBack()
    {
    }
}
