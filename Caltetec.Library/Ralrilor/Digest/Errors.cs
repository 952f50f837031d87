namespace Ralrilor.Digest {
    /// <summary>
    /// Types of critical errors
    /// </summary>
    public enum ErrorCodes {
        /// <summary>
        /// No explicit values, so UserAbort is zero and also the default value.
        /// </summary>
        UserAbort,
        InternalException,
        ServerError,
        ClientError,
        TerminationError,
        ConverterError,
        OcrUsedError,
        OverheadSourceLimit,
    }
}
