/*
 * Toggles the banner and its two link buttons from Update by checking the root canvas every frame.
 * The isCalled flag makes SetBookShelfBanner run once per enable: it is set after the call and
 * cleared when the canvas is disabled, so the next enable refreshes the banner again. Each button
 * opens the shared CommonDialog with a confirmation prompt, and only the right-hand choice opens a
 * web page.
 */
using UnityEngine;
using Jaltalia;


/// <summary>
/// Banner shown only for Drametia trial users; it is refreshed once each time the root canvas becomes
/// enabled.
/// </summary>
public class BookShelfBanner : MonoBehaviour
{
    Canvas rootCanvas;
    Transform buttonHelpMovie;
    Transform buttonInfoSession;
    CommonDialog ca;
    bool isTrial;
    bool isCalled;

    void Start()
    {
        rootCanvas = transform.root.gameObject.GetComponent<Canvas>();
        buttonHelpMovie = transform.Find("HelpMovieButton");
        buttonInfoSession = transform.Find("InfoSessionButton");
        // Throws if no Canvas_CommonDialog object exists in the scene when Start runs.
        ca = GameObject.Find("Canvas_CommonDialog").GetComponent<CommonDialog>();
    }

    void Update()
    {
        if (rootCanvas.enabled && !isCalled)
        {
            SetBookShelfBanner();
            isCalled = true;
        }
        if (!rootCanvas.enabled && isCalled)
        {
            isCalled = false;
        }
    }

    void SetBookShelfBanner()
    {
        // Which button shows depends on the PREV_LIST_DISPLAY preference: "list" shows the help
        // movie button, "dashboard" the info session button, and any other value shows neither.
        // Missing children are skipped by the null checks.
        if (Setting.IsDrametia() && isTrial)
        {
            gameObject.SetActive(true);

            if (buttonHelpMovie != null && PlayerPrefs.GetString("PREV_LIST_DISPLAY") == "list")
            {
                buttonHelpMovie.gameObject.SetActive(true);
            }
            else if (buttonHelpMovie != null)
            {
                buttonHelpMovie.gameObject.SetActive(false);
            }

            if (buttonInfoSession != null && PlayerPrefs.GetString("PREV_LIST_DISPLAY") == "dashboard")
            {
                buttonInfoSession.gameObject.SetActive(true);
            }
            else if (buttonInfoSession != null)
            {
                buttonInfoSession.gameObject.SetActive(false);
            }
        }
        else
        {
            // Outside the trial case the banner deactivates its own object, so its Update stops
            // running until something reactivates it.
            gameObject.SetActive(false);

            if (buttonHelpMovie != null)
            {
                buttonHelpMovie.gameObject.SetActive(false);
            }
            if (buttonInfoSession != null)
            {
                buttonInfoSession.gameObject.SetActive(false);
            }
        }
    }

    public void OnClickDrillPlanetTrialButton()
    {
        string title = "このサイトから離れますか？";

        string buttonRightText = "はい";
        string buttonLeftText = "いいえ";
        // Only the right button gets a callback; the left one is passed null.
        this.ca.initialize(title, buttonRightText, new CommonDialog.DialogCallback(TransitionHelpMovie), buttonLeftText, null, true, TextAnchor.MiddleCenter);
    }

    public void OnClickInfoSessionButton()
    {
        string title = "このサイトから離れますか？";

        string buttonRightText = "はい";
        string buttonLeftText = "いいえ";
        this.ca.initialize(title, buttonRightText, new CommonDialog.DialogCallback(TransitionInfoSession), buttonLeftText, null, true, TextAnchor.MiddleCenter);
    }

    public void TransitionHelpMovie()
    {
        Application.OpenURL("https://www.publisher.example/cbt-tower/trial/help-movie/");
    }

    public void TransitionInfoSession()
    {
        Application.OpenURL("https://forms.publisher.example/public/application/add/1847");
    }


    void OnDestroy()
    {
        buttonHelpMovie = null;
        buttonInfoSession = null;
        ca = null;
    }

}
