/*
 * Plain data holder grouping a Sprite with ext and delaySec values.
 */
using UnityEngine;

public class LoadImage{   
    public string ext;
    public Sprite img;
    public float delaySec;

}
