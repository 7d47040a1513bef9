/*
 * Maps JSON text onto an object of type T with LitJson's JsonMapper, which fills T's public fields
 * and properties by key.
 */
using LitJson;

namespace GalmeVex
{
    /// <summary>
    /// JSON 解析
    /// </summary>
    public static class JsonIO
    {
        /// <summary>
        /// 解析所用的库
        /// </summary>
        public enum JsonAnalysisType
        {
            LitJson
        }

        public static T LoadJsonToObj<T>(string json, JsonAnalysisType type)
        {
            return JsonMapper.ToObject<T>(json);
        }
    }
}
