/*
 * Defines a ScriptableObject asset, creatable from the Unity Create menu, that stores one
 * wallpaper theme's status: its ID, theme name, picture count and original picture positions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class WallPaperConfig : ScriptableObject
{
    [SerializeField]
    public WallPaperStatus WallPaperStatusList;
}

[Serializable]
public class WallPaperStatus
{
    public int ID;
    public string ThemeName;
    public int TotalPicNum;
    public List<Vector3> ListPicOriPos = new List<Vector3>();

    public WallPaperStatus() { }

    public WallPaperStatus(int id, string themeName, int totalPicNum, List<Vector3> listPicOriPos)
    {
        this.ID = id;
        this.ThemeName = themeName;
        this.TotalPicNum = totalPicNum;
        this.ListPicOriPos = listPicOriPos;
    }
}
