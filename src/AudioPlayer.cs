/*
 * Drives one audio clip through a seek bar, play, pause and replay buttons, and a time label.
 * Awake wires the UI listeners and shows the panel dimmed with a loading indicator. The
 * CustomUpdate coroutine started in OnEnable waits for a clip to be assigned, then sizes the seek
 * bar and enables the panel; on every frame after that it moves the bar with playback and detects
 * the end. The seek bar value is the shared position: Play, Pause and UnPause all seek the
 * AudioSource to it before acting, and audioState decides which single button SetDisplayButton
 * shows.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using Jaltalia;

public class AudioPlayer : MonoBehaviour
{
    // NOTE : pitch range is 0.0 ~ 3.0.
    // NOTE : Reference variables must be added to OnDestroy method
    public AudioMixer audioMixer;
    private AudioSource audioSource;
    private Controller c;
    /// <summary>
    /// Starts as Pause so the first SetDisplayButton call in Awake shows only the play button.
    /// </summary>
    private AudioState audioState = AudioState.Pause;
    private static readonly float DOUBLE = 2.0f;
    private static readonly float HALF_DOUBLE = 1.5f;
    private static readonly float CONSTANT = 1.0f;
    private static readonly float HALF = 0.5f;
    /// <summary>
    /// Seconds added or removed by FastForward and Rewind.
    /// </summary>
    private static readonly float changeTime = 10.0f;
    public Slider seekBar;
    private float prevTime;
    private bool isLoadingFinished = false;
    public GameObject circleWait;
    public TMP_Text audioTimeDisplay;
    public bool isPaused = false;
    public float prevSliderValue = 0;
    // NOTE:Offset time due to seek bar not being completely at end
    private static readonly float TIME_GAP = 0.1f;
    public GameObject panel;
    public Button playButton;
    public Button pauseButton;
    public Button replayButton;
    // NOTE: private (serialize) variables can be accessed and changed from inspector.
    [SerializeField]
    private VisibilityChangeEvent visibilityChangeEvent;

    // States of audio
    private enum AudioState { Play, Pause, End }


    private void ActiveCircleWait(bool isActive)
    {
        // Skips SetActive when the indicator is missing or already in the requested state.
        if (this.circleWait != null && this.circleWait.activeSelf != isActive)
        {
            this.circleWait.SetActive(isActive);
        }
    }

    public void SetAudioTimeText()
    {
        if (IsAudioClipExist())
        {
            this.audioTimeDisplay.text = Time();
        }
    }

    private void Awake()
    {
        this.audioSource = this.gameObject.GetComponent<AudioSource>();
        this.c = FindObjectOfType<Controller>();
        AddListeners();
        ActiveCircleWait(true);
        this.SetPanelActive(false);
        SetDisplayButton();
        // Registers OnHidden by the object's name and the method name as strings rather than by
        // delegate.
        this.visibilityChangeEvent.RegisterOnHiddenEvent(this.gameObject.name, "OnHidden");
    }

    private void OnEnable()
    {
        isLoadingFinished = false;
        // Resetting isLoadingFinished first makes the coroutine redo its one-time setup once a
        // clip is present.
        StartCoroutine("CustomUpdate");
    }

    private void OnHidden()
    {
        // Pauses only on the mobile WebGL build, and only when a clip is loaded.
        if (Setting.WEBGL_MOBILE_PLATFORM && IsAudioClipExist())
        {
            this.Pause();
        }
    }

    private void SetPanelActive(bool isActive)
    {
        if (this.panel != null)
        {
            // The true argument includes inactive children, so hidden buttons are dimmed too.
            Image[] images = this.panel.GetComponentsInChildren<Image>(true);
            foreach (Image image in images)
            {
                if (isActive)
                {
                    image.color = new Color(image.color.r, image.color.g, image.color.b, 1f);
                }
                else
                {
                    // The disabled look is half alpha; the colour channels are kept.
                    image.color = new Color(image.color.r, image.color.g, image.color.b, 0.5f);
                }
            }
            if (isActive)
            {
                this.audioTimeDisplay.color = new Color(audioTimeDisplay.color.r, audioTimeDisplay.color.g, audioTimeDisplay.color.b, 1f);
            }
            else
            {
                this.audioTimeDisplay.color = new Color(audioTimeDisplay.color.r, audioTimeDisplay.color.g, audioTimeDisplay.color.b, 0.5f);
            }
            // Interactivity changes only when a panel is assigned; with no panel nothing in this
            // method runs.
            this.seekBar.interactable = isActive;
            this.playButton.interactable = isActive;
            this.pauseButton.interactable = isActive;
            this.replayButton.interactable = isActive;
        }
    }

    private void AddListeners()
    {
        // NOTE : Additional elements can be focused while audio is playing
        // Adding a listener allows you to change the display while audio is playing
        // But this behavior affects playback speed, so other elements are disabled
        // while replaying
        this.seekBar.onValueChanged.AddListener((value) =>
        {
            this.SetAudioTimeText();
        });
        this.playButton.onClick.AddListener(this.Play);
        this.pauseButton.onClick.AddListener(this.Pause);
        this.replayButton.onClick.AddListener(Repeat);
        // Pauses audio when the seek bar knob is pressed
        EventTrigger trigger = this.seekBar.GetComponent<EventTrigger>();
        // The seek bar needs an EventTrigger component; pressing pauses and releasing plays from
        // the bar value, so dragging the knob acts as a seek.
        var entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerDown;
        entry.callback.AddListener((_) => { OnPointerDownSlider(); });
        trigger.triggers.Add(entry);
        // When the finger is released,
        // resume playback from where you last touched
        EventTrigger.Entry entry2 = new EventTrigger.Entry();
        entry2.eventID = EventTriggerType.PointerUp;
        entry2.callback.AddListener((_) => { OnPointerUpSlider(); });
        trigger.triggers.Add(entry2);
    }

    private IEnumerator CustomUpdate()
    {
        while (true)
        {
            // UpdateのStart処理:オブジェクトが非アクティブ状態から始まった後の処理
            //　= アクティブになったとき、時激走すぐ1回のみ実行したい時に使用
            if (!this.isLoadingFinished && IsAudioClipExist())
            {
                // Runs once per enable, on the first frame a non-empty clip is present; until then
                // the panel stays dimmed and the indicator keeps spinning.
                this.SetSliderMaxValue();
                this.SetSlider();
                this.SetAudioTimeText();
                ActiveCircleWait(false);
                SetPanelActive(true);
                isLoadingFinished = true;
            }
            // If task is End, audio display to User
            if (IsAudioClipExist()
                && this.seekBar.value + TIME_GAP >= this.audioSource.clip.length
                && !Equals(AudioState.End, audioState))
            {
                // Reached when the bar is within TIME_GAP of the clip length, e.g. at 29.9 for a
                // 30 s clip; isPaused stops the bar-follow step below, and the bar is snapped to
                // the exact end.
                isPaused = true;
                this.seekBar.value = this.audioSource.clip.length;
                audioState = AudioState.End;
                SetDisplayButton();
            }
            // Display variables such as seekBar(audio's current position) based on the playback speed set on the screen.
            if (prevTime != CurrentTime() && !isPaused)
            {
                // The bar follows AudioSource.time only when it changed since the last frame and
                // playback is not paused, so a drag made while paused is not overwritten.
                SetSlider();
                prevTime = CurrentTime();
            }
            yield return null;
        }
    }

    public void SetSlider()
    {
        // Setting the value fires onValueChanged, which refreshes the time label through the
        // listener added in AddListeners.
        this.seekBar.value = CurrentTime();
    }

    public void SetSliderMaxValue()
    {
        this.seekBar.maxValue = MaxTime();
    }

    public void SetAudioClip(AudioClip audioClip)
    {
        this.audioSource.clip = audioClip;
    }

    public bool IsAudioClipExist()
    {
        bool isAudioClipExist = false;
        // A zero-length clip counts as missing, which keeps the player in its loading state.
        if (this.audioSource.clip != null
            && this.audioSource.clip.length > 0)
        {
            isAudioClipExist = true;
        }
        return isAudioClipExist;
    }

    public void Play()
    {
        isPaused = false;
        // currentTimeが最小値か最大値かを判定してから実行
        SetCurrentTime(this.seekBar.value);
        audioSource.Play();
        audioState = AudioState.Play;
        SetDisplayButton();
    }

    public void Stop()
    {
        // MEMO : StopとPauseをTimerで分ける一番のメリットは、
        // Stopで停止したらTime.clip.length部分が0になるから
        // 今回のケースの利用方法にはfitとは言えない
        SetCurrentTime(this.seekBar.value);
        // Unlike Pause, this leaves audioState, isPaused and the buttons unchanged.
        audioSource.Stop();
    }

    public void Pause()
    {
        isPaused = true;
        // currentTimeが最小値か最大値かを判定してから実行
        SetCurrentTime(this.seekBar.value);
        audioSource.Pause();
        audioState = AudioState.Pause;
        SetDisplayButton();
    }

    public void UnPause()
    {
        isPaused = false;
        // currentTimeが最小値か最大値かを判定してから実行
        SetCurrentTime(this.seekBar.value);
        audioSource.UnPause();
        audioState = AudioState.Play;
        SetDisplayButton();
    }

    public void Repeat()
    {
        // Resetting the bar first makes Play seek to 0, since Play reads its position from the
        // bar.
        this.seekBar.value = 0;
        Play();
    }

    public void OnPointerDownSlider()
    {
        // 視聴者制限で再生できないときの処理
        if (this.c.JudgeSkipEvent())
        {
            return;
        }
        Pause();
    }

    public void OnPointerUpSlider()
    {
        // 視聴者制限で再生できないときの処理
        if (this.c.JudgeSkipEvent())
        {
            return;
        }
        Play();
    }

    public void ControlSpeed(string control)
    {
        float speed = GetSpeedParam(control);
        // The source pitch carries the speed, capped at 3, and the mixer parameter receives the
        // reciprocal: 'double' gives pitch 2.0 and mixer value 0.5, and 'half_double' gives 1.5
        // and about 0.667.
        this.audioSource.pitch = Mathf.Min(speed, 3f);
        ControlPitch(GetPitchParam(control));
    }

    public float GetSpeedParam(string control)
    {
        if (control == "double")
        {
            return DOUBLE;
        }
        else if (control == "half_double")
        {
            return HALF_DOUBLE;
        }
        else if (control == "constant")
        {
            return CONSTANT;
        }
        else if (control == "half")
        {
            return HALF;
        }
        else
        {
            // Unrecognised control strings fall back to normal speed.
            return CONSTANT;
        }
    }

    public float GetPitchParam(string control)
    {
        if (control == "double")
        {
            return HALF;
        }
        else if (control == "half_double")
        {
            return 1f / HALF_DOUBLE;
        }
        else if (control == "constant")
        {
            return CONSTANT;
        }
        else if (control == "half")
        {
            return DOUBLE;
        }
        else
        {
            return CONSTANT;
        }
    }

    public float CurrentTime()
    {
        return audioSource.time;
    }

    public void SetCurrentTime(float _time)
    {
        // Clamps into the clip and stops 0.01 s short of its end: for a 30 s clip, 31 becomes
        // 29.99 and -2 becomes 0. A clip must already be assigned.
        float time = Mathf.Clamp(_time, 0f, this.audioSource.clip.length - 0.01f);

        this.audioSource.time = time;
    }

    public void FastForward()
    {
        // Moves the source directly by changeTime, without the clamp that SetCurrentTime applies;
        // while playing, the bar catches up on the next CustomUpdate frame.
        this.audioSource.time += changeTime;
    }

    public void Rewind()
    {
        this.audioSource.time -= changeTime;
    }

    public void ControlPitch(float pitchParam)
    {
        // Sets the mixer's exposed parameter of this name, so the mixer asset must expose it.
        audioMixer.SetFloat("MyExposedParam", pitchParam);
    }

    public float MaxTime()
    {
        float maxTime = 0f;
        if (IsAudioClipExist())
        {
            maxTime = this.audioSource.clip.length;
        }
        return maxTime;
    }

    public string Time()
    {
        // Without a clip the total reads "0" while the current part is still formatted, e.g. "0:00
        // / 0".
        string totalTime = "0";
        string currentTime = ConvertAudioSourcesTimeToStr(this.seekBar.value);
        if (IsAudioClipExist())
        {
            totalTime = ConvertAudioSourcesTimeToStr(this.audioSource.clip.length);
        }
        return currentTime + " / " + totalTime;
    }

    private string ConvertAudioSourcesTimeToStr(float length)
    {
        // Truncates to whole seconds and pads seconds to two digits: 125.7 becomes 2:05. Minutes
        // are not wrapped into hours, so 3700 s gives 61:40.
        int inum = (int)length;
        int M = inum / 60;
        int S = inum % 60;
        return string.Format("{0}:{1}", M, S.ToString("D2"));
    }

    private void SetDisplayButton()
    {
        // Exactly one of the three buttons is visible in each state.
        switch (this.audioState)
        {
            case AudioState.Play:
                this.playButton.gameObject.SetActive(false);
                this.pauseButton.gameObject.SetActive(true);
                this.replayButton.gameObject.SetActive(false);
                break;
            case AudioState.Pause:
                this.playButton.gameObject.SetActive(true);
                this.pauseButton.gameObject.SetActive(false);
                this.replayButton.gameObject.SetActive(false);
                break;
            case AudioState.End:
                this.playButton.gameObject.SetActive(false);
                this.pauseButton.gameObject.SetActive(false);
                this.replayButton.gameObject.SetActive(true);
                break;
        }
    }

    private void OnDestroy()
    {
        audioMixer = null;
        audioSource = null;
        c = null;
        seekBar = null;
        circleWait = null;
        audioTimeDisplay = null;
        panel = null;
        playButton = null;
        pauseButton = null;
        replayButton = null;
    }
}
