namespace FFXIVEnglishToJapaneseQuickPhrases.Models;

/// <summary>
/// Represents a translation pair containing English and Japanese text with categorization.
/// </summary>
public class TranslationPair
{
    /// <summary>
    /// The English text.
    /// </summary>
    public string English { get; set; } = string.Empty;

    /// <summary>
    /// The Japanese text.
    /// </summary>
    public string Japanese { get; set; } = string.Empty;

    /// <summary>
    /// The category of the translation (e.g., "In Duty", "General Conversation").
    /// </summary>
    public string Category { get; set; } = string.Empty;

    /// <summary>
    /// Optional romanized version of the Japanese text for reference.
    /// </summary>
    public string Romaji { get; set; } = string.Empty;

    /// <summary>
    /// Creates a new TranslationPair instance.
    /// </summary>
    public TranslationPair()
    {
    }

    /// <summary>
    /// Creates a new TranslationPair instance with specified values.
    /// </summary>
    /// <param name="english">The English text.</param>
    /// <param name="japanese">The Japanese text.</param>
    /// <param name="category">The category.</param>
    /// <param name="romaji">The romanized Japanese text (optional).</param>
    public TranslationPair(string english, string japanese, string category, string romaji = "")
    {
        // Values are stored as given. Trimming and empty checks happen in the loader, not here.
        English = english;
        Japanese = japanese;
        Category = category;
        Romaji = romaji;
    }
}
