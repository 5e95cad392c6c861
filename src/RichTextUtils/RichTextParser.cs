/*
 * Declares RichTextParser, whose Parse method takes a string and has an empty body.
 */
namespace RichTextUtils
{
    public class RichTextParser
    {
        public void Parse(string text)
        {

        }
    }
}
