/*
 * Serializable model of one worksheet. SheetBase holds its fixed layout text, and the two input
 * classes hold the student's answers and the teacher's comments. Initialize pads empty answer and
 * comment lists to one blank entry per heading or content item, which lets the form builder index
 * them by position. GetReadonlyStatus turns the teacher comments into one flag per form section.
 * ConvertToSend packs only the id and the student answers.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class Sheet
{
    public string id;
    public string workbook_id;
    public string block_id;
    public string chapter_id;
    public string section_id;
    public SheetBase sheet_base;
    public SheetStudentInput student_input;
    public SheetTeacherInput teacher_input;

    /// <summary>
    /// The returned object shares this sheet's student_input instance rather than a copy, and
    /// carries no teacher input or layout text.
    /// </summary>
    public SendSheet.SheetToSend ConvertToSend()
    {
        return new SendSheet.SheetToSend()
        {
            id = id,
            student_input = student_input
        };
    }

    /// <summary>
    /// Each list is filled only while it is empty; a list that already has entries is left as is,
    /// even if it is shorter than its headings. All four lists and both input objects must be
    /// non-null, since Count is read on them directly.
    /// </summary>
    public void Initialize()
    {
        if (student_input.outlook_student_inputs.Count == 0)
        {
            foreach (string s in sheet_base.outlook_form_headings)
            {
                student_input.outlook_student_inputs.Add("");
            }
        }
        if (student_input.review_student_inputs.Count == 0)
        {
            foreach (string s in sheet_base.review_form_headings)
            {
                student_input.review_student_inputs.Add("");
            }
        }
        if (student_input.content_student_inputs.Count == 0)
        {
            foreach (SheetBase.Content content in sheet_base.contents)
            {
                var a = new SheetStudentInput.StudentInput();
                a.outlook = "";
                a.review = "";
                student_input.content_student_inputs.Add(a);
            }
        }
        if (teacher_input.content_teacher_inputs.Count == 0)
        {
            foreach (SheetBase.Content content in sheet_base.contents)
            {
                teacher_input.content_teacher_inputs.Add("");
            }
        }
    }

    /// <summary>
    /// Returns content count plus two flags, ordered outlook, each content, review. Sections are
    /// scanned from review back to outlook; every section up to and including the latest non-null,
    /// non-empty teacher comment gets false, and those after it get true. Example: outlook "x",
    /// contents ["", "y", ""], review "" gives [false, false, false, true, true].
    /// </summary>
    public List<bool> GetReadonlyStatus()
    {
        var res = new List<bool>();
        var isFinded = false;
        var list = new List<string>();
        list.Add(teacher_input.review_teacher_input);
        var RevList = new List<string>();
        RevList.AddRange(teacher_input.content_teacher_inputs);
        RevList.Reverse();
        list.AddRange(RevList);
        list.Add(teacher_input.outlook_teacher_input);

        foreach (var item in list)
        {
            if (isFinded)
            {
                res.Add(false);
                continue;
            }
            if (item != null && item != "")
            {
                res.Add(false);
                isFinded = true;
                continue;
            }
            res.Add(true);
        }
        res.Reverse();

        return res;
    }

    [System.Serializable]
    public class SheetBase
    {
        public string title;
        public string question_heading;
        public string question;
        public string outlook_heading;
        public List<string> outlook_form_headings;
        public string contents_heading;
        public List<Content> contents;
        public string review_heading;
        public List<string> review_form_headings;

        public string teacher_input_outlook_heading;
        public List<string> teacher_input_content_headings;
        public string teacher_input_review_heading;
    
        [System.Serializable]
        public class Content
        {
            public string content_question_heading;
            public string content_question;
            public string content_outlook_heading;
            public string content_review_heading;
        }
    }
    [System.Serializable]
    public class SheetStudentInput
    {
        public List<string> outlook_student_inputs;
        public List<StudentInput> content_student_inputs;
        public List<string> review_student_inputs;

        [System.Serializable]
        public class StudentInput
        {
            public string outlook;
            public string review;
        }
    }
    [System.Serializable]
    public class SheetTeacherInput
    {
        public string outlook_teacher_input;
        public List<string> content_teacher_inputs;
        public string review_teacher_input;
    }
}
