using System;
using UnityEngine;

public static class StringUtils
{

    /// <summary>
    /// Returns true if *string* is null, empty or whitespace
    /// </summary>
    public static bool IsNullEmptyOrWhiteSpace(string content)
    {
        // Null is handled here because TrimFull would throw on null.
        if (String.IsNullOrEmpty(content))
        {
            return true;
        }

        return String.IsNullOrEmpty(TrimFull(content));
    }

    /// <summary>
    /// Trims all kind of empty chars, also whitespace and zero-width chars mixed at either end.
    /// </summary>
    public static string TrimFull(this string source)
    {
        var trimmed = source.Trim().Trim("\ufeff\u200b".ToCharArray());
        return trimmed.Length == source.Length ? trimmed : TrimFull(trimmed);
    }
    
}
