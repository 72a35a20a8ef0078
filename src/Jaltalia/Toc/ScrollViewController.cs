/*
 * Shows a table of contents of blocks, each holding chapters, sections and terms, as a recycled
 * vertical scroll list in which only a window of blocks starting at currentIndex has live views.
 * Views of the four levels live in four linked lists in display order, so each bound block's
 * chapters, sections and terms sit as contiguous runs. Scroll events compare the content position
 * with precomputed block top and bottom offsets and enqueue MoveLast or MoveFirst coroutines,
 * which CustomUpdate runs one at a time. Each move shifts one block's runs of views from one end
 * of the lists to the other, adds views when the incoming block needs more, rebinds them and
 * destroys the surplus. BlockItems must be assigned before ShowAll or ShowSelectedItem, since its
 * setter computes the offsets that positioning reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Jaltalia.Toc
{
    public class ScrollViewController : MonoBehaviour
    {
        /// <summary>
        /// Each prefab must carry the component fetched from it: Block, Chapter, Section (with a
        /// TermsPanel that hosts term views) or TermButton.
        /// </summary>
        [SerializeField] GameObject blockPrefab;
        [SerializeField] GameObject chapterPrefab;
        [SerializeField] GameObject sectionPrefab;
        [SerializeField] GameObject termPrefab;
        [SerializeField] ScrollRect scrollRect;
        [SerializeField] RectTransform viewport;
        [SerializeField] RectTransform content;
        /// <summary>
        /// Layout in content units: marginTop is the gap above the first block, marginBottom the
        /// gap below the last, space the gap between blocks, and marginLeft the x offset of every
        /// block view.
        /// </summary>
        [SerializeField] float marginTop;
        [SerializeField] float marginLeft = 20f;
        [SerializeField] float space;
        [SerializeField] float marginBottom = 40f;

        /// <summary>
        /// Source data for the whole list; the setter recomputes the offset lists whenever a new
        /// list is assigned, but changing the list in place does not.
        /// </summary>
        List<BlockItem> blockItems;

        /// <summary>
        /// Distance from the content top to each block's top and bottom edge, indexed like
        /// blockItems; the scroll handlers compare these with content.localPosition.y to see which
        /// block has left or re-entered the top.
        /// </summary>
        List<float> blockItemTopPositions = new List<float>();
        List<float> blockItemBottomPositions = new List<float>();

        /// <summary>
        /// Live views in display order, one list per level; the chapters, sections and terms of
        /// each bound block form contiguous runs, which is what lets MoveLast and MoveFirst move a
        /// whole block by rotating a counted number of nodes.
        /// </summary>
        LinkedList<MonoBehaviour> blockItemsLinkedList = new LinkedList<MonoBehaviour>();
        LinkedList<MonoBehaviour> chapterItemsLinkedList = new LinkedList<MonoBehaviour>();
        LinkedList<MonoBehaviour> sectionItemsLinkedList = new LinkedList<MonoBehaviour>();
        LinkedList<MonoBehaviour> termItemsLinkedList = new LinkedList<MonoBehaviour>();

        /// <summary>
        /// Pending recycling steps, drained in order by CustomUpdate so that rotations never
        /// interleave.
        /// </summary>
        Queue<IEnumerator> coroutineQueue = new Queue<IEnumerator>();

        /// <summary>
        /// True only between ShowAll and ShowSelectedItem; it gates both scroll-driven recycling
        /// and a repeat call of ShowAll.
        /// </summary>
        bool enableScrollEvent;

        /// <summary>
        /// Last scroll offset seen, compared with each new one to tell the scroll direction.
        /// </summary>
        float scrolledPosition;

        /// <summary>
        /// Number of blocks kept instantiated at once, including one spare; the window is
        /// blockItems[currentIndex] up to blockItems[currentIndex + maxVisibleItemsCount - 1].
        /// </summary>
        int maxVisibleItemsCount;
        /// <summary>
        /// Index in blockItems of the block bound to the head of blockItemsLinkedList.
        /// </summary>
        int currentIndex;

        /// <summary>
        /// Lets DestroyRemainingItems trim surplus views from whichever end of a list the caller
        /// has just vacated; both instances are bound once in Awake and reused.
        /// </summary>
        delegate void DestroyLinkedListItemDelegate(LinkedList<MonoBehaviour> linkedList);
        DestroyLinkedListItemDelegate destroyFirstLinkedListItemDelegate;
        DestroyLinkedListItemDelegate destroyLastLinkedListItemDelegate;

        public List<BlockItem> BlockItems
        {
            get
            {
                return blockItems;
            }
            set
            {
                blockItems = value;

                // Calculate each item's position.
                CalcItemsPosition();
            }
        }

        // Awake is called when the script instance is being loaded.
        void Awake()
        {
            // The generic helpers bind here with T as MonoBehaviour, matching the delegate's list
            // type.
            destroyFirstLinkedListItemDelegate = DestroyFirstLinkedListItem;
            destroyLastLinkedListItemDelegate = DestroyLastLinkedListItem;
        }

        // Start is called before the first frame update.
        void Start()
        {
            // Captures the starting offset before listening, so the first scroll event has a value
            // to compare against.
            scrolledPosition = GetScrollPosition();
            scrollRect.onValueChanged.AddListener(OnScrollValueChanged);
        }

        // Called when the object becomes enabled and active.
        void OnEnable()
        {
            // Starts the loop that executes queued moves.
            StartCoroutine(CustomUpdate());
        }

        // Custom update event.
        IEnumerator CustomUpdate()
        {
            while (true)
            {
                // Runs every queued move to completion before starting the next, in enqueue order,
                // then waits a frame once the queue is empty.
                while (coroutineQueue.Count > 0)
                {
                    yield return StartCoroutine(coroutineQueue.Dequeue());
                }
                yield return null;
            }
        }

        /// <summary>
        /// Jumps the ScrollRect to the top and walks currentIndex back to zero, enqueuing one
        /// MoveFirst per step so the recycled views are rebound to the first blocks when the queue
        /// runs.
        /// </summary>
        public void ResetScroll()
        {
            scrollRect.verticalNormalizedPosition = 1;
            scrolledPosition = GetScrollPosition();

            // Example: currentIndex 3 with a window of 5 enqueues MoveFirst(7, 2), MoveFirst(6, 1)
            // and MoveFirst(5, 0); each reuses the views of the block leaving the bottom for the
            // block entering the top.
            while (currentIndex > 0)
            {
                currentIndex--;
                coroutineQueue.Enqueue(MoveFirst(currentIndex + maxVisibleItemsCount, currentIndex));
            }
        }

        public void ShowAll()
        {
            // Returns at once while already showing all; ShowSelectedItem clears the flag so a new
            // full show can run.
            if (enableScrollEvent) return;
            enableScrollEvent = true;

            ResetScroll();

            // The window size must be known before the content height is set and the first blocks
            // are built; an empty list gives 0 and builds nothing.
            maxVisibleItemsCount = CalcMaximumVisibleItemsCount();
            content.sizeDelta = new Vector2(content.sizeDelta.x, GetTotalHeight(blockItems));

            // All existing views are detached and destroyed, so the freshly built window starts
            // from empty lists and its runs line up with blocks 0 onward.
            DestroyAllLinkedListItems(termItemsLinkedList);
            DestroyAllLinkedListItems(sectionItemsLinkedList);
            DestroyAllLinkedListItems(chapterItemsLinkedList);
            DestroyAllLinkedListItems(blockItemsLinkedList);

            // Instantiate visible items.
            for (int i = 0; i < maxVisibleItemsCount; i++)
                InstantiatePrefab(i);
        }

        /// <summary>
        /// Replaces the list with one block, trimmed to the chosen chapter and section if given,
        /// reusing existing views and adding views only where a level has too few. Passing no
        /// chapterId shows every chapter.
        /// </summary>
        public void ShowSelectedItem(string blockId, string chapterId = "", string sectionId = "")
        {
            // An unknown blockId gives -1, and the indexing on the next line throws
            // ArgumentOutOfRangeException.
            var blockIndex = blockItems.FindIndex(item => item.Id == blockId);
            var blockItem = blockItems[blockIndex].Clone();

            var chapterIndex = -1;
            if (!string.IsNullOrEmpty(chapterId))
                chapterIndex = blockItems[blockIndex].Chapters.FindIndex(item => item.Id == chapterId);

            // A sectionId is only meaningful together with a chapterId, because its lookup indexes
            // the chapter found by chapterIndex.
            var sectionIndex = -1;
            if (!string.IsNullOrEmpty(sectionId))
                sectionIndex = blockItems[blockIndex].Chapters[chapterIndex].Sections.FindIndex(item => item.Id == sectionId);

            // Instantiate blocks.
            if (blockItemsLinkedList.Count == 0)
            {
                // A block view is created only when none survives; otherwise the head view is
                // reused by UpdateViewsFromFirst.
                var blockView = Instantiate(blockPrefab, content).GetComponent<Block>();
                blockItemsLinkedList.AddLast(blockView);
            }

            // Instantiate chapters.
            if (chapterIndex != -1)
            {
                // The chosen chapter's clone is added to the block clone, and the later steps
                // address it as Chapters[0].
                blockItem.Chapters.Add(blockItems[blockIndex].Chapters[chapterIndex].Clone());
                if (chapterItemsLinkedList.Count == 0)
                    InstantiateAndAddItemsToLast<Chapter>(chapterPrefab, chapterItemsLinkedList, 1);
            }
            else
            {
                // With no chapter chosen every chapter is shown, so the chapter list is grown to
                // at least their count.
                var chaptersCount = blockItems[blockIndex].Chapters.Count;
                if (chapterItemsLinkedList.Count < chaptersCount)
                    InstantiateAndAddItemsToLast<Chapter>(chapterPrefab, chapterItemsLinkedList, chaptersCount - chapterItemsLinkedList.Count);

                blockItem.Chapters = blockItems[blockIndex].Chapters;
            }

            // Instantiate sections.
            if (sectionIndex != -1)
            {
                // Only the chosen section is shown under the chosen chapter, so a single section
                // view is enough.
                if (sectionItemsLinkedList.Count == 0)
                    InstantiateAndAddItemsToLast<Section>(sectionPrefab, sectionItemsLinkedList, 1);

                blockItem.Chapters[0].Sections.Add(blockItems[blockIndex].Chapters[chapterIndex].Sections[sectionIndex].Clone());
            }
            else if (chapterIndex != -1)
            {
                // A chosen chapter without a chosen section shows all of that chapter's sections.
                var sectionsCount = blockItems[blockIndex].Chapters[chapterIndex].Sections.Count;
                if (sectionItemsLinkedList.Count < sectionsCount)
                    InstantiateAndAddItemsToLast<Section>(sectionPrefab, sectionItemsLinkedList, sectionsCount - sectionItemsLinkedList.Count);

                blockItem.Chapters[0].Sections = blockItems[blockIndex].Chapters[chapterIndex].Sections;
            }
            else
            {
                // With all chapters shown, section views must cover every section in the block;
                // for example, chapters with 2 and 3 sections need 5.
                var sectionsCount = blockItems[blockIndex].Chapters.Sum(chapter => chapter.Sections.Count);
                if (sectionItemsLinkedList.Count < sectionsCount)
                    InstantiateAndAddItemsToLast<Section>(sectionPrefab, sectionItemsLinkedList, sectionsCount - sectionItemsLinkedList.Count);

                for (var i = 0; i < blockItems[blockIndex].Chapters.Count; i++)
                    blockItem.Chapters[i].Sections = blockItems[blockIndex].Chapters[i].Sections;
            }

            // Instantiate term buttons.
            if (chapterIndex != -1)
            {
                // Term views follow the same narrowing: the chosen section's terms, all terms of
                // the chosen chapter, or all terms in the block.
                if (sectionIndex != -1)
                {
                    var termItems = blockItems[blockIndex].Chapters[chapterIndex].Sections[sectionIndex].Terms;
                    if (termItemsLinkedList.Count < termItems.Count)
                        InstantiateAndAddItemsToLast<TermButton>(termPrefab, termItemsLinkedList, termItems.Count - termItemsLinkedList.Count);

                    blockItem.Chapters[0].Sections[0].Terms = termItems;
                }
                else
                {
                    var termsCount = blockItems[blockIndex].Chapters[chapterIndex].Sections.Sum(section => section.Terms.Count);
                    if (termItemsLinkedList.Count < termsCount)
                        InstantiateAndAddItemsToLast<TermButton>(termPrefab, termItemsLinkedList, termsCount - termItemsLinkedList.Count);

                    for (var i = 0; i < blockItems[blockIndex].Chapters[chapterIndex].Sections.Count; i++)
                        blockItem.Chapters[0].Sections[i].Terms = blockItems[blockIndex].Chapters[chapterIndex].Sections[i].Terms;
                }
            }
            else
            {
                var termsCount = blockItems[blockIndex].Chapters.Sum(chapter => chapter.Sections.Sum(section => section.Terms.Count));
                if (termItemsLinkedList.Count < termsCount)
                    InstantiateAndAddItemsToLast<TermButton>(termPrefab, termItemsLinkedList, termsCount - termItemsLinkedList.Count);

                for (var i = 0; i < blockItems[blockIndex].Chapters.Count; i++)
                    for (var j = 0; j < blockItems[blockIndex].Chapters[i].Sections.Count; j++)
                        blockItem.Chapters[i].Sections[j].Terms = blockItems[blockIndex].Chapters[i].Sections[j].Terms;
            }

            // Heights are computed for this single trimmed block only, so the content shrinks to
            // fit it.
            var partialBlockItems = new List<BlockItem>(1);
            partialBlockItems.Add(blockItem);
            content.sizeDelta = new Vector2(content.sizeDelta.x, GetTotalHeight(partialBlockItems));
            // Moves queued against the previous window are dropped, since they would rotate views
            // that are rebound below.
            coroutineQueue.Clear();
            currentIndex = 0;
            // With a window of one and currentIndex 0, DestroyRemainingItems counts only the views
            // this block needs.
            maxVisibleItemsCount = 1;
            // Stops scroll events from recycling views while one block is shown, and lets ShowAll
            // run again.
            enableScrollEvent = false;

            ResetScroll();
            // Binds the head runs of each list to the trimmed block; any surplus sits at the tail,
            // which the next call removes from the end.
            UpdateViewsFromFirst(blockItem, 0);
            DestroyRemainingItems(currentIndex, partialBlockItems, destroyLastLinkedListItemDelegate);
        }

        /// <summary>
        /// Destroys views beyond what the current window needs, level by level, through the given
        /// delegate so the surplus is taken from the end the caller vacated. Views are counted
        /// rather than matched, so this relies on the bound runs lying at the other end.
        /// </summary>
        void DestroyRemainingItems(int currentIndex, List<BlockItem> blockItems, DestroyLinkedListItemDelegate destroyLinkedListItemDelegate)
        {
            // Throws if the window runs past the list end; the bound checks at the top of MoveLast
            // and MoveFirst keep their windows inside it.
            var blockItemsInViewport = blockItems.GetRange(currentIndex, maxVisibleItemsCount);

            // Delete remaining block Items.
            var blockItemsCount = blockItemsInViewport.Count;
            var prevBlockItemsCount = blockItemsLinkedList.Count;

            if (prevBlockItemsCount > blockItemsCount)
            {
                for (var i = blockItemsCount; i < prevBlockItemsCount; i++)
                {
                    destroyLinkedListItemDelegate(blockItemsLinkedList);
                }
            }

            // Delete remaining chapter items.
            var chapterItemsCount = blockItemsInViewport.Sum(block => block.Chapters.Count);
            // Example: a window of blocks with 3 and 2 chapters needs 5 chapter views; with 7 in
            // the list, two are destroyed.
            var prevChapterItemsCount = chapterItemsLinkedList.Count;

            if (prevChapterItemsCount > chapterItemsCount)
            {
                for (var i = chapterItemsCount; i < prevChapterItemsCount; i++)
                {
                    destroyLinkedListItemDelegate(chapterItemsLinkedList);
                }
            }

            // Delete remaining section items.
            var sectionItemsCount = blockItemsInViewport.Sum(block => block.Chapters.Sum(chapter => chapter.Sections.Count));
            var prevSectionItemsCount = sectionItemsLinkedList.Count;

            if (prevSectionItemsCount > sectionItemsCount)
            {
                for (var i = sectionItemsCount; i < prevSectionItemsCount; i++)
                {
                    destroyLinkedListItemDelegate(sectionItemsLinkedList);
                }
            }

            // Delete remaining term items.
            var termItemsCount = blockItemsInViewport.Sum(block => block.Chapters.Sum(chapter => chapter.Sections.Sum(section => section.Terms.Count)));
            var prevTermItemsCount = termItemsLinkedList.Count;

            if (prevTermItemsCount > termItemsCount)
            {
                for (var i = termItemsCount; i < prevTermItemsCount; i++)
                {
                    destroyLinkedListItemDelegate(termItemsLinkedList);
                }
            }
        }

        /// <summary>
        /// Estimates how many blocks can be visible at once by filling the viewport with the
        /// smallest block height, counting the partly visible block and one spare, capped at the
        /// number of blocks.
        /// </summary>
        int CalcMaximumVisibleItemsCount()
        {
            if (blockItems.Count == 0) return 0;

            // Contain one spare item.
            var maximumVisibleItemsCount = 1;

            // Calculate the height of a minimum size block.
            var minimumBlockHeight = blockItems.Min(item => item.TotalSize.y);

            var length = viewport.rect.height - marginTop;

            // Each pass adds one block, and the pass that overshoots still counts because that
            // block is partly visible. Example: viewport 1000, marginTop 0, smallest block 300 and
            // space 20 leave 680, 360, 40 and then -280, giving 1 + 4 = 5, or fewer if the list is
            // shorter.
            for (var i = 0; i < blockItems.Count; i++)
            {
                length -= minimumBlockHeight + space;
                if (length < 0)
                {
                    maximumVisibleItemsCount++;
                    break;
                }
                else
                {
                    maximumVisibleItemsCount++;
                }
            }

            return Math.Min(maximumVisibleItemsCount, blockItems.Count);
        }

        /// <summary>
        /// Fills the offset lists from the block heights in a single pass.
        /// </summary>
        void CalcItemsPosition()
        {
            var length = 0f;

            blockItemTopPositions.Clear();
            blockItemBottomPositions.Clear();

            for (var i = 0; i < blockItems.Count; i++)
            {
                // Each top adds the previous block's height plus space. Example: marginTop 10,
                // heights 100 and 50 and space 5 give tops 10 and 115 and bottoms 110 and 165.
                length += (i == 0) ? marginTop : blockItems[i - 1].TotalSize.y + space;

                blockItemTopPositions.Add(length);
                blockItemBottomPositions.Add(length + blockItems[i].TotalSize.y);
            }
        }

        /// <summary>
        /// Content height is both margins, all block heights and one gap between each pair.
        /// Example: blocks of 100 and 50 with margins 10 and 40 and space 5 give 205.
        /// </summary>
        float GetTotalHeight(List<BlockItem> blockItems)
        {
            return marginTop + marginBottom + blockItems.Sum(item => item.TotalSize.y) + space * (blockItems.Count - 1);
        }

        /// <summary>
        /// Negated so blocks are placed downward from the content origin.
        /// </summary>
        float GetItemPosition(int index)
        {
            return -blockItemTopPositions[index];
        }

        /// <summary>
        /// Instantiate and update a prefab.
        /// </summary>
        void InstantiatePrefab(int index)
        {
            // Builds a full view tree for one block, parenting each view under its owner and
            // appending to the lists depth-first, the same order UpdateViewsFromFirst walks. Each
            // term view is filled before its section, and each section before its chapter.
            var blockView = Instantiate(blockPrefab, content).GetComponent<Block>();
            blockView.transform.localPosition = new Vector3(marginLeft, GetItemPosition(index), 0);
            blockItemsLinkedList.AddLast(blockView);

            // Update the block view.
            blockView.UpdateView(blockItems[index]);

            foreach (var chapter in blockItems[index].Chapters)
            {
                var chapterView = Instantiate(chapterPrefab, blockView.transform).GetComponent<Chapter>();
                chapterItemsLinkedList.AddLast(chapterView);

                foreach (var section in chapter.Sections)
                {
                    var sectionView = Instantiate(sectionPrefab, chapterView.transform).GetComponent<Section>();
                    sectionItemsLinkedList.AddLast(sectionView);

                    foreach (var term in section.Terms)
                    {
                        var termView = Instantiate(termPrefab, sectionView.TermsPanel.transform).GetComponent<TermButton>();
                        termItemsLinkedList.AddLast(termView);

                        termView.UpdateView(term);
                    }

                    sectionView.UpdateView(section);
                }

                chapterView.UpdateView(chapter);
            }
        }

        /// <summary>
        /// Returns the current scroll position.
        /// </summary>
        float GetScrollPosition()
        {
            // The offset is measured up from the bottom: a normalized value of 1 (top) gives the
            // full scrollable range, and 0 gives 0.
            return (content.rect.height - viewport.rect.height) * scrollRect.verticalNormalizedPosition;
        }

        void OnScrollValueChanged(Vector2 scrollPosition)
        {
            if (!enableScrollEvent) return;

            var position = (content.rect.height - viewport.rect.height) * scrollPosition.y;

            // A larger value means the content moved toward its top, so blocks may re-enter above;
            // a smaller one means blocks may have left the top.
            if (position > scrolledPosition)
            {
                ScrollUp();
            }
            else if (position < scrolledPosition)
            {
                ScrollDown();
            }

            scrolledPosition = position;
        }

        /// <summary>
        /// Advances past every block whose bottom edge is now above the visible top, so a fast
        /// scroll can enqueue several moves at once. Example: bottoms 110 and 165 with content y
        /// 120 moves block 0 out and enqueues MoveLast(0, maxVisibleItemsCount).
        /// </summary>
        void ScrollDown()
        {
            var startPosition = content.localPosition.y;
            while (blockItemBottomPositions[currentIndex] < startPosition)
            {
                currentIndex++;
                coroutineQueue.Enqueue(MoveLast(currentIndex - 1, currentIndex + maxVisibleItemsCount - 1));
            }
        }

        void ScrollUp()
        {
            // Steps back while the previous block's bottom is again below the visible top,
            // recycling the views of the block at the window end for it.
            var startPosition = content.localPosition.y;
            while (currentIndex > 0 && blockItemBottomPositions[currentIndex - 1] > startPosition)
            {
                currentIndex--;
                coroutineQueue.Enqueue(MoveFirst(currentIndex + maxVisibleItemsCount, currentIndex));
            }
        }

        /// <summary>
        /// Move an item from the first to the last.
        /// </summary>
        IEnumerator MoveLast(int sourceIndex, int targetIndex)
        {
            // When no block exists past the list end the window is left as is; this also keeps the
            // window that DestroyRemainingItems reads inside the list.
            if (targetIndex > blockItems.Count - 1) yield break;

            // Rotate block items.
            RotateLinkedListToLast(blockItemsLinkedList, 1);

            // Rotate chapter items.
            var chaptersCount = blockItems[sourceIndex].Chapters.Count;
            // The outgoing block's views sit at the head. If the incoming block needs more, new
            // views are added at the head so the rotation carries exactly nextChaptersCount views
            // to the tail; if it needs fewer, the surplus stays at the head for the first-item
            // delegate to remove.
            var nextChaptersCount = blockItems[targetIndex].Chapters.Count;
            if (chaptersCount < nextChaptersCount)
                InstantiateAndAddItemsToFirst<Chapter>(chapterPrefab, chapterItemsLinkedList, nextChaptersCount - chaptersCount);

            RotateLinkedListToLast(chapterItemsLinkedList, nextChaptersCount);

            // Rotate section items.
            var sectionsCount = blockItems[sourceIndex].Chapters.Sum(chapter => chapter.Sections.Count);
            var nextSectionsCount = blockItems[targetIndex].Chapters.Sum(chapter => chapter.Sections.Count);
            if (sectionsCount < nextSectionsCount)
                InstantiateAndAddItemsToFirst<Section>(sectionPrefab, sectionItemsLinkedList, nextSectionsCount - sectionsCount);

            RotateLinkedListToLast(sectionItemsLinkedList, nextSectionsCount);

            // Rotate term items.
            var termsCount = blockItems[sourceIndex].Chapters.Sum(chapter => chapter.Sections.Sum(section => section.Terms.Count));
            var nextTermsCount = blockItems[targetIndex].Chapters.Sum(chapter => chapter.Sections.Sum(section => section.Terms.Count));
            if (termsCount < nextTermsCount)
                InstantiateAndAddItemsToFirst<TermButton>(termPrefab, termItemsLinkedList, nextTermsCount - termsCount);

            RotateLinkedListToLast(termItemsLinkedList, nextTermsCount);

            // Update all visible views.
            UpdateViewsFromLast(blockItems[targetIndex], targetIndex);

            // Delete nonvisible items.
            DestroyRemainingItems(sourceIndex + 1, blockItems, destroyFirstLinkedListItemDelegate);

            yield break;
        }

        /// <summary>
        /// Move an item from the last to the first.
        /// </summary>
        IEnumerator MoveFirst(int sourceIndex, int targetIndex)
        {
            // Matches the early exit of MoveLast: when the block at the window end was never
            // bound, there are no views to move, so nothing changes.
            if (sourceIndex > blockItems.Count - 1) yield break;

            // Rotate block items.
            RotateLinkedListToFirst(blockItemsLinkedList, 1);

            // Rotate chapter items.
            var chaptersCount = blockItems[sourceIndex].Chapters.Count;
            var nextChaptersCount = blockItems[targetIndex].Chapters.Count;
            // Mirrors MoveLast: the outgoing block's views sit at the tail, so extra views are
            // added there and the rotation carries nextChaptersCount of them to the head, while
            // any surplus stays at the tail for the last-item delegate.
            if (chaptersCount < nextChaptersCount)
                InstantiateAndAddItemsToLast<Chapter>(chapterPrefab, chapterItemsLinkedList, nextChaptersCount - chaptersCount);

            RotateLinkedListToFirst(chapterItemsLinkedList, nextChaptersCount);

            // Rotate section items.
            var sectionsCount = blockItems[sourceIndex].Chapters.Sum(chapter => chapter.Sections.Count);
            var nextSectionsCount = blockItems[targetIndex].Chapters.Sum(chapter => chapter.Sections.Count);
            if (sectionsCount < nextSectionsCount)
                InstantiateAndAddItemsToLast<Section>(sectionPrefab, sectionItemsLinkedList, nextSectionsCount - sectionsCount);

            RotateLinkedListToFirst(sectionItemsLinkedList, nextSectionsCount);

            // Rotate term items.
            var termsCount = blockItems[sourceIndex].Chapters.Sum(chapter => chapter.Sections.Sum(section => section.Terms.Count));
            var nextTermsCount = blockItems[targetIndex].Chapters.Sum(chapter => chapter.Sections.Sum(section => section.Terms.Count));
            if (termsCount < nextTermsCount)
                InstantiateAndAddItemsToLast<TermButton>(termPrefab, termItemsLinkedList, nextTermsCount - termsCount);

            RotateLinkedListToFirst(termItemsLinkedList, nextTermsCount);

            // Update all visible views.
            UpdateViewsFromFirst(blockItems[targetIndex], targetIndex);

            // Delete nonvisible items.
            // targetIndex refers to the number of 'block' items to remain on start,
            // but each rest of levels refers to actual number of items. Because we just
            // updated visible items starting from the top.
            DestroyRemainingItems(targetIndex, blockItems, destroyLastLinkedListItemDelegate);

            yield break;
        }

        /// <summary>
        /// Binds the head block view and the head runs of the other lists to blockItem, placing the
        /// block at blockIndex's offset. Nodes are taken forward in data order, and each list must
        /// hold at least as many nodes as the block needs at that level.
        /// </summary>
        void UpdateViewsFromFirst(BlockItem blockItem, int blockIndex)
        {
            var blockView = blockItemsLinkedList.First.Value as Block;
            blockView.transform.localPosition = new Vector3(marginLeft, GetItemPosition(blockIndex), 0);
            blockView.UpdateView(blockItem);

            var chapterNode = chapterItemsLinkedList.First;
            var sectionNode = sectionItemsLinkedList.First;
            var termNode = termItemsLinkedList.First;

            for (var i = 0; i < blockItem.Chapters.Count; i++)
            {
                var chapterView = chapterNode.Value as Chapter;
                var chapter = blockItem.Chapters[i];
                // Passing false keeps the view's local layout values when it moves under a new
                // parent; views made by the InstantiateAndAdd helpers arrive here without one.
                chapterView.transform.SetParent(blockView.transform, false);
                chapterNode = chapterNode.Next;

                for (var j = 0; j < chapter.Sections.Count; j++)
                {
                    var sectionView = sectionNode.Value as Section;
                    var section = chapter.Sections[j];
                    sectionView.transform.SetParent(chapterView.transform, false);
                    sectionNode = sectionNode.Next;

                    for (var k = 0; k < section.Terms.Count; k++)
                    {
                        var termView = termNode.Value as TermButton;
                        termView.transform.SetParent(sectionView.TermsPanel.transform, false);
                        termNode = termNode.Next;

                        termView.UpdateView(section.Terms[k], k);
                    }

                    sectionView.UpdateView(section, j);
                }

                chapterView.UpdateView(chapter, i);
            }
        }


        /// <summary>
        /// Binds the tail runs to the incoming block while walking each list backward, so chapter 0
        /// takes the last node; every view is reparented and passed its index within its parent.
        /// </summary>
        void UpdateViewsFromLast(BlockItem blockItem, int blockIndex)
        {
            var blockView = blockItemsLinkedList.Last.Value as Block;
            blockView.transform.localPosition = new Vector3(marginLeft, GetItemPosition(blockIndex), 0);
            blockView.UpdateView(blockItem);

            var chapterNode = chapterItemsLinkedList.Last;
            var sectionNode = sectionItemsLinkedList.Last;
            var termNode = termItemsLinkedList.Last;

            for (var i = 0; i < blockItem.Chapters.Count; i++)
            {
                var chapterView = chapterNode.Value as Chapter;
                var chapter = blockItem.Chapters[i];
                chapterView.transform.SetParent(blockView.transform, false);
                chapterNode = chapterNode.Previous;

                for (var j = 0; j < chapter.Sections.Count; j++)
                {
                    var sectionView = sectionNode.Value as Section;
                    var section = chapter.Sections[j];
                    sectionView.transform.SetParent(chapterView.transform, false);
                    sectionNode = sectionNode.Previous;

                    for (var k = 0; k < section.Terms.Count; k++)
                    {
                        var termView = termNode.Value as TermButton;
                        termView.transform.SetParent(sectionView.TermsPanel.transform, false);
                        termNode = termNode.Previous;

                        termView.UpdateView(section.Terms[k], k);
                    }

                    sectionView.UpdateView(section, j);
                }

                chapterView.UpdateView(chapter, i);
            }
        }

        /// <summary>
        /// Instantiates the prefab to the linkedList's first and then add the prefab's component to the linkedList.
        /// </summary>
        static void InstantiateAndAddItemsToFirst<T>(GameObject prefab, LinkedList<MonoBehaviour> linkedList, int itemsCount) where T : MonoBehaviour
        {
            // Views are created without a parent; UpdateViewsFromFirst or UpdateViewsFromLast
            // reparents them when binding.
            for (var i = 0; i < itemsCount; i++)
            {
                var component = Instantiate(prefab).GetComponent<T>();
                linkedList.AddFirst(component);
            }
        }

        /// <summary>
        /// Instantiates the prefab to the linkedList's last and then add the prefab's component to the linkedList.
        /// </summary>
        static void InstantiateAndAddItemsToLast<T>(GameObject prefab, LinkedList<MonoBehaviour> linkedList, int itemsCount) where T : MonoBehaviour
        {
            for (var i = 0; i < itemsCount; i++)
            {
                var component = Instantiate(prefab).GetComponent<T>();
                linkedList.AddLast(component);
            }
        }

        /// <summary>
        /// Moves the tail item to the front from the end to rotate item movement.
        /// </summary>
        static void RotateLinkedListToFirst<T>(LinkedList<T> linkedList, int count)
        {
            // Moves the node objects themselves, so no new nodes are allocated; a count of 0
            // leaves the list unchanged.
            for (var i = 0; i < count; i++)
            {
                var tail = linkedList.Last;
                linkedList.RemoveLast();
                linkedList.AddFirst(tail);
            }
        }

        /// <summary>
        /// Moves the head item to the end from the front to rotate item movement.
        /// </summary>
        static void RotateLinkedListToLast<T>(LinkedList<T> linkedList, int count)
        {
            for (var i = 0; i < count; i++)
            {
                var head = linkedList.First;
                linkedList.RemoveFirst();
                linkedList.AddLast(head);
            }
        }

        /// <summary>
        /// Destroys the first item of the linked list.
        /// </summary>
        static void DestroyFirstLinkedListItem<T>(LinkedList<T> linkedList) where T : MonoBehaviour
        {
            var component = linkedList.First.Value;
            linkedList.RemoveFirst();
            // Detached first because Destroy only takes effect later in the frame; until then the
            // view would still count as a child of its parent.
            component.transform.SetParent(null, false);
            Destroy(component.gameObject);
        }

        /// <summary>
        /// Destroys the last item of the linked list.
        /// </summary>
        static void DestroyLastLinkedListItem<T>(LinkedList<T> linkedList) where T : MonoBehaviour
        {
            var component = linkedList.Last.Value;
            linkedList.RemoveLast();
            component.transform.SetParent(null, false);
            Destroy(component.gameObject);
        }

        /// <summary>
        /// Destroys all items of the linked list.
        /// </summary>
        static void DestroyAllLinkedListItems<T>(LinkedList<T> linkedList) where T : MonoBehaviour
        {
            // Uses the same detach-then-destroy steps as the single-item helpers, then clears the
            // emptied list.
            for (var node = linkedList.First; node != null; node = node.Next)
            {
                node.Value.transform.SetParent(null, false);
                Destroy(node.Value.gameObject);
            }
            linkedList.Clear();
        }

        // Called when the MonoBehaviour will be destroyed.
        void OnDestroy()
        {

        }
    }
}
