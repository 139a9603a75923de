/*
 * Serializable record that pairs a numeric ID with a title string.
 */
using System;

namespace BRITENEX.DataModel
{

    [Serializable]
    public class Content
    {
        public long ID { get; set; }
        public string Title { get; set; }
    }

}
