/*
 * Component storing two integer indices and four string fields, strings defaulting empty.
 */
using UnityEngine;

public class ObjectInfo : MonoBehaviour
{
    public int smallQIdx;
    public int ansIdx;
    public string type = "";
    public string tag = "";
    public string name = "";
    public string mode = "";
}
