/*
 * Wraps an ErrorLog in the public field data, so Unity's JsonUtility can serialize it through this
 * wrapper.
 */
using UnityEngine;

namespace Jaltalia.Log
{
    [System.Serializable]
    public class LogWrapper
    {
        public ErrorLog data;

        public LogWrapper(ErrorLog data)
        {
            this.data = data;
        }

        public string ToJson()
        {
            return JsonUtility.ToJson(this);
        }
    }
}
