namespace Ralrilor.Hubble.Agent
{
    /// <summary>
    /// Indexer figures shown by the status window.
    /// </summary>
    public class AgentStatus
    {
        public AgentStatus(string processingFile)
        {
            ProcessingFile = processingFile;
        }

        public string ProcessingFile { get; private set; }
        /// <summary>KB per second.</summary>
        public double AverageSpeed { get; set; }
        /// <summary>Seconds.</summary>
        public int AverageTimeForTask { get; set; }
        public uint ProcessedFiles { get; set; }
        public uint SkippedFiles { get; set; }
        public string StartedTime { get; set; }
        public string ProcessingTime { get; set; }
    }
}
