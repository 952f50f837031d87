/*
 * Warning codes numbered from 1 upward; LargeSizeWarning is 4, compared as an integer with
 * LogMessage.Code.
 */
namespace Ralrilor.Digest {
    public enum WarningCodes {
        DOSFormatDetected=1,
        TextInUnknownOrUnsupportedLanguage,
        CommonError,
        LargeSizeWarning,
        InsufficientKeywords,
        InsufficientSentences,
        CommonWarning,
    }
}
