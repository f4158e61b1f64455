using System;
using System.Runtime.InteropServices;
using Windows.Globalization;
using Windows.Media.SpeechRecognition;

namespace TikOverlay.Stt.WinRt;

/// <summary>
/// Пытается создать SpeechRecognizer(Language(requested)).
/// При неудаче fallback на default SpeechRecognizer (current Windows display
/// language).
/// </summary>
internal static class LanguagePackResolver
{
    /// <param name="requestedLanguageTag">BCP-47 тэг, например "uk-UA".</param>
    /// <returns>
    /// Recognizer + actual language tag (может отличаться если fallback).
    /// </returns>
    public static ResolvedRecognizer Resolve(string requestedLanguageTag)
    {
        // Only ArgumentException and COMException trigger the fallback; any other exception
        // propagates to the caller. The fallback constructor itself is not guarded.
        try
        {
            var lang = new Language(requestedLanguageTag);
            var rec = new SpeechRecognizer(lang);
            return new ResolvedRecognizer(rec, lang, IsFallback: false);
        }
        catch (Exception ex) when (ex is ArgumentException
                                 || ex is COMException)
        {
            // Fallback на current display-language SR.
            var rec = new SpeechRecognizer();
            // ActualLanguage comes from the recognizer, so it may differ from the requested tag;
            // callers compare via IsFallback rather than the tags.
            return new ResolvedRecognizer(rec, rec.CurrentLanguage, IsFallback: true);
        }
    }
}

/// <summary>
/// Recognizer ownership passes to the caller, which must dispose it.
/// </summary>
internal sealed record ResolvedRecognizer(
    SpeechRecognizer Recognizer,
    Language ActualLanguage,
    bool IsFallback);
