/*
 * Serializable pair of input and output folder paths. The parameterless constructor leaves both
 * null for later assignment, and the two-argument one stores the given paths as they are, without
 * checking them.
 */
using Ralrilor.Common;

namespace Ralrilor.Digest
{
    public class FoldersSettings : BaseSerializator
    {
        protected string inputFolder;
        protected string outputFolder;

        public string InputFolder
        {
            get
            {
                return inputFolder;
            }
            set
            {
                inputFolder = value;
            }
        }

        public string OutputFolder
        {
            get
            {
                return outputFolder;
            }
            set
            {
                outputFolder = value;
            }
        }

        public FoldersSettings()
        { }

        public FoldersSettings(string input, string output)
        {
            inputFolder = input;
            outputFolder = output;
        }
    }
}
