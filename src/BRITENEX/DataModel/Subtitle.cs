/*
 * Serializable subtitle record holding a source URL and its text.
 */
using System;
using UnityEngine;
using BRITENEX.Utils;
namespace BRITENEX.DataModel
{
    [System.Serializable]
    public class Subtitle
    {   
        public string SubtitleURL   { get; set; }
        public string Text { get; set; }    
    }
}
