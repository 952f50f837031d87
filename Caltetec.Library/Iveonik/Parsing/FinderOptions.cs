namespace Iveonik.Parsing
{
    /// <summary>
    /// Options, that defines the behavior of lexeme finder algorithm.
    /// </summary>
    [System.Flags]
    public enum FinderOptions : short
    {
        /// <summary>Default lexeme finder behavior. Included all words.</summary>
        None = 0,
        /// <summary>Exclude all numbers from results that contains only arabic numerals, e.g. "123.345".</summary>
        ExcludeNumbers = 1,
        /// <summary>Exclude hyperlinks from results, e.g. "google.com", "twitter.com/profileName".</summary>
        ExcludeHyperlinks = 2,
        /// <summary>Calculate collocations using stopwords.</summary>
        UseCollocations = 4,
    }
}
