/*
 * Holds one term for the table of contents: its display name, lock flag and the workbook, block,
 * chapter, section and term model objects it came from. Every term button has the same fixed size.
 * TermObject is set from outside once the button exists, and Workbook.GetTermButton reads it back.
 */
using UnityEngine;

namespace Jaltalia.Toc
{
    using Model = Jaltalia.Model;

    /// <summary>
    /// Termの情報を保持するオブジェクト
    /// </summary>
    public class TermItem : IItemData
    {
        const float WIDTH = 821;
        const float HEIGHT = 102;

        /// <summary>
        /// Two terms side by side with SectionItem's 5 gap fill its width: 821 × 2 + 5 = 1647.
        /// </summary>
        public Vector2 TotalSize { get => new Vector2(WIDTH, HEIGHT); }

        /// <summary>
        /// 識別子
        /// </summary>
        public string Id { get => Term.term_id; }

        /// <summary>
        /// Termオブジェクトの名称
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// TermオブジェクトがロックごしになっているかどうかのBool値
        /// </summary>
        public bool IsLocked { get; private set; }

        /// <summary>
        /// Workbook
        /// </summary>
        public Model.Workbook Workbook { get; private set; }

        /// <summary>
        /// Block
        /// </summary>
        public Model.Block Block { get; private set; }

        /// <summary>
        /// Chapter
        /// </summary>
        public Model.Chapter Chapter { get; private set; }

        /// <summary>
        /// Section
        /// </summary>
        public Model.Section Section { get; private set; }

        /// <summary>
        /// Term
        /// </summary>
        public Model.Term Term { get; private set; }

        /// <summary>
        /// TermButtonオブジェクト
        /// </summary>
        public TermButton TermObject { get; set; }

        /// <summary>
        /// Id reads Term.term_id, so term must not be null; Name is stored as passed.
        /// </summary>
        public TermItem(string name, Model.Workbook workbook, Model.Block block, Model.Chapter chapter, Model.Section section, Model.Term term, bool isLocked)
        {
            Name = name;
            Workbook = workbook;
            Block = block;
            Chapter = chapter;
            Section = section;
            Term = term;
            IsLocked = isLocked;
        }

        /// <summary>
        /// TermオブジェクトのSizeを取得する
        /// </summary>
        /// <returns>TermオブジェクトのSize</returns>
        public static Vector2 GetSize()
        {
            return new Vector2(WIDTH, HEIGHT);
        }
    }
}
