/*
 * Checks the translation lookups against the service's built-in phrase data. The tests cover
 * category listing and filtering, case-insensitive English lookup, blank search, Japanese lookup
 * that skips punctuation and spaces, and partial matching inside longer chat messages. The
 * expected phrases, counts and indices all depend on that data.
 */
using System.Linq;
using FFXIVEnglishToJapaneseQuickPhrases.Services;
using Xunit;

namespace FFXIVEnglishToJapaneseQuickPhrases.Tests;

public class TranslationDataServiceTests
{
    private readonly TranslationDataService service = new();

    [Fact]
    public void LooksUpByCategoryCategoriesEnglishAndBlankSearch()
    {
        Assert.Equal(new[] { "Megaflare", "Twister" }, service.GetTranslationsByCategory("ucob").Select(t => t.English).OrderBy(e => e));
        var categories = service.GetCategories();
        // The data is expected to hold exactly 11 categories, already returned in sorted order.
        Assert.Equal(11, categories.Count);
        Assert.Equal(categories.OrderBy(c => c), categories);
        Assert.Equal("ありがとう", service.FindTranslationByEnglish("THANK YOU")?.Japanese);
        // A whitespace-only query counts as blank, so it is expected to return every translation.
        Assert.Equal(service.GetAllTranslations().Count, service.SearchTranslations("   ").Count);
    }

    [Fact]
    public void JapaneseMatchingIgnoresPunctuationAndSpaces()
    {
        Assert.Equal("Thank you", service.FindTranslationByJapanese("ありがとう！")?.English);
        // A truncated phrase must not match, so Japanese lookup compares the whole phrase rather
        // than a prefix.
        Assert.Null(service.FindTranslationByJapanese("ありがと"));
        Assert.Equal(
            new[] { "よろしくお願いします", "ありがとう" },
            service.FindPartialTranslationsInMessage("はい、よろしく お願いします。ありがとう").Select(t => t.Japanese));
    }

    /// <summary>
    /// Indices refer to the original message and the end is exclusive. For example, "よろしくお願いしま、す"
    /// gives 0 to 11, so the span includes the inserted comma.
    /// </summary>
    [Theory]
    [InlineData("はい、ありがとう", "ありがとう", 3, 8)]
    [InlineData("ok ありがとう!", "ありがとう", 3, 8)]
    [InlineData("よろしくお願いしま、す", "よろしくお願いします", 0, 11)]
    [InlineData("「よろしくお願いします、ありがとう」", "よろしくお願いします", 1, 11)]
    [InlineData("①散開", "散開", 1, 3)]
    public void LongestPartialMatchSpansThePhraseInTheMessage(string message, string japanese, int start, int end)
    {
        var (match, startIndex, endIndex) = service.FindLongestPartialMatch(message);

        Assert.Equal(japanese, match?.Japanese);
        Assert.Equal((start, end), (startIndex, endIndex));
    }

    [Fact]
    public void AllPartialMatchesKeepTheEarliestOfOverlapsAndBothOfTouchingOnes()
    {
        // A phrase that overlaps an earlier match is dropped, which leaves only the match from 0
        // to 7.
        var overlapping = service.FindAllPartialMatches("ちょっと待ってください");
        Assert.Equal(new[] { ("ちょっと待って", 0, 7) }, overlapping.Select(m => (m.translation.Japanese, m.startIndex, m.endIndex)));

        // Touching spans share index 2 as one match's end and the next match's start, and both
        // matches are kept.
        var touching = service.FindAllPartialMatches("散開頭割り");
        Assert.Equal(new[] { ("散開", 0, 2), ("頭割り", 2, 5) }, touching.Select(m => (m.translation.Japanese, m.startIndex, m.endIndex)));
    }
}
