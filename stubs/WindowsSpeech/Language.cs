// Stand-in for Windows.Globalization.Language, so part 002 builds and runs off Windows.
using System.Text.RegularExpressions;

namespace Windows.Globalization;

/// <summary>A BCP-47 language tag; a malformed tag is refused.</summary>
public sealed class Language
{
    private static readonly Regex TagPattern = new(@"^[A-Za-z]{2,8}(-[A-Za-z0-9]{1,8})*$");

    public Language(string languageTag)
    {
        if (languageTag is null || !TagPattern.IsMatch(languageTag))
        {
            throw new ArgumentException($"'{languageTag}' is not a well-formed language tag.", nameof(languageTag));
        }

        LanguageTag = languageTag;
    }

    public string LanguageTag { get; }
}
