/*
 * Serializable request and response shapes for handwriting recognition. RecognizeData carries
 * option strings and the stroke lines, and RecognizeResult returns a code plus candidate texts,
 * each with per-word alternatives.
 */
using System.Collections.Generic;

[System.Serializable]
public class RecognizeData
{
    public bool is_set_all_filters;
    public string recognize_category;
    public string dic_type;
    public string doc_type;
    public string decoding_mode;
    public string direction_mode;
    public string preset_type;
    public string filter_mode;
    public List<Lines> strokes;
}

[System.Serializable]
public class RecognizeResult
{
    public int code;
    public List<Candidates> candidates;
}

[System.Serializable]
public class Candidates
{
    public string text;
    /// <summary>
    /// Scores are kept as strings and are not parsed into numbers here.
    /// </summary>
    public string score;
    public List<CandidateWords> words;
}

[System.Serializable]
public class CandidateWords
{
    public string word;
    public string score;
}
