using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Media.SpeechRecognition;

namespace TikOverlay.Stt.WinRt;

/// <summary>
/// Возвращает список language-tag, которые система поддерживает для
/// распознавания речи (topic languages). При ошибке — пустой список.
/// </summary>
public static class InstalledLanguageProbe
{
    /// <summary>
    /// Returns only non-blank tags; any failure while enumerating yields an empty list rather than
    /// throwing, so callers must treat empty as "unknown", not "none installed".
    /// </summary>
    public static IReadOnlyList<string> List()
    {
        try
        {
            return SpeechRecognizer.SupportedTopicLanguages
                .Select(l => l.LanguageTag)
                .Where(t => !string.IsNullOrWhiteSpace(t))
                .ToList();
        }
        catch
        {
            return Array.Empty<string>();
        }
    }
}
