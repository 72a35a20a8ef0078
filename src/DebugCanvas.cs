/*
 * Declares an empty MonoBehaviour with no fields or behaviour of its own.
 */
using Jaltalia;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DebugCanvas : MonoBehaviour
{

}
