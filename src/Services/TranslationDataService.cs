using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using FFXIVEnglishToJapaneseQuickPhrases.Models;

namespace FFXIVEnglishToJapaneseQuickPhrases.Services;

/// <summary>
/// Service for managing translation data loaded from TranslationsRaw.txt.
/// Provides lookup and search functionality for English-Japanese translation pairs.
/// </summary>
public class TranslationDataService
{
    /// <summary>
    /// Filled once in the constructor and never changed afterwards, so every query sees the same
    /// data.
    /// </summary>
    private readonly List<TranslationPair> _translations;

    /// <summary>
    /// Initializes a new instance of the TranslationDataService.
    /// Loads translations from the embedded resource file.
    /// </summary>
    public TranslationDataService()
    {
        // Throws InvalidOperationException when neither the embedded resource nor the file yields
        // a phrase, so construction fails instead of producing an empty service.
        _translations = LoadTranslationsFromFile();
    }

    /// <summary>
    /// Gets all loaded translation pairs.
    /// </summary>
    /// <returns>Read-only collection of all translation pairs.</returns>
    public IReadOnlyList<TranslationPair> GetAllTranslations()
    {
        // Returns a read-only view, so callers cannot add or remove phrases.
        return _translations.AsReadOnly();
    }

    /// <summary>
    /// Gets translation pairs filtered by category.
    /// </summary>
    /// <param name="category">The category to filter by.</param>
    /// <returns>Translation pairs in the specified category.</returns>
    public IReadOnlyList<TranslationPair> GetTranslationsByCategory(string category)
    {
        return _translations.Where(t => t.Category.Equals(category, StringComparison.OrdinalIgnoreCase))
                           .ToList()
                           .AsReadOnly();
    }

    /// <summary>
    /// Gets all unique categories from the translation data.
    /// </summary>
    /// <returns>List of unique categories.</returns>
    public IReadOnlyList<string> GetCategories()
    {
        // Unlike GetTranslationsByCategory, this is case-sensitive, so names differing only in
        // case are listed separately.
        return _translations.Select(t => t.Category)
                           .Distinct()
                           .OrderBy(c => c)
                           .ToList()
                           .AsReadOnly();
    }

    /// <summary>
    /// Finds a translation pair by English text.
    /// </summary>
    /// <param name="englishText">The English text to search for.</param>
    /// <returns>The matching translation pair, or null if not found.</returns>
    public TranslationPair? FindTranslationByEnglish(string englishText)
    {
        return _translations.FirstOrDefault(t => t.English.Equals(englishText, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Finds a translation pair by Japanese text.
    /// Compares against non-hyphenated Japanese text without any punctuation.
    /// </summary>
    /// <param name="japaneseText">The Japanese text to search for.</param>
    /// <returns>The matching translation pair, or null if not found.</returns>
    public TranslationPair? FindTranslationByJapanese(string japaneseText)
    {
        // Normalize input text by removing all punctuation
        var normalizedInput = NormalizeText(japaneseText);
        
        // The first matching phrase in load order wins when two phrases normalise to the same
        // text. Every phrase is normalised again on each call.
        return _translations.FirstOrDefault(t => 
        {
            // Normalize phrase text by removing all punctuation
            var normalizedPhrase = NormalizeText(t.Japanese);
            return normalizedPhrase.Equals(normalizedInput, StringComparison.OrdinalIgnoreCase);
        });
    }

    /// <summary>
    /// Finds all translation phrases that appear as substrings within the given message.
    /// </summary>
    /// <param name="messageText">The message text to search within.</param>
    /// <returns>List of translation pairs found in the message, ordered by phrase length (longest first).</returns>
    public List<TranslationPair> FindPartialTranslationsInMessage(string messageText)
    {
        var matches = new List<TranslationPair>();
        // Matching ignores punctuation and spaces. For example, "よろしく、お願い" is compared as
        // "よろしくお願い".
        var normalizedMessage = NormalizeText(messageText);
        
        foreach (var translation in _translations)
        {
            var normalizedPhrase = NormalizeText(translation.Japanese);
            // Each phrase is added at most once, however often it appears in the message.
            if (normalizedMessage.Contains(normalizedPhrase, StringComparison.OrdinalIgnoreCase))
            {
                matches.Add(translation);
            }
        }
        
        // Sort by phrase length (descending) to prioritize longer phrases
        return matches.OrderByDescending(t => t.Japanese.Length).ToList();
    }

    /// <summary>
    /// Finds the longest translation phrase that matches a portion of the message.
    /// </summary>
    /// <param name="messageText">The message text to search within.</param>
    /// <returns>The longest matching translation pair and its position in the message, or null if no match found.</returns>
    public (TranslationPair? match, int startIndex, int endIndex) FindLongestPartialMatch(string messageText)
    {
        var normalizedMessage = NormalizeText(messageText);
        
        TranslationPair? longestMatch = null;
        int startIndex = -1;
        int endIndex = -1;
        
        foreach (var translation in _translations)
        {
            var normalizedPhrase = NormalizeText(translation.Japanese);
            // Only the first occurrence of each phrase in the normalised message is considered.
            var index = normalizedMessage.IndexOf(normalizedPhrase, StringComparison.OrdinalIgnoreCase);
            
            if (index >= 0)
            {
                // Found a match, check if it's the longest so far
                if (longestMatch == null || translation.Japanese.Length > longestMatch.Japanese.Length)
                {
                    longestMatch = translation;
                    // The start and end are converted back to positions in messageText. The end is
                    // exclusive, one past the phrase's last letter or digit.
                    startIndex = FindOriginalIndex(messageText, normalizedMessage, index);
                    endIndex = FindOriginalIndex(messageText, normalizedMessage, index + normalizedPhrase.Length - 1) + 1;
                }
            }
        }
        
        return (longestMatch, startIndex, endIndex);
    }

    /// <summary>
    /// Finds all matching phrases in a message and returns their positions.
    /// </summary>
    /// <param name="messageText">The message text to search within.</param>
    /// <returns>List of tuples containing translation pairs and their start/end positions.</returns>
    public List<(TranslationPair translation, int startIndex, int endIndex)> FindAllPartialMatches(string messageText)
    {
        var matches = new List<(TranslationPair translation, int startIndex, int endIndex)>();
        
        foreach (var translation in _translations)
        {
            var phrase = translation.Japanese;
            // Unlike the methods above, this matches raw text, so the punctuation inside a phrase
            // must match the message exactly.
            var index = messageText.IndexOf(phrase, StringComparison.OrdinalIgnoreCase);
            
            if (index >= 0)
            {
                matches.Add((translation, index, index + phrase.Length));
            }
        }
        
        // Sort by position, then by phrase length (descending)
        matches = matches.OrderBy(m => m.startIndex)
                         .ThenByDescending(m => m.translation.Japanese.Length)
                         .ToList();
        
        // Remove overlapping matches (keep the earliest)
        var filteredMatches = new List<(TranslationPair translation, int startIndex, int endIndex)>();
        foreach (var match in matches)
        {
            var hasOverlap = false;
            foreach (var existing in filteredMatches)
            {
                // Half-open intervals [start, end) overlap when each starts before the other ends.
                // Touching ranges, such as 0–3 and 3–5, both stay.
                if (match.endIndex > existing.startIndex && match.startIndex < existing.endIndex)
                {
                    hasOverlap = true;
                    break;
                }
            }
            
            if (!hasOverlap)
            {
                filteredMatches.Add(match);
            }
        }
        
        // Accepted matches do not overlap, so ordering by start gives reading order.
        return filteredMatches.OrderBy(m => m.startIndex).ToList();
    }

    /// <summary>
    /// Maps a position in normalized text back to the original text position.
    /// </summary>
    /// <param name="originalText">The original text with punctuation.</param>
    /// <param name="normalizedText">The normalized text without punctuation.</param>
    /// <param name="normalizedIndex">The position in the normalized text.</param>
    /// <returns>The corresponding position in the original text.</returns>
    private static int FindOriginalIndex(string originalText, string normalizedText, int normalizedIndex)
    {
        // Negative indexes map to the start of the original text.
        if (normalizedIndex < 0) return 0;
        // An index at or past the normalised end maps to the original text's full length.
        if (normalizedIndex >= normalizedText.Length) return originalText.Length;
        
        var originalIndex = 0;
        var normalizedCount = 0;
        
        // Counts letters and numbers, as the normalising regex keeps only those, then skips the
        // punctuation and spaces before the next one. For example, with "a,b" and normalised "ab",
        // index 1 returns 2, the position of "b".
        while (originalIndex < originalText.Length && normalizedCount < normalizedIndex)
        {
            if (IsKept(originalText[originalIndex]))
            {
                normalizedCount++;
            }
            originalIndex++;
        }
        while (originalIndex < originalText.Length && !IsKept(originalText[originalIndex]))
        {
            originalIndex++;
        }
        
        return originalIndex;

        static bool IsKept(char c) => char.IsLetter(c) || char.IsNumber(c);
    }

    /// <summary>
    /// Searches translations by English or Japanese text.
    /// </summary>
    /// <param name="searchText">The text to search for.</param>
    /// <returns>Translation pairs matching the search text.</returns>
    public IReadOnlyList<TranslationPair> SearchTranslations(string searchText)
    {
        // Empty or whitespace-only input returns the whole list, not an empty result.
        if (string.IsNullOrWhiteSpace(searchText))
            return GetAllTranslations();

        // Matches substrings of the English, Japanese or category text, ignoring case, so
        // searching a category name lists that whole category.
        return _translations.Where(t =>
            t.English.Contains(searchText, StringComparison.OrdinalIgnoreCase) ||
            t.Japanese.Contains(searchText, StringComparison.OrdinalIgnoreCase) ||
            t.Category.Contains(searchText, StringComparison.OrdinalIgnoreCase))
            .ToList()
            .AsReadOnly();
    }

    /// <summary>
    /// Loads translations from the embedded TranslationsRaw.txt resource file.
    /// </summary>
    /// <returns>List of translation pairs.</returns>
    private static List<TranslationPair> LoadTranslationsFromFile()
    {
        var translations = new List<TranslationPair>();

        Exception? embeddedError = null;
        try
        {
            // Try loading from embedded resource first
            var assembly = Assembly.GetExecutingAssembly();
            var resourceName = "FFXIVEnglishToJapaneseQuickPhrases.TranslationsRaw.txt";

            using var stream = assembly.GetManifestResourceStream(resourceName);
            if (stream != null)
            {
                using var reader = new StreamReader(stream);
                var content = reader.ReadToEnd();
                // Splitting on both '\r' and '\n' handles either line ending. RemoveEmptyEntries
                // drops the empty pieces between "\r\n".
                var lines = content.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

                foreach (var line in lines)
                {
                    // Lines starting with "JAPANESE ENGLISH" are treated as column headings and
                    // skipped.
                    if (string.IsNullOrWhiteSpace(line) || line.StartsWith("JAPANESE ENGLISH"))
                        continue;

                    if (line.Contains("|"))
                    {
                        // Fields are Japanese|romaji|English|…|category. RemoveEmptyEntries drops
                        // empty fields, so an empty field shifts the later ones left.
                        var parts = line.Split('|', StringSplitOptions.RemoveEmptyEntries);
                        if (parts.Length >= 4)
                        {
                            var japanese = parts[0].Trim();
                            var romaji = parts[1].Trim();
                            var english = parts[2].Trim();
                            // Lines with only four fields fall into "General", which is not one of
                            // the window's preferred category names.
                            var category = parts.Length > 4 ? parts[4].Trim() : "General";

                            if (!string.IsNullOrEmpty(japanese) && !string.IsNullOrEmpty(english))
                            {
                                translations.Add(new TranslationPair(english, japanese, category, romaji));
                            }
                        }
                    }
                }

                // An embedded resource that yields no valid lines also falls through to the
                // file-system copy.
                if (translations.Count > 0)
                    return translations;
            }
            else
            {
                // If the embedded resource isn't found, throw an exception with helpful information
                throw new InvalidOperationException($"Embedded resource '{resourceName}' not found in assembly. Available resources: {string.Join(", ", assembly.GetManifestResourceNames())}");
            }
        }
        catch (Exception ex)
        {
            // Kept as the inner exception of the failure below. Continue to file system fallback
            embeddedError = ex;
        }

        // Fallback: Try loading from file system
        if (translations.Count == 0)
        {
            // Location can be empty for some load contexts. The fallback "" then makes the path
            // relative to the current directory.
            var pluginDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? "";
            var filePath = Path.Combine(pluginDir, "TranslationsRaw.txt");

            if (File.Exists(filePath))
            {
                try
                {
                    // Parsed with the same rules as the embedded resource, and the two loops must
                    // be kept in step.
                    var lines = File.ReadAllLines(filePath);
                    foreach (var line in lines)
                    {
                        if (string.IsNullOrWhiteSpace(line) || line.StartsWith("JAPANESE ENGLISH"))
                            continue;

                        if (line.Contains("|"))
                        {
                            var parts = line.Split('|', StringSplitOptions.RemoveEmptyEntries);
                            if (parts.Length >= 4)
                            {
                                var japanese = parts[0].Trim();
                                var romaji = parts[1].Trim();
                                var english = parts[2].Trim();
                                var category = parts.Length > 4 ? parts[4].Trim() : "General";

                                if (!string.IsNullOrEmpty(japanese) && !string.IsNullOrEmpty(english))
                                {
                                    translations.Add(new TranslationPair(english, japanese, category, romaji));
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // File system fallback also failed
                }
            }
        }

        // A failure is raised only when both sources give nothing. The embedded resource's error,
        // if any, is its inner exception.
        if (translations.Count == 0)
        {
            throw new InvalidOperationException("Failed to load translation data from embedded resource or file system. The TranslationsRaw.txt file should be embedded as a resource in the plugin assembly.", embeddedError);
        }

        return translations;
    }
    
    /// <summary>
    /// Normalizes text by removing all punctuation for comparison purposes.
    /// </summary>
    /// <param name="text">The text to normalize.</param>
    /// <returns>The normalized text with all punctuation removed.</returns>
    private static string NormalizeText(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return string.Empty;
            
        // Remove all punctuation characters
        return Regex.Replace(text, @"[^\p{L}\p{N}]", "", RegexOptions.IgnoreCase).Trim();
    }
}
