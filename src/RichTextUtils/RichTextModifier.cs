/*
 * Declares an empty RichTextModifier class in the RichTextUtils namespace.
 */
using UnityEngine;

namespace RichTextUtils
{
    public class RichTextModifier
    {
    }
}
