/*
 * Plays tutorial images as a sliding carousel with page dots. Reset must run first: with af false
 * it loads the images of one tutorial id, and with af true it reads Json/Tutorial, flattens the
 * images of every item with id up to 25 into one sequence and shows dots for the current item
 * only. Next, Prev, the auto timer and horizontal drags all go through StartAnimating, which picks
 * the wrapped target and updates the dots; FixedUpdate then slides both images and settles current
 * when the incoming one passes the centre.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace Jaltalia {
    public class Tutorial : MonoBehaviour
    {
        /// <summary>
        /// One dot per image of the shown tutorial, or per image of the current item in auto mode;
        /// index i stands for image number i+1.
        /// </summary>
        GameObject[] positionObj;
        /// <summary>
        /// 現在表示中の画像。
        /// </summary>
        [SerializeField]
        public Image imageCurrent;
        /// <summary>
        /// 次に表示する画像。
        /// </summary>
        public Image imageNext;
        public Text textTitle;
        /// <summary>
        /// 画像枚数。
        /// </summary>
        private int images = 1;
        /// <summary>
        /// 現在選択中の画像の番号。
        /// </summary>
        private int current = 1;

        /// <summary>
        /// 自動切り替えまでの待ち時間（フレーム）。
        /// </summary>
        private int timer_speed = 300;
        /// <summary>
        /// 表示位置用の画像プレハブ。
        /// </summary>
        public GameObject prefabPosition;
        public GameObject buttonPrev;
        public GameObject buttonNext;
        /// <summary>
        /// 自動切り替え用のタイマー（フレーム）。
        /// </summary>
        private int timer;
        /// <summary>
        /// 自動切り替えモードか。
        /// </summary>
        private bool auto_mode;
        /// <summary>
        /// Manual mode holds one tutorial's images in order; auto mode holds one entry per
        /// flattened position, indexed like tutorial_id_arr and tutorial_no_arr.
        /// </summary>
        private Sprite[] sprites;
        private Sprite imagePositionCurrent, imagePositionGray;
        private bool animating;
        /// <summary>
        /// どの方向（-1→次へ、1→前へ）から動き出したか。
        /// </summary>
        private int direction = 1;
        /// <summary>
        /// 画像が移るスピード。
        /// The speed at which the image moves.
        /// </summary>
        private float df = 0.5f;
        /// <summary>
        /// Distance between the shown image and the waiting one; the incoming image starts diff
        /// away, and a slide ends when it crosses 0.
        /// </summary>
        private float diff = 1828f;
        /// <summary>
        /// Offset of the outgoing image during a slide, starting at 0 and moving in the slide's
        /// direction.
        /// </summary>
        private float x;
        /// <summary>
        /// Queued direction for a press made mid-slide in auto mode (-1 next, 1 back, 0 none); it
        /// is cleared after the slide and on every idle auto step.
        /// </summary>
        private int press;
        private int tutorial_id;
        /// <summary>
        /// Total images over all items with id up to 25; it sizes the flattened arrays in auto
        /// mode.
        /// </summary>
        private int num_tutorial_images;
        private JsonNode json;

        /// <summary>
        /// Auto-mode lookups by item id: names for ids up to 25, and image counts for every item in
        /// the JSON.
        /// </summary>
        private Dictionary<int, string> item_name_arr = new Dictionary<int, string>();
        private int[] item_no_arr;
        private Dictionary<int, int> tutorial_images = new Dictionary<int, int>();
        private int[] images_arr;
        /// <summary>
        /// Flattened position p, counted from 0, holds the item id and the image number within that
        /// item, counted from 1. For example, item 1 with 3 images and item 2 with 2 give ids
        /// [1,1,1,2,2] and numbers [1,2,3,1,2].
        /// </summary>
        private int[] tutorial_id_arr;
        private int[] tutorial_no_arr;
                
        private void Start()
        {
        }
        /// <summary>
        /// Pointer x recorded by startDrag; -1 means no drag has started.
        /// </summary>
        float drag_start_x = -1f;

        // チュートリアル表示を初期化する。
        public void Reset(int id, int num, string item_name, bool af = false)
        {
            imagePositionCurrent = Resources.Load<Sprite>("Images/Tutorial/tutorial_current");
            imagePositionGray = Resources.Load<Sprite>("Images/Tutorial/tutorial_place");
            auto_mode = af;
            // Both branches set loop_mode to true, so after Reset, Next and Prev wrap around
            // instead of stopping at the ends.
            if (!auto_mode)
            {
                loop_mode = true;
            }
            else
            {
                string data = Resources.Load<TextAsset>("Json/Tutorial").ToString();
                json = JsonNode.Parse(data);

                // The first pass collects item ids up to 25 with their names and image counts and
                // sums num_tutorial_images, which must be known before the flat arrays are sized.
                num_tutorial_images = 0;
                List<int> ina = new List<int>();
                List<int> ia = new List<int>();
                foreach (JsonNode data_arr in json)
                {
                    foreach (JsonNode item in data_arr["item"])
                    {
                        int item_id = item["id"].GetInt();
                        if (item_id <= 25)
                        {
                            ina.Add(item_id);
                            item_name_arr[item_id] = item["name"].GetString();
                            int image_count = item["images"].GetInt();
                            ia.Add(image_count);
                            num_tutorial_images += image_count;
                        }
                    }
                }
                item_no_arr = ina.ToArray();
                images_arr = ia.ToArray();
                int arr_id = 0;
                tutorial_id_arr = new int[num_tutorial_images];
                tutorial_no_arr = new int[num_tutorial_images];
                // The second pass records image counts for every item, including ids above 25, and
                // appends one id/number pair per image for ids up to 25, in JSON order.
                foreach (JsonNode data_arr in json)
                {
                    foreach (JsonNode item in data_arr["item"])
                    {
                        int item_id = item["id"].GetInt();
                        tutorial_images[item_id] = item["images"].GetInt();
                        if (item_id <= 25)
                        {
                            for (int i = 1; i <= item["images"].GetInt(); i++)
                            {
                                tutorial_id_arr[arr_id] = item_id;
                                tutorial_no_arr[arr_id] = i;
                                arr_id++;
                            }
                        }
                    }
                }

                loop_mode = true;
            }
            tutorial_id = id;
            // num is the image count for manual mode; auto mode replaces images with the flattened
            // total below, so wraparound covers every item.
            images = num;
            current = 1;
            timer = 0;
            animating = false;
            if (!auto_mode)
            {
                sprites = new Sprite[images];
                for (int i = 1; i <= images; i++)
                {
                    // Paths follow Images/Tutorial/No{id}/No{id}-{i} with i from 1; a missing file
                    // leaves a null sprite.
                    sprites[i - 1] = Resources.Load<Sprite>("Images/Tutorial/No" + tutorial_id + "/No" + tutorial_id + "-" + i);
                }
            }
            else
            {
                sprites = new Sprite[num_tutorial_images];
                for (int i = 0; i < num_tutorial_images; ++i)
                {
                    sprites[i] = Resources.Load<Sprite>("Images/Tutorial/No" + tutorial_id_arr[i] + "/No" + tutorial_id_arr[i] + "-" + tutorial_no_arr[i]);
                }
                images = num_tutorial_images;
            }
            // Dots are 30 units apart and centred on x 0: 4 images give posx -60, -30, 0, 30, and
            // 3 give -45, -15, 15.
            float span = 30;
            if (!auto_mode)
            {
                positionObj = new GameObject[images];

                for (int i = 0; i < images; i++)
                {
                    positionObj[i] = Instantiate(prefabPosition, transform);
                    float posx = -(span * images / 2) + i * span;
                    positionObj[i].transform.localPosition = new Vector3(posx, -355, 0);
                }
                positionObj[0].GetComponent<Image>().sprite = imagePositionCurrent;
                textTitle.text = item_name;
            }
            else
            {
                // Auto mode starts on item 1, so an item with id 1 must exist in the JSON or these
                // dictionary lookups throw. The first dot is lit because the sequence starts at
                // position 1.
                positionObj = new GameObject[tutorial_images[1]];
                for (int i = 0; i < tutorial_images[1]; ++i)
                {
                    positionObj[i] = Instantiate(prefabPosition, transform);
                    float posx = -(span * tutorial_images[1] / 2) + i * span;
                    positionObj[i].transform.localPosition = new Vector3(posx, -355, 0);
                }
                textTitle.text = item_name_arr[1];
                positionObj[0].GetComponent<Image>().sprite = imagePositionCurrent;
            }
            imageCurrent.sprite = sprites[0];

            if (!loop_mode)
            {
                buttonPrev.SetActive(false);
                if (images <= 1)
                {
                    buttonNext.SetActive(false);
                }
            }
        }
        public void changeAutoCategory(int n)
        {
            // Replaces the dots with a fresh row for item n, all using the prefab's sprite; the
            // caller lights the right dot afterwards. These dots are placed at z 100.
            float span = 30;
            textTitle.text = item_name_arr[n];
            for(int i = 0; i < positionObj.Length; ++i)
            {
                Destroy(positionObj[i]);
                positionObj[i] = null;
            }
            positionObj = new GameObject[tutorial_images[n]];
            for(int i = 0; i < tutorial_images[n]; ++i)
            {
                positionObj[i] = Instantiate(prefabPosition, transform);
                float posx = -(span * tutorial_images[n] / 2) + i * span;
                positionObj[i].transform.localPosition = new Vector3(posx, -355, 100);
            }
        }
        private bool loop_mode;
        /// <summary>
        /// 「次へ」ボタンクリック。進む。
        /// Go ahead.
        /// </summary>
        public void Next()
        {
            // Resetting timer delays the next automatic advance by a full timer_speed. With
            // loop_mode off, the last image blocks the move, and moving onto the last image hides
            // Next.
            buttonNext.SetActive(true);
            timer = 0;
            if (!loop_mode)
            {
                if (current >= images)
                {
                    return;
                }
                else if (current >= images - 1)
                {
                    if (!loop_mode)
                    {
                        buttonNext.SetActive(false);
                    }
                }
            }
            buttonPrev.SetActive(true);
            // A press during a slide is dropped in manual mode and queued in auto mode, where
            // FixedUpdate starts it once the current slide ends.
            if (!animating)
            {
                StartAnimating(-1);
            } else
            {
                if (auto_mode)
                {
                    press = -1;
                }
            }
        }
        /// <summary>
        /// 「戻る」を押し、戻る。
        /// Back.
        /// </summary>
        public void Prev()
        {
            // Mirror of Next: with loop_mode off, image 1 blocks the move, and moving from image 2
            // to image 1 hides Prev.
            if (!loop_mode)
            {
                if (current <= 1)
                {
                    return;
                }
                else if (current <= 2)
                {
                    if (!loop_mode)
                    {
                        buttonPrev.SetActive(false);
                    }
                }
            }
            buttonNext.SetActive(true);
            timer = 0;
            if (!animating)
            {
                StartAnimating(1);
            } else
            {
                if (auto_mode)
                {
                    press = 1;
                }
            }
        }
        /// <summary>
        /// 自動で画像が次に進む時用のNext関数。
        /// 進んで良いかは外で判定してから呼び出してくれー。
        /// The Next function for when the image advances automatically.
        /// Call it out to determine if it is okay to proceed.
        /// </summary>
        public void TimerNext()
        {
            // Has no bounds check of its own; StartAnimating wraps past the last image back to 1.
            buttonNext.SetActive(true);
            buttonPrev.SetActive(true);
            StartAnimating(-1);
        }
        /// <summary>
        /// アニメーションを行う。次画像へ。
        /// Perform animation. To the next image.
        /// </summary>
        /// <param name="dir">どの方向へ動くか。-1:次へ、 1:前へ。Which way to go. -1: Next, 1: Back.</param>
        private void StartAnimating(int dir)
        {
            // df restarts at 0.8 for every slide. next = current - dir, so dir -1 targets
            // current+1 and dir 1 targets current-1, wrapping between 1 and the total. Next and
            // Prev check animating first, so a running slide's x is not restarted.
            timer = 0;
            animating = true;
            df = 0.8f;
            direction = dir;
            x = 0;
            int next = current - dir;
            
            if (!auto_mode)
            {
                if (next > images)
                {
                    next = 1;
                }
                else if (next < 1)
                {
                    next = images;
                }

                positionObj[current - 1].GetComponent<Image>().sprite = imagePositionGray;
                positionObj[next - 1].GetComponent<Image>().sprite = imagePositionCurrent;
            }
            else
            {
                if(next > num_tutorial_images)
                {
                    next = 1;
                }
                else if(next < 1)
                {
                    next = num_tutorial_images;
                }
                // In auto mode the dots belong to one item. With ids [1,1,1,2,2], going from
                // position 3 to 4 rebuilds the dots for item 2 and lights dot 1, and going from 5
                // to 1 wraps back to item 1. Within one item, the highlight just moves between the
                // two image numbers.
                int current_item = tutorial_id_arr[current - 1];
                int next_item = tutorial_id_arr[next - 1];
                if(current_item != next_item)
                {
                    changeAutoCategory(tutorial_id_arr[next - 1]);
                    int next_no = tutorial_no_arr[next - 1];
                    positionObj[next_no - 1].GetComponent<Image>().sprite = imagePositionCurrent;
                }
                else
                {
                    int current_no = tutorial_no_arr[current - 1];
                    int next_no = tutorial_no_arr[next - 1];
                    positionObj[current_no - 1].GetComponent<Image>().sprite = imagePositionGray;
                    positionObj[next_no - 1].GetComponent<Image>().sprite = imagePositionCurrent;
                }
            }
            
            // Only the incoming sprite is set now; imageCurrent keeps the old one until the slide
            // ends.
            imageNext.sprite = sprites[next - 1];
        }
        bool drag_flag = false;
        int drag_timer = 0;
        private void FixedUpdate()
        {
            if(drag_flag == true && drag_timer < 60)
            {
                drag_timer += 1;
                // This compares against the start x on every fixed step for up to 60 steps. A drag
                // more than 200 px to the right goes back, and more than 200 px to the left goes
                // forward. One drag triggers at most one move.
                if (drag_start_x - Input.mousePosition.x < -200f)
                {
                    drag_flag = false;
                    Prev();
                }
                if (drag_start_x - Input.mousePosition.x > 200f)
                {
                    drag_flag = false;
                    Next();
                }
            }
            if (animating)
            {
                // Each step moves by df × 122.6, about 98 units at first, and df shrinks by 0.022
                // per step until it is no longer above 0.04, so the slide eases out.
                x += df * direction * 122.6f;
                if (df > 0.04f)
                {
                    df -= 0.022f;
                }
                float posy = imageCurrent.transform.localPosition.y;
                // The incoming image trails diff behind on the opposite side: for Next (direction
                // -1), x goes negative and posx = x + 1828 falls toward 0.
                float posx = x - direction * diff;
                // アニメーション終了
                if (x * posx > 0)
                {
                    // x and posx share a sign only once the incoming image has crossed 0. Then
                    // both snap back: imageCurrent returns to 0 showing the new sprite, and
                    // imageNext is parked at +diff.
                    animating = false;
                    posx = 0;
                    current -= direction;
                    if (current > images)
                    {
                        current = 1;
                    }
                    else if (current < 1)
                    {
                        current = images;
                    }
                    imageCurrent.sprite = sprites[current - 1];
                    imageCurrent.transform.localPosition = new Vector3(0, posy, 0);
                    imageNext.transform.localPosition = new Vector3(diff, posy, 0);
                    // A queued auto-mode press starts the next slide at once, in the queued
                    // direction.
                    if(press != 0)
                    {
                        StartAnimating(press);
                    }
                    press = 0;
                }
                else
                {
                    imageCurrent.transform.localPosition = new Vector3(x, posy, 0);
                    imageNext.transform.localPosition = new Vector3(posx, posy, 0);
                }
            }
            else
            {
                if (auto_mode)
                {
                    // Idle auto mode counts fixed steps; after 301 steps with no press, since Next
                    // and Prev reset timer, it advances once.
                    press = 0;
                    timer++;
                    if (timer > timer_speed)
                    {
                        timer = 0;
                        TimerNext();
                    }
                }
            }
        }
        private void Update()
        {
            
        }

        public void SetTitle(string title)
        {
            textTitle.text = title;
        }

        //『閉じる』ボタンクリック
        public void CloseTutorial()
        {
            gameObject.SetActive(false);
        }
        public void startDrag()
        {
            // Records the pointer x and opens a 60-step window in which FixedUpdate checks for a
            // 200-unit swipe; endDrag closes the window early.
            drag_flag = true;
            drag_timer = 0;
            drag_start_x = Input.mousePosition.x;
        }
        public void endDrag()
        {
            drag_flag = false;
        }
    } 
}
