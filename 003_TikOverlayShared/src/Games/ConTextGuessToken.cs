/*
 * Checks guess prefixes and pulls a single-word guess token out of chat input, rune by rune.
 * IsValidPrefix allows at most three runes and none of them may be a letter, number or whitespace.
 * TryExtract applies NFC, trims, and removes a matching prefix. It then cuts non-letter-or-number
 * runes from both ends. It rejects the whole input unless each rune left is a letter, a combining
 * mark after the first rune, or a lone inner hyphen.
 */
using System.Text;

namespace TikOverlay.Shared.Games;

public static class ConTextGuessToken
{
    public const int MaxPrefixRunes = 3;

    public static bool IsValidPrefix(string? prefix)
    {
        // A null prefix is rejected, but an empty string passes with a count of 0.
        if (prefix is null)
        {
            return false;
        }

        int count = 0;
        foreach (Rune rune in prefix.EnumerateRunes())
        {
            if (Rune.IsLetter(rune) || Rune.IsNumber(rune) || Rune.IsWhiteSpace(rune))
            {
                return false;
            }

            count++;
        }

        return count <= MaxPrefixRunes;
    }

    public static bool TryExtract(string input, string? prefix, out string token)
    {
        token = "";
        if (string.IsNullOrEmpty(input))
        {
            return false;
        }

        string value = input.Normalize(NormalizationForm.FormC).Trim();
        if (!string.IsNullOrEmpty(prefix))
        {
            if (!value.StartsWith(prefix, StringComparison.Ordinal))
            {
                return false;
            }
            value = value[prefix.Length..];
        }

        var runes = new List<Rune>(value.Length);
        foreach (Rune rune in value.EnumerateRunes())
        {
            runes.Add(rune);
        }

        int start = 0;
        int end = runes.Count;
        // Digits count as boundary runes here but are not allowed in the loop below, so "abc1"
        // keeps the 1 and is rejected.
        while (start < end && !IsLetterOrNumber(runes[start]))
        {
            start++;
        }

        while (end > start && !IsLetterOrNumber(runes[end - 1]))
        {
            end--;
        }

        if (start == end)
        {
            return false;
        }

        var builder = new StringBuilder(value.Length);
        for (int index = start; index < end; index++)
        {
            Rune rune = runes[index];
            // A hyphen must sit strictly inside and not follow another hyphen: "ab-c" passes,
            // "a--b" fails.
            bool allowed = Rune.IsLetter(rune) ||
                (index > start && IsCombiningMark(rune)) ||
                (rune.Value == '-' && index > start && index < end - 1 && runes[index - 1].Value != '-');
            if (!allowed)
            {
                return false;
            }

            builder.Append(rune.ToString());
        }

        token = builder.ToString();
        return true;
    }

    private static bool IsLetterOrNumber(Rune rune) =>
        Rune.IsLetter(rune) || Rune.IsNumber(rune);

    private static bool IsCombiningMark(Rune rune) =>
        Rune.GetUnicodeCategory(rune) is
            System.Globalization.UnicodeCategory.NonSpacingMark or
            System.Globalization.UnicodeCategory.SpacingCombiningMark;
}
