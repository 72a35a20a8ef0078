/*
 * Plain data holder pairing an index and name with a scene object.
 */
using UnityEngine;

public class SquareInfo 
{
	public int idx;
	public GameObject obj;
	public string name;
}
