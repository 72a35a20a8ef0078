/*
 * Builds one audio panel for the current question whenever the object is enabled, then downloads
 * that question's clip into it. OnEnable reads the URL through Manager, clears old children,
 * instantiates the panel via Controller and registers its AudioPlayer under the URL. The coroutine
 * later hands the clip back through SetAudioClip using the same key. Both dictionaries are
 * recreated on every enable, so nothing carries over between enables.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System.IO;

public class AudioHandler : MonoBehaviour
{
    private Controller c;
    private Manager manager;
    private string audioPanelPrefabName = "AudioPanel";

    //key is url, value is AudioPlayer.
    private Dictionary<string, AudioPlayer> audioPlayers;

    // key is audioPanelId, value is audioPanel.
    private Dictionary<int, GameObject> audioPanels;

    // Store current file URL being imported.
    private string currentFileUrl;

    private void Awake()
    {
        manager = FindObjectOfType<Manager>();
        c = FindObjectOfType<Controller>();
    }

    /// <summary>
    /// Returns true only when the URL is registered and the stored component is still alive;
    /// Unity's overloaded null check treats a destroyed AudioPlayer as null.
    /// </summary>
    private bool IsAudioPlayerExist(string url)
    {
        bool isAudioExist = false;
        if (audioPlayers.ContainsKey(url) && audioPlayers[url] != null)
        {
            isAudioExist = true;
        }
        return isAudioExist;
    }

    private void OnDisable()
    {
        DestroyAllGameObject();
    }

    private void OnEnable()
    {
        audioPlayers = new Dictionary<string, AudioPlayer>();
        audioPanels = new Dictionary<int, GameObject>();
        DestroyAllGameObject();
        var audioUrl = this.GetUrl();
        this.currentFileUrl = audioUrl;
        if (string.IsNullOrEmpty(audioUrl))
        {
            return;
        }
        var newAudioPanel = this.c.CreateGameObject(this.gameObject.transform, this.audioPanelPrefabName, false);
        // Key 0 is always free at this point because the dictionary was just recreated.
        if (!this.audioPanels.ContainsKey(0))
        {
            this.audioPanels.Add(0, newAudioPanel);
        }
        // The panel prefab must have a child named AudioPlayer that holds the AudioPlayer
        // component.
        GameObject audioPlayerObj = this.audioPanels[0].transform.Find("AudioPlayer").gameObject;

        if (!this.audioPlayers.ContainsKey(audioUrl))
        {
            this.audioPlayers.Add(audioUrl, audioPlayerObj.GetComponent<AudioPlayer>());
        }    
        LoadAudio(audioUrl);
    }

    private void DestroyAllGameObject()
    {
        // Destroy is deferred to the end of the frame, so childCount stays fixed during the loop
        // and every child is reached.
        for (int i = 0; i < this.gameObject.transform.childCount; i++)
        {
            Destroy(this.gameObject.transform.GetChild(i).gameObject);
        }
    }

    public void SetAudioClip(string url, AudioClip audioClip)
    {
        if (this.audioPlayers.ContainsKey(url))
        {
            this.audioPlayers[url].SetAudioClip(audioClip);
        }      
    }

    // There are two patterns about loading audio content.
    // 1. Audio file(mp3,wav) are placed in the local server.
    // 2. Audio file are downloaded from the specified url
    public void LoadAudio(string urlOrPath)
    {
        StartCoroutine(this.LoadAudioURL(urlOrPath));
    }

    public IEnumerator LoadAudioURL(string url)
    {
        // Only .mp3 and .wav are requested, and the extension is compared case-sensitively; any
        // other URL gets no clip.
        if (!this.AudioTypeException(url))
        {
            AudioType audioType = AudioType.UNKNOWN;
            this.SetAudioType(ref audioType, url);
            using (UnityWebRequest req = UnityWebRequestMultimedia.GetAudioClip(url, audioType))
            {
                (req.downloadHandler as DownloadHandlerAudioClip).streamAudio = false;

                yield return req.Send();

                // On a network error no clip is set, so the player keeps showing its loading
                // indicator.
                if (!req.isNetworkError)
                {
                    AudioClip audioClip = DownloadHandlerAudioClip.GetContent(req);
                    SetAudioClip(url, audioClip);
                }
            }
        }
    }

    private bool AudioTypeException(string filepath)
    {
        bool disableAudioType = true;
        string extension = Path.GetExtension(filepath);
        if (extension == ".mp3" || extension == ".wav")
        {
            disableAudioType = false;
        }
        return disableAudioType;
    }

    /// <summary>
    /// Leaves the argument unchanged for any other extension.
    /// </summary>
    private void SetAudioType(ref AudioType audioType, string filepath)
    {
        string extension = Path.GetExtension(filepath);
        if (extension == ".mp3")
        {
            audioType = AudioType.MPEG;
        } 
        else if (extension == ".wav")
        {
            audioType = AudioType.WAV;
        } 
    }

    private string GetUrl()
    {
        // CurrentQuestionIndex is read as one-based: index 1 uses AudioIds[0], whose value then
        // keys AllAudioUrls.
        string audioUrl = this.manager.AllAudioUrls[this.manager.AudioIds[this.manager.CurrentQuestionIndex -1]];
        return audioUrl;
    }

    private void OnDestroy()
    {
        c = null;
        manager = null;
        audioPlayers = null;
        audioPanels = null;
        audioPanelPrefabName = null;
        currentFileUrl = null;
    }

}
