/*
 * Defines the shapes of the wallpaper list reply: a top-level record with code, message, URL and
 * data, where data nests a list of 3D wallpaper entries, each with cover, author and source fields
 * and a list of detail images.
 */
using System.Collections.Generic;

public class WebDataRec
{
    public string code;
    public string msg;
    public string url;
    public WebData data;
}

/// <summary>
/// 壁纸列表应答
/// </summary>
public class WebData
{
    public ReturnObj returnObj;

    public class ReturnObj
    {
        public List<Wallpaper3DData> list;
    }
}

public class Wallpaper3DData
{
    public string id;
    public string coverUrl;
    public string name;
    public bool collect;
    public string type;
    public string typeId;
    public string headUrl;
    public string userId;
    public string source;
    public string relationId;
    public string inTime;

    public List<Detail> details;
    public string domain;

    public class Detail
    {
        public string detailId;

        public string detailUrl;
        /// <summary>
        /// Pixel sizes and the offset flag are strings, so they must be parsed before being used as
        /// numbers.
        /// </summary>
        public string pixelX;
        public string pixelY;
        public string offsetflag;

        public int orderIndex;
    }
}
