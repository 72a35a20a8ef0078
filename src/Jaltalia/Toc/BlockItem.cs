using System.Collections.Generic;
using UnityEngine;

namespace Jaltalia.Toc
{
    /// <summary>
    /// Layout data for one block: a name header above its chapters, stacked like the sections of
    /// a ChapterItem.
    /// </summary>
    public class BlockItem : IItemData, ICloneable<BlockItem>
    {
        private const float WIDTH = 1647f;
        private const float HEIGHT = 100f;
        private const float CHAPTER_SPACE = 5f;

        public string Id { get; private set; }
        public string Name { get; private set; }

        public List<ChapterItem> Chapters { get; set; }
        /// <summary>
        /// Computed once and cached, with zero meaning "not yet computed"; later changes to
        /// Chapters are not reflected.
        /// </summary>
        public Vector2 TotalSize
        {
            get
            {
                if (totalSize == Vector2.zero)
                {
                    totalSize = GetTotalSize();
                }
                return totalSize;
            }
        }

        Vector2 totalSize = Vector2.zero;

        public BlockItem(string id, string name, List<ChapterItem> chapters)
        {
            Id = id;
            Name = name;
            Chapters = chapters;
        }

        /// <summary>
        /// The header plus each chapter's height and 5 of space: two chapters of 405 give
        /// 100 + 810 + 10 = 920.
        /// </summary>
        private Vector2 GetTotalSize()
        {
            float chapterSizeY = 0f;
            foreach (ChapterItem c in Chapters)
            {
                chapterSizeY += c.TotalSize.y + CHAPTER_SPACE;
            }
            return new Vector2(WIDTH, HEIGHT + chapterSizeY);
        }

        public BlockItem Clone()
        {
            // Same block with an empty chapter list, which ShowSelectedItem fills before the size
            // is first read.
            return new BlockItem(Id, Name, new List<ChapterItem>(1));
        }
    }
}
