/*
 * Records, instead of performing, the folder creations and file copies a template run would make,
 * as pairs of source and destination paths relative to their roots, collected in Results in call
 * order. Folder entries are deduplicated by source folder path, and content updates record
 * nothing.
 */
using System.Collections.Generic;
using NDepend.Path;

namespace Renlezo.TemplateCopier
{
    public class DryRunOperation
    {
        /// <summary>
        /// Relative paths arrive with a leading ".\" prefix, which is stripped, so
        /// ".\Parts\a.sldprt" is stored as "Parts\a.sldprt".
        /// </summary>
        public DryRunOperation(string relSrcFile, string relDestFile)
        {
            if (relSrcFile.StartsWith(".\\"))
                relSrcFile = relSrcFile.Substring(2);
            if (relDestFile.StartsWith(".\\"))
                relDestFile = relDestFile.Substring(2);

            SourceFilename = relSrcFile;
            DestFilename = relDestFile;
        }

        public string SourceFilename { get; set; }
        public string DestFilename { get; set; }
    }

    public class DryRunOperations : TemplateOperations
    {
        public List<DryRunOperation> Results { get; } = new List<DryRunOperation>();

        private IAbsoluteDirectoryPath absSrcFolder;
        private IAbsoluteDirectoryPath absDestFolder;

        /// <summary>
        /// Source folder paths already reported; seeded with the source root so a call for the root
        /// itself yields no entry.
        /// </summary>
        private HashSet<string> alreadyCreated = new HashSet<string>();

        public DryRunOperations(IAbsoluteDirectoryPath absSrcFolder, IAbsoluteDirectoryPath absDestFolder)
        {
            this.absSrcFolder = absSrcFolder;
            this.absDestFolder = absDestFolder;

            alreadyCreated.Add(absSrcFolder.ToString());
        }

        public void CopyFile(string absSrcFile, string absDestFile)
        {
            Results.Add(new DryRunOperation(
                absSrcFile.ToAbsoluteFilePath().GetRelativePathFrom(absSrcFolder).ToString(),
                absDestFile.ToAbsoluteFilePath().GetRelativePathFrom(absDestFolder).ToString()));
        }
        public void CreateFolder(string absSrcFolder, string absDestFolder)
        {
            // The copier calls this once for every file in a folder, so the set keeps each source
            // folder to a single entry.
            if (!alreadyCreated.Contains(absSrcFolder))
            {
                alreadyCreated.Add(absSrcFolder);
                Results.Add(new DryRunOperation(
                    absSrcFolder.ToAbsoluteDirectoryPath().GetRelativePathFrom(this.absSrcFolder).ToString(),
                    absDestFolder.ToAbsoluteDirectoryPath().GetRelativePathFrom(this.absDestFolder).ToString()));
            }
        }

        public void UpdateFileContents(string absSrcFile, string absDestFile, SolidWorksLinkFixerInputs inputs)
        {
            // Don't need to update dry-run.
        }
    }
}
