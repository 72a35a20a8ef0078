/*
 * Loads a list of image paths one after another into a UI Image and then plays the collected
 * sprites as a looping animation. Callers run Init, queue paths with Add, then call Loading.
 * Update then starts at most one path per call, and only after the previous one has finished. Each
 * path's frames come from the controller's shared CATHE_IMAGES cache when the path is there, or
 * from the file otherwise. GIF files are split into timed frames and other files become one
 * sprite, all appended to a single frame list; once every path is done the state becomes Ready and
 * Play starts the loop.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using Jaltalia;

/// <summary>
/// アニメ対応の画像ローダー
/// </summary>
public class LoadImageHandler : MonoBehaviour
{
    /// <summary>
    /// Init resets to None, Loading lets Update fetch paths, Ready means all frames are collected,
    /// Playing advances frames, and Stop returns Playing or Pause to Ready.
    /// </summary>
    public enum State
    {
        None,
        Loading,
        Ready,    // ロード完了
        Playing,
        Pause
    };

    /// <summary>
    /// The references are static, so they are looked up only if no handler has set them yet, and
    /// every instance shares the first Manager and Controller found.
    /// </summary>
    void Start()
    {
        if(manager == null)
        {
            manager = FindObjectOfType<Manager>();
        }
        if(controller == null)
        {
            controller = FindObjectOfType<Controller>();
        }
    }

    /// <summary>
    /// Must run before Add, Loading or Play, because it creates the lists those use; it also looks
    /// up the manager because it may run before Start.
    /// </summary>
    public void Init()
    {
        if(manager == null)
        {
            manager = FindObjectOfType<Manager>();
        }
        currentIndex = manager.CurrentQuestionIndex - 1;
        isOnceCalled = false;
        nowState = State.None;
        loadingImageCnt = 0;

        imageUrls = new List<string>();
        animatedImageList = new List<LoadImage>();
        cacheStartIdx = 0;

        currentImage = GetComponent<Image>();
        // Clears the sprite so no previous animation stays visible while new paths load.
        SetImage(null);
        aspect = GetComponent<AspectRatioFitter>();
    }

    public void Add(string _url)
    {
        imageUrls.Add(_url);
    }
    
    /// <summary>
    /// Returns the most recently queued path, or an empty string when none has been added.
    /// </summary>
    public string GetLastPath()
    {
        return (imageUrls.Count == 0) ? "" : imageUrls.Last();
    }

    public void Active(bool _isActive)
    {
        gameObject.SetActive(_isActive);
    }

    public void Loading()
    {
        nowState = State.Loading;
    }

    /// <summary>
    /// Only starts from Ready with an Image and at least one frame; at Time.time 5.0 with a 0.1 s
    /// delay, Update shows the next frame once Time.time reaches 5.1.
    /// </summary>
    public void Play()
    {
        if (nowState != State.Ready) return;
        if (currentImage == null) return;
        if (animatedImageList == null || animatedImageList.Count <= 0) return;

        nowState = State.Playing;

        SetImage(animatedImageList[0].img);

        delayTime = Time.time + animatedImageList[0].delaySec;
        textureIdx = 0;
    }

    /// <summary>
    /// Leaves the current sprite on screen; a later Play restarts from frame 0.
    /// </summary>
    public void Stop()
    {
        if (nowState != State.Playing && nowState != State.Pause) return;
        nowState = State.Ready;
    }

    /// <summary>
    /// StartCoroutine runs AfterReadImageProcess up to its first yield immediately, so frames and
    /// completion counts are in place before this returns.
    /// </summary>
    private void LoadImageFromLocalDir()
    {
        if(ImageReader.Exists(currentLoadUrl) == true)
        {
            var bytes = ImageReader.ReadByte(currentLoadUrl);
            var ext = GetExtensionFromLoadUrl(currentLoadUrl);
            StartCoroutine(AfterReadImageProcess(bytes, ext));
            return;
        }
        // A missing file still counts as completed so Update's wait can end, but the image is
        // cleared and the object hidden, which also stops Update from running while inactive.
        isNextLoadFinished = true;
        loadingImageComplete++;
        manager.SumImageLoadComplete++;
        SetImage(null);
        Active(false);
    }

    /// <summary>
    /// Records where this path's frames will begin in the shared list, so the cache stores only
    /// them, then takes them from the image cache or the file.
    /// </summary>
    private async void NextLoad(int n)
    {
        currentLoadUrl = imageUrls[n];
        cacheStartIdx = animatedImageList.Count;
        if (IsCacheExist() == true)
        {
            LoadImageFromCache();
        }
        else
        {
            LoadImageFromLocalDir();
        }
     
    }

    /// <summary>
    /// Takes the last four characters, so "x.gif" gives ".gif" but "x.jpeg" gives "jpeg"; a path
    /// shorter than four characters makes Substring throw.
    /// </summary>
    private string GetExtensionFromLoadUrl(string url)
    {
        return url.Substring(url.Length - 4, 4);
    }

    /// <summary>
    /// A network or HTTP error still counts the path as completed and marks it finished, so loading
    /// continues with no frames for it.
    /// </summary>
    IEnumerator loadImageAsByte()
    {
        string ext = GetExtensionFromLoadUrl(currentLoadUrl);
        using (UnityWebRequest request = UnityWebRequest.Get(currentLoadUrl))
        {
            // キャッシュ回避 ↓
            request.SetRequestHeader("Cache-Control", "no-cache, no-store, must-revalidate");
            request.SetRequestHeader("Pragma", "no-cache");
            request.SetRequestHeader("Expires", "0");
            // キャッシュ回避 ↑

            yield return request.SendWebRequest();
            if (request.isNetworkError || request.isHttpError)
            {
                loadingImageComplete++;
                manager.SumImageLoadComplete++;
                isNextLoadFinished = true;
            }
            else
            {
                var bytes = request.downloadHandler.data;
                yield return StartCoroutine(AfterReadImageProcess(bytes, ext));
            }
            
            if (manager.SumQuestionImageCount <= manager.SumImageLoadComplete)
            {
                yield break;
            }
        }
    }
   
    private bool IsCacheExist()
    {
       if(controller.CATHE_IMAGES.ContainsKey(currentLoadUrl))
        {
            return true;
        }
        return false;
    }
    
    private bool IsCacheByteExist()
    {
        if (controller.CATHE_BYTES.ContainsKey(currentLoadUrl))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// An empty cached list adds no frames and leaves the aspect ratio unchanged, but the path
    /// still counts as completed.
    /// </summary>
    private void LoadImageFromCache()
    {
        int n = 0;
        foreach (var val in controller.CATHE_IMAGES[currentLoadUrl])
        {
            if (n == 0)
            {
                Sprite spr= controller.CATHE_IMAGES[currentLoadUrl][n].img;
                if (aspect != null) aspect.aspectRatio = spr.rect.width / spr.rect.height;
            }
            animatedImageList.Add(val);
            n++;
        }

        isNextLoadFinished = true;
        loadingImageComplete++;
        manager.SumImageLoadComplete++;
    }

    /// <summary>
    /// For a GIF only the first cached byte array is decoded into timed frames; otherwise each byte
    /// array becomes one frame shown for 0.1 s.
    /// </summary>
    private void LoadImageFromCacheByte()
    {
        string ext = GetExtensionFromLoadUrl(currentLoadUrl);
        if (ext == ".gif")
        {
            using (var decoder = new MG.GIF.Decoder(controller.CATHE_BYTES[currentLoadUrl][0]))
            {
                var img = decoder.NextImage();
                while (img != null)
                {
                    var loadImage = new LoadImage();
                    loadImage.ext = ext;
                    loadImage.img = Texture2DToSprite(img.CreateTexture());
                    loadImage.delaySec = img.Delay / 1000f;
                    animatedImageList.Add(loadImage);

                    img = decoder.NextImage();
                }

                AddTemporarilyCache(currentLoadUrl, animatedImageList);

                width = decoder.Width;
                height = decoder.Height;
                if (aspect != null)
                    aspect.aspectRatio = width / height;
            }
        }
        else
        {
            var n = 0;
            foreach (var bytes in controller.CATHE_BYTES[currentLoadUrl])
            {
                var loadImage = new LoadImage();
                loadImage.img = ImageReader.ConvertBytesToSprite(bytes);
                if (n == 0)
                {
                    if (aspect != null) aspect.aspectRatio = loadImage.img.rect.width / loadImage.img.rect.height;
                }

                loadImage.delaySec = 0.1f;
                animatedImageList.Add(loadImage);

                n++;
            }

            AddTemporarilyCache(currentLoadUrl, animatedImageList);
        }

        isNextLoadFinished = true;
        loadingImageComplete++;
        manager.SumImageLoadComplete++;
    }

    /// <summary>
    /// Counting completion here, locally and in the manager's shared total, is what releases
    /// Update's wait for the next path.
    /// </summary>
    IEnumerator AfterReadImageProcess(byte[] results, string ext)
    {
        AfterReadImage(results, ext);
        loadingImageComplete++;
        manager.SumImageLoadComplete++;
        var all = manager.SumQuestionImageCount;
        var compe = manager.SumImageLoadComplete;
        yield break;
    }

    /// <summary>
    /// Takes the aspect ratio from the decoder's size for a GIF, e.g. 320 by 240 gives 1.333, and
    /// from the sprite's rectangle for other files.
    /// </summary>
    private void AfterReadImage(byte[] results, string ext)
    {
        if (ext == ".gif")
        {
            using (var decoder = new MG.GIF.Decoder(results))
            {
                var img = decoder.NextImage();
                while (img != null)
                {
                    var loadImage = new LoadImage();
                    loadImage.ext = ext;
                    loadImage.img = Texture2DToSprite(img.CreateTexture());
                    // Delay divided by 1000 gives delaySec, e.g. 100 becomes 0.1.
                    loadImage.delaySec = img.Delay / 1000f;
                    animatedImageList.Add(loadImage);

                    img = decoder.NextImage();
                }

                AddTemporarilyCache(currentLoadUrl, animatedImageList);

                width = decoder.Width;
                height = decoder.Height;
                if (aspect != null)
                    aspect.aspectRatio = width / height;
                isNextLoadFinished = true;
                // loadingImageCnt is incremented only after NextLoad returns, so here it still
                // holds this path's index; Count - 1 marks the last path.
                if (loadingImageCnt >= imageUrls.Count - 1)
                {
                    nowState = State.Ready;

                    Play();
                }
            }
        }
        else
        {
            var loadImage = new LoadImage();
            loadImage.ext = ext;
            loadImage.img = ImageReader.ConvertBytesToSprite(results);
            loadImage.delaySec = 0.1f;
            if (aspect != null) aspect.aspectRatio = loadImage.img.rect.width / loadImage.img.rect.height;
            isNextLoadFinished = true;
            animatedImageList.Add(loadImage);
            AddTemporarilyCache(currentLoadUrl, animatedImageList);
        }
    }

    /// <summary>
    /// With two earlier frames in the list, cacheStartIdx is 2 and a five-frame GIF stores
    /// GetRange(2, 5); the first entry for a key is kept and never replaced.
    /// </summary>
    private void AddTemporarilyCache(string url, List<LoadImage> alist)
    {
        if (!controller.CATHE_IMAGES.ContainsKey(currentLoadUrl))
        {
            // A copy holding only this path's frames is stored, so frames added later for other
            // paths stay out of the cached entry.
            controller.CATHE_IMAGES.Add(currentLoadUrl, alist.GetRange(cacheStartIdx, alist.Count - cacheStartIdx));
        }
    }
    
    /// <summary>
    /// Stores the given list itself, not a copy, so later changes to that list show in the cache.
    /// </summary>
    private void AddTemporarilyCacheByte(string url, List<byte[]> alist)
    {
        if (!controller.CATHE_BYTES.ContainsKey(currentLoadUrl))
        {
            controller.CATHE_BYTES.Add(currentLoadUrl, alist);
        }
    }

    /// <summary>
    /// Starts true so the first Loading update begins path 0; each load branch sets it back once
    /// its frames are added.
    /// </summary>
    bool isNextLoadFinished = true;
    void Update()
    {
        switch (nowState)
        {
            // Each path raises loadingImageCnt when started and loadingImageComplete when done, so
            // a new load begins only when both are equal.
            case State.Loading:
                // Loadが終わっていない場合は何もしない
                if (loadingImageCnt > loadingImageComplete) return;
                
                // 最後の画像の場合
                if (loadingImageCnt >= imageUrls.Count && isNextLoadFinished == true)
                {
                    // With an empty list this is reached at once, but Play finds no frames and the
                    // state stays Ready.
                    nowState = State.Ready;
                    Play();
                    break;
                }
                else if(isNextLoadFinished == true)
                {
                    // Cleared before NextLoad so no second load starts while this one is
                    // unfinished.
                    isNextLoadFinished = false;
                    NextLoad(loadingImageCnt);
                    loadingImageCnt++;
                }
                break;

            case State.Playing:
                if (currentImage == null) break;
                if (animatedImageList == null || animatedImageList.Count <= 0) break;

                if (delayTime > Time.time) break;

                // 最後の画像の場合
                textureIdx++;
                // With three frames, index 2 moves to 3 and wraps to 0, so the animation loops.
                if (textureIdx >= animatedImageList.Count)
                {
                    textureIdx = 0;
                }

                SetImage(animatedImageList[textureIdx].img);

                delayTime = Time.time + animatedImageList[textureIdx].delaySec;
                break;
        }
    }

    private void SetImage(Sprite _sprite)
    {
        if (currentImage != null)
        {
            currentImage.sprite = _sprite;
        }
    }

    /// <summary>
    /// Uses the whole texture with the pivot at the bottom-left corner.
    /// </summary>
    private Sprite Texture2DToSprite(Texture2D _texture)
    {
        return Sprite.Create(_texture, new Rect(0, 0, _texture.width, _texture.height), Vector2.zero);
    }
    /// <summary>
    /// The static controller and manager are kept for other handlers.
    /// </summary>
    void OnDestroy()
    {
        currentLoadUrl = null;
        imageUrls = null;
        animatedImageList = null;
        currentImage = null;
        aspect = null;
    }

    public State nowState { get; private set; }
    public float width { get; private set; }
    public float height { get; private set; }

    private static Controller controller;
    private static Manager manager;
    private string currentLoadUrl;
    private List<string> imageUrls;
    private const int imageCnt = 34;
    /// <summary>
    /// Number of paths whose load has been started.
    /// </summary>
    private int loadingImageCnt;
    /// <summary>
    /// Number of paths whose load has finished, with or without frames.
    /// </summary>
    private int loadingImageComplete;

    private FilterMode m_filterMode = FilterMode.Point;
    private TextureWrapMode m_wrapMode = TextureWrapMode.Clamp;
    private bool m_outputDebugLog;
    [SerializeField] public Image currentImage;
    private AspectRatioFitter aspect;
    /// <summary>
    /// Frames from all queued paths in load order, played as one animation.
    /// </summary>
    private List<LoadImage> animatedImageList;
    private float delayTime;
    private int textureIdx;
    private int cacheStartIdx;
    private bool isOnceCalled;
    private int currentIndex;
}
