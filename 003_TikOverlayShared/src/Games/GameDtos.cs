using System.Text.Json.Serialization;

namespace TikOverlay.Shared.Games
{
    // =====================================================================
    // ConText
    // =====================================================================

    /// <summary>
    /// Schwierigkeitsstufen für Con'Text Clash.
    /// </summary>
    [JsonConverter(typeof(NamesOnlyEnumConverter<ConTextDifficulty>))]
    public enum ConTextDifficulty
    {
        /// <summary>
        /// Ordered from easiest to hardest, so numeric comparison follows difficulty.
        /// </summary>
        VeryEasy,
        Easy,
        Medium,
        Hard,
        VeryHard
    }

    // =====================================================================
    // Wortklau
    // =====================================================================

    /// <summary>Startmechanismus der Wortklau-Runde: über Keyboard-Taste oder automatisch</summary>
    [JsonConverter(typeof(NamesOnlyEnumConverter<WokRoundStart>))]
    public enum WokRoundStart
    {
        /// <summary>Spieler muss eine konfigurierte Taste drücken</summary>
        StartKey,
        /// <summary>Runde beginnt automatisch</summary>
        Automatic
    }

    /// <summary>Länge der Fahrstrecke</summary>
    [JsonConverter(typeof(NamesOnlyEnumConverter<WokTrackLength>))]
    public enum WokTrackLength
    {
        /// <summary>
        /// Member names are the wire format through NamesOnlyEnumConverter, so renaming these
        /// German names changes saved settings.
        /// </summary>
        Kurz,
        Mittel,
        Lang
    }

    /// <summary>Hindernis-Dichte auf der Strecke</summary>
    [JsonConverter(typeof(NamesOnlyEnumConverter<WokObstacleDensity>))]
    public enum WokObstacleDensity
    {
        /// <summary>Keine Hindernisse</summary>
        Keine,
        /// <summary>
        /// Members rise in density from Keine, so their numeric order can be compared.
        /// </summary>
        Wenig,
        Mittel,
        Viel
    }

}
