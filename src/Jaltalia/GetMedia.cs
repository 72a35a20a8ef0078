/*
 * Serializable data shapes for a media listing, nested three deep: MediaData carries two counts
 * and a list of Media entries, and each Media carries a Meta with type, keyword, width and height.
 */
using System;
using System.Collections.Generic;

namespace Jaltalia
{
    [Serializable]
    public class MediaData
    {
        public int total_for_pagination;
        public int total;
        public List<Media> media;
    }

    [Serializable]
    public class Media
    {
        public string id;
        public string url;
        public int size;
        public string name;
        public string type;
        public Meta meta;
    }

    [Serializable]
    public class Meta
    {
        public string type;
        public string keyword;
        public int width;
        public int height;
    }
}
