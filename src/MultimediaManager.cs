/*
 * Defines a request result holder that pairs a UnityWebRequest outcome with any number of extra
 * objects, plus a parameterless network error exception type.
 */
using GalmeVex;
using System;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// 网络请求结果集
/// </summary>
public class UnityWebRequestArgs
{
    public UnityWebRequest.Result result;
    public object[] objs;

    public UnityWebRequestArgs(UnityWebRequest.Result _result, params object[] _objs)
    {
        result = _result;
        objs = _objs;
    }
}

public class NetWorkErrorException : Exception
{
    public NetWorkErrorException()
    {
    }
}
