/*
 * Holds rawText and text strings whose setters are limited to this assembly.
 */
using UnityEngine;

namespace RichTextUtils
{
    public class RichTextData
    {
        public string rawText { get; internal set; }

        public string text { get; internal set; }
    }
}
