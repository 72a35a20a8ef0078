/*
 * Holds the layout data for one chapter row: its display name, its workbook, block and chapter
 * models, and its section items. The row height is computed lazily from the sections and then
 * cached. GetSize gives the fixed size of the header alone, while TotalSize adds the space for the
 * sections.
 */
using Jaltalia.Model;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Jaltalia.Toc
{
	public class ChapterItem : IItemData, ICloneable<ChapterItem>
	{
        private const float WIDTH = 1647f;
        private const float HEIGHT = 159f;
        private const float SECTION_SPACE = 5f;
        private const float MARGIN_BOTTOM = 36f;

        /// <summary>
        /// Throws if Chapter is null.
        /// </summary>
        public string Id => Chapter.chapter_id;
        public string Name { get; private set; }

        public List<SectionItem> Sections { get; set; }
        public Vector2 TotalSize
        {
            get
            {
                // Vector2.zero marks "not computed yet". The computed height is at least 159 plus
                // the bottom margin, so once it is stored it is never recomputed, and later
                // changes to Sections don't change it.
                if(totalSize == Vector2.zero)
                {
                    totalSize = GetTotalSize();
                }
                return totalSize;
            }
        }
        public Model.Workbook Workbook { get; private set; }
        public Model.Block Block { get; private set; }
        public Model.Chapter Chapter { get; private set; }

        Vector2 totalSize = Vector2.zero;

        public ChapterItem(string name, Model.Workbook workbook, Model.Block block, Model.Chapter chapter, List<SectionItem> sections)
        {
            Name = name;
            Workbook = workbook;
            Block = block;
            Chapter = chapter;
            Sections = sections;
        }

        public static Vector2 GetSize()
        {
            return new Vector2(WIDTH, HEIGHT);
        }

        /// <summary>
        /// セクション分の高さを掛けた値を返却する
        /// </summary>
        /// <returns></returns>
        private Vector2 GetTotalSize()
        {
            float sectionSizeY = 0f;
            foreach(SectionItem s in Sections)
            {
                sectionSizeY += s.TotalSize.y;
            }
            // Worked example: two sections of height 100 give 200 + 5×2 + 36 = 246, so the total
            // is (1647, 159 + 246) = (1647, 405).
            sectionSizeY += (SECTION_SPACE * Sections.Count) + MARGIN_BOTTOM;
            return new Vector2(WIDTH, HEIGHT + sectionSizeY);
        }

        public ChapterItem Clone()
        {
            // Copies the name and the model references but starts with an empty section list, and
            // the cached size is not carried over.
            return new ChapterItem(Name, Workbook, Block, Chapter, new List<SectionItem>(1));
        }
    }
}
