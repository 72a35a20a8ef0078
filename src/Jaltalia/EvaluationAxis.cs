/*
 * Serializable record pairing a number with a title, usable by Unity's JsonUtility.
 */
using System;

namespace Jaltalia
{
    [Serializable]
    public class EvaluationAxis
    {
        public int number;
        public string title;
    }
}
