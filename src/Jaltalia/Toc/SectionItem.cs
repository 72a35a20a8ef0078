/*
 * Holds one section's id, name, sheet id and term items for the table of contents, and works out
 * the section's pixel size. Terms sit two per row, so the height is the rows of term height plus
 * the gaps, plus the header height only when the section has a name. The result is cached on the
 * first read of TotalSize.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Jaltalia.Toc
{
    public class SectionItem : IItemData, ICloneable<SectionItem>
    {
        const float WIDTH = 1647;
        const float HEIGHT = 100;
        const float TERM_SPACE = 5;

        /// <summary>
        /// 識別子
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// Sectionの名称
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Sectionに紐づくTermのリスト
        /// </summary>
        public List<TermItem> Terms { get; set; }

        /// <summary>
        /// Sectionの行列のサイズ
        /// </summary>
        public Vector2 TotalSize
        {
            get
            {
                // Zero marks "not computed". WIDTH keeps any computed size non-zero, so the size
                // is worked out once, and a later change to Terms does not update it.
                if (totalSize == Vector2.zero)
                {
                    totalSize = GetTotalSize();
                }
                return totalSize;
            }
        }

        /// <summary>
        /// sheetId
        /// </summary>
        public string SheetId { get; private set; }

        /// <summary>
        /// Sectionの行列のサイズ
        /// </summary>
        Vector2 totalSize = Vector2.zero;

        public SectionItem(string id, string name, string sheetId, List<TermItem> terms)
        {
            Id = id;
            Name = name;
            SheetId = sheetId;
            Terms = terms;
        }

        /// <summary>
        /// SectionのオブジェクトのSizeを取得する
        /// </summary>
        /// <returns>SectionのオブジェクトのSize</returns>
        public static Vector2 GetSize()
        {
            return new Vector2(WIDTH, HEIGHT);
        }

        /// <summary>
        /// SectionのオブジェクトのSizeを取得する
        /// </summary>
        /// <returns>SectionのオブジェクトのSize</returns>
        private Vector2 GetTotalSize()
        {
            var termButtonSize = TermItem.GetSize();
            // Section内のTermの行数
            decimal rowSectionsCount = Math.Ceiling(Terms.Count / (decimal)2);

            float totalHeight;
            // Sectionの名前がなければ、ヘッダーを表示せずに、その分のheightを縮める
            if (!string.IsNullOrEmpty(Name))
            {
                // Example, 5 terms with a name: 3 × 102 + 5 × 2 + 5 + 100 = 421.
                totalHeight = (float)rowSectionsCount * termButtonSize.y + TERM_SPACE * (float)(rowSectionsCount - 1) + TERM_SPACE + HEIGHT;
            }
            else
            {
                totalHeight = (float)rowSectionsCount * termButtonSize.y + TERM_SPACE * (float)(rowSectionsCount - 1) + TERM_SPACE;
            }
            return new Vector2(WIDTH, totalHeight);
        }

        public SectionItem Clone()
        {
            // The copy shares the same Terms list and computes its own size on first read.
            return new SectionItem(Id, Name, SheetId, Terms);
        }
    }
}
