/*
 * Parses a "#RRGGBB" or "#RRGGBBAA" colour string into a Unity Color, scaling each two-digit hex
 * channel to 0..1.
 */
using System;
using UnityEngine;

public static class JTypeParsing
{
    /// <summary>
    /// "#RRGGBB" or "#RRGGBBAA", as the flowers file writes colours.
    /// </summary>
    public static Color ParseColor(string text)
    {
        string hex = text.Trim().TrimStart('#');
        if (hex.Length != 6 && hex.Length != 8)
        {
            throw new FormatException("Not a #RRGGBB or #RRGGBBAA colour: " + text);
        }
        // Each channel is two hex digits over 255, so "#FF8000" gives red 1, green about 0.502 and
        // blue 0.
        Func<int, float> channel = i => Convert.ToInt32(hex.Substring(i, 2), 16) / 255f;
        // A six-digit colour has no alpha digits, so it is fully opaque.
        return new Color(channel(0), channel(2), channel(4), hex.Length == 8 ? channel(6) : 1f);
    }
}
