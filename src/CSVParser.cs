using System;
using System.Collections.Generic;
using System.Reflection;
using System.Globalization;

public static class CSVParser
{
    static bool IsLineValid(string line, char separator)
    {
        // A line without the separator is skipped, so a type with a single field never receives
        // any rows.
        return !string.IsNullOrEmpty(line) && line.IndexOf(separator) != -1;
    }

    static string RemoveComments(string text)
    {
        int index = 0;

        index = text.IndexOf("//");
        while (index != -1)
        {
            // A line comment is removed up to and including the next newline, or to the end of the
            // text when no newline follows.
            int ending = text.IndexOf('\n', index);
            if (ending != -1)
                text = text.Remove(index, ending - index + 1);
            else
                text = text.Remove(index);

            index = text.IndexOf("//");
        }

        index = text.IndexOf("/*");
        while (index != -1)
        {
            int ending = text.IndexOf("*/", index);
            if (ending != -1)
            {
                int breakpoint = text.IndexOf("/*", index + 2);
                while (breakpoint != -1 && breakpoint < ending)
                {
                    ending = text.IndexOf("*/", ending + 2);
                    breakpoint = text.IndexOf("/*", breakpoint + 2);
                }

                text = text.Remove(index, ending - index + 2);
            }
            else
            {
                // An unterminated block comment drops everything from its start to the end of the
                // text.
                text = text.Remove(index);
            }

            index = text.IndexOf("/*");
        }

        return text;
    }

    public static void ParseText<T>(string text, List<T> list, char separator = ',')
    {
        Type curr_type = typeof(T);
        FieldInfo[] fields_info = curr_type.GetFields();

        string new_text = RemoveComments(text);
        string[] lines = new_text.Split('\n');

        foreach (string line in lines)
        {
            if (IsLineValid(line, separator))
            {
                string[] values = line.Split(separator);
                // A line whose value count differs from the field count is skipped.
                if (fields_info.Length == values.Length)
                {
                    // T needs a public parameterless constructor, or must be a struct.
                    T element = (T)Activator.CreateInstance(curr_type);
                    for (int i = 0; i < values.Length; ++i)
                    {
                        FieldInfo f_info = fields_info[i];
                        Type f_type = f_info.FieldType;

                        // Trim also removes a trailing '\r' left by Windows line endings.
                        string value = values[i].Trim();

                        if (f_type.IsEnum)
                        {
                            f_info.SetValue(element, Enum.Parse(f_type, value));
                        }
                        else if (f_type.IsAssignableFrom(typeof(int)))
                        {
                            f_info.SetValue(element, Int32.Parse(value));
                        }
                        else if (f_type.IsAssignableFrom(typeof(float)))
                        {
                            f_info.SetValue(element, Single.Parse(value, CultureInfo.InvariantCulture));
                        }
                        else if (f_type.IsAssignableFrom(typeof(string)))
                        {
                            f_info.SetValue(element, value);
                        }
                    }
                    // Fields of any other type keep their default values.
                    list.Add(element);
                }
            }
        }
    }
}
