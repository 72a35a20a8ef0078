/*
 * Toggles Setting.DEVELOPMENT_DSIGHN between "QUADEVO_LOWER" and "QUADEVO_UPPER" and reopens the
 * current page with the matching d query parameter.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Jaltalia;
using ImaginationOverflow.UniversalDeepLinking;

public class SwitchTrialButton : MonoBehaviour
{
    GameObject buttonToLower;
    GameObject buttonToUpper;
    private void Start()
    {
        buttonToLower = transform.Find("SwitchLowerButton").gameObject;
        buttonToUpper = transform.Find("SwitchUpperButton").gameObject;
        
    }
    public void OnClickSwitchButton()
    {
        // GetLeftPart keeps scheme, host and path and drops any query or fragment, so the new
        // parameter replaces the old one. The Uri constructor throws if absoluteURL is empty or
        // relative, and any other setting value does nothing.
        System.Uri uri = new System.Uri(Application.absoluteURL);
        if (Setting.DEVELOPMENT_DSIGHN == "QUADEVO_LOWER")
        {
            Setting.DEVELOPMENT_DSIGHN = "QUADEVO_UPPER";
            Application.OpenURL(uri.GetLeftPart(UriPartial.Path) + "?d=k_h");
        }
        else if (Setting.DEVELOPMENT_DSIGHN == "QUADEVO_UPPER")
        {
            Setting.DEVELOPMENT_DSIGHN = "QUADEVO_LOWER";
            Application.OpenURL(uri.GetLeftPart(UriPartial.Path) + "?d=k_l");
        }
    }
    void OnDestroy()
	{
		buttonToLower =null;
		buttonToUpper =null;
	}
}
