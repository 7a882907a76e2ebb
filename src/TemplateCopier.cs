/*
 * Copies a template folder tree to a destination, applying case-insensitive search-and-replace
 * pairs to every relative folder and file path. ProcessTemplate runs three ordered passes through
 * a TemplateOperations implementation: create the renamed folder tree, walk the template copying
 * each file and recording a row in tblFiles, then ask the operations to update every recorded
 * destination file. The update pass runs last because its lookup, LinkFixerInterface, searches the
 * full tblFiles list to map a referenced template file to its copy. Symbolic-link folders are
 * skipped in both walks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using NDepend.Path;

namespace Renlezo.TemplateCopier
{

    public class TemplateCopier
    {
        private TemplateCopierInputs inputs;
        private readonly IProgress<string> progress;
        private readonly TemplateOperations operations;

        /// <summary>
        /// Filled by EnumerateDirectory, cleared at the start of each ProcessTemplate call, and
        /// read by the nested lookup.
        /// </summary>
        List<ResultRow> tblFiles = new List<ResultRow>();

        public TemplateCopier(TemplateCopierInputs inputs, TemplateOperations operations, IProgress<string> progress)
        {
            this.inputs = inputs;
            this.progress = progress;
            this.operations = operations;
        }

        public void ProcessTemplate()
        {
            // Creating folders before the file walk means empty template folders are also
            // reproduced at the destination.
            CreateAllFolders(inputs.TemplateFolder, inputs.DestinationFolder);

            tblFiles.Clear();
            EnumerateDirectory(".".ToRelativeDirectoryPath(), 0);
            // Runs only after every file is recorded, so a reference to a file copied later in the
            // walk can still be mapped.
            foreach (var resultRow in tblFiles)
            {
                FixLinks(resultRow.oFullName, resultRow.nFullName);
            }

            MsgLine("");
            MsgLine("Completed.");
        }

        private void CreateAllFolders(IAbsoluteDirectoryPath absSrcFolder, IAbsoluteDirectoryPath absDestFolder)
        {
            if (absDestFolder == null)
                return;

            // Create the folder.
            try
            {
                operations.CreateFolder(absSrcFolder.ToString(), absDestFolder.ToString());
            }
            catch
            {
                // A failed create is reported, but the walk still descends into subfolders.
                MsgLine(string.Format("Error creating folders {0} to {1}", absSrcFolder, absDestFolder));
            }

            // Enumerate the folders.
            foreach (IAbsoluteDirectoryPath subdirAbsSrcFolder in absSrcFolder.ChildrenDirectoriesPath)
            {
                var relSubdirAbsSrcFolder = subdirAbsSrcFolder.GetRelativePathFrom(absSrcFolder);
                // The replacements run on the relative path, e.g. ".\AcmeSub" with pair Acme to
                // Beta gives ".\BetaSub", which is then rooted at the destination folder.
                var name = ReplaceAllStrings(relSubdirAbsSrcFolder.ToString());
                var subdirAbsDestFolder = name.ToRelativeDirectoryPath().GetAbsolutePathFrom(absDestFolder);

                if (!File.GetAttributes(subdirAbsSrcFolder.ToString()).HasFlag(FileAttributes.ReparsePoint))
                {
                    // If a folder is a symbolic link, it will appear double in the folders, so we'll ignore it.

                    CreateAllFolders(subdirAbsSrcFolder, subdirAbsDestFolder);
                }
            }
        }

        /// <summary>
        /// The search text is escaped so characters such as "." match literally, and "$" in the
        /// replacement is doubled so "X$1" is inserted as written rather than read as a group
        /// reference.
        /// </summary>
        private static string ReplaceCaseInsensitive(string input, string search, string replacement)
        {
            return Regex.Replace(
                input,
                Regex.Escape(search),
                replacement.Replace("$", "$$"),
                RegexOptions.IgnoreCase
            );
        }

        private string ReplaceAllStrings(string str1)
        {
            // Pairs run in array order, each on the previous result, so a later pair can match
            // text an earlier one inserted; SearchPairs must be non-null.
            foreach (var searchPair in inputs.SearchPairs)
            {
                // An empty search would match at every position, and a null replacement cannot be
                // escaped, so such pairs are ignored.
                if (!string.IsNullOrEmpty(searchPair.TextToFind) && searchPair.ReplaceWith != null)
                {
                    str1 = ReplaceCaseInsensitive(str1, searchPair.TextToFind, searchPair.ReplaceWith);
                }
            }

            return str1;
        }

        private void EnumerateDirectory(IRelativeDirectoryPath relativeTemplateDirectory, int RootLevel)
        {
            IAbsoluteDirectoryPath templatePath = inputs.TemplateFolder;

            IAbsoluteDirectoryPath absTemplateDir = relativeTemplateDirectory.GetAbsolutePathFrom(templatePath);
            IAbsoluteDirectoryPath destinationPath = inputs.DestinationFolder;

            DirectoryInfo dInfo = absTemplateDir.DirectoryInfo;
            FileInfo[] Files = null;

            try
            {
                Files = dInfo.GetFiles("*.*");
            }
            catch (Exception e)
            {
                MsgLine(string.Format("Error getting files for folder {0} - ${1}", absTemplateDir, e));
            }

            // A folder whose files cannot be listed is reported and treated as empty, but its
            // subfolders are still walked.
            Files = Files ?? new FileInfo[0];

            foreach (FileInfo file in Files)
            {
                ResultRow row = new ResultRow();
                row.oFullName = file.FullName;
                row.oName = file.Name;

                string absSrcFile = file.FullName;
                // The folder part comes from replacing in the relative folder path, while the file
                // path comes from replacing in the whole relative file path, file name included.
                IAbsoluteDirectoryPath absDestDir = ReplaceAllStrings(relativeTemplateDirectory.ToString()).ToRelativeDirectoryPath().GetAbsolutePathFrom(destinationPath);

                IRelativeFilePath relativeSrcFile = relativeTemplateDirectory.GetChildFileWithName(file.Name);
                IRelativeFilePath relativeDestFile =  ReplaceAllStrings(relativeSrcFile.ToString()).ToRelativeFilePath();
                IAbsoluteFilePath absDestFile = relativeDestFile.GetAbsolutePathFrom(destinationPath);

                // Create the directory.
                try
                {
                    // Called once per file; the filesystem version skips existing folders and the
                    // dry run deduplicates by source folder.
                    operations.CreateFolder(absTemplateDir.ToString(), absDestDir.ToString());
                }
                catch (Exception e)
                {
                    MsgLine(string.Format("Couldn't create destination folder {0} - {1}", absDestDir, e));
                    // Returning here abandons the remaining files and all subfolders of this
                    // folder.
                    return;
                }

                row.nFullName = absDestFile.ToString();
                row.nName = Path.GetFileName(row.nFullName);

                // Copy the file to the target.
                try
                {
                    operations.CopyFile(absSrcFile, absDestFile.ToString());
                }
                catch (Exception e)
                {
                    // A failed copy is only reported; the row is still recorded below, so updating
                    // is still attempted on that destination path.
                    MsgLine(string.Format("Error copying file {0} to {1} - {2}", relativeSrcFile, relativeDestFile, e));
                }


                // Root-level files get 1, since the root is walked with level 0.
                row.RootLevel = RootLevel + 1;
                tblFiles.Add(row);

            }
            
            foreach (string directory in Directory.GetDirectories(absTemplateDir.ToString()))
            {
                IRelativeDirectoryPath relativeCurrentDirectory = directory.ToAbsoluteDirectoryPath().GetRelativePathFrom(templatePath);

                if ((File.GetAttributes(directory) & FileAttributes.ReparsePoint) != FileAttributes.ReparsePoint)
                {
                    // If a folder is a symbolic link, it will appear double in the folders, so we'll ignore it.
                    EnumerateDirectory(relativeCurrentDirectory, RootLevel + 1);
                }
            }
        }

        private void FixLinks(string absOriginalFilename, string filenameOfDocumentToFix)
        {
            // A fresh lookup is built for each file, but it reads the copier's live inputs and
            // tblFiles.
            operations.UpdateFileContents(absOriginalFilename, filenameOfDocumentToFix, new LinkFixerInterface(this));
        }

        private void MsgLine(string v)
        {
            progress.Report(v);
        }

        private ResultRow GetRowWithOriginalFilename(string filename)
        {
            ResultRow theRow = null;
            foreach (var row in tblFiles)
            {
                if (string.Equals(filename, row.oName, StringComparison.OrdinalIgnoreCase))
                {
                    theRow = row;
                    break;
                }
            }

            return theRow;
        }

        class LinkFixerInterface : SolidWorksLinkFixerInputs
        {
            private TemplateCopier templateCopier;

            public LinkFixerInterface(TemplateCopier templateCopier)
            {
                this.templateCopier = templateCopier;
            }

            public IAbsoluteDirectoryPath DestinationFolder
            {
                get { return templateCopier.inputs.DestinationFolder; }
            }

            public string GetNewFilenameForFile(string oldFilename)
            {

                // Given an filename in the solidworks part, return the corresponding new file.
                // If the filename is not found, return null.

                IAbsoluteDirectoryPath templateDirectory = templateCopier.inputs.TemplateFolder;
                IAbsoluteFilePath absOldFilename  = oldFilename.ToAbsoluteFilePath();

                // A reference outside the template folder cannot be mapped and yields null.
                if (!absOldFilename.CanGetRelativePathFrom(templateDirectory))
                    return null;

                IRelativeFilePath relOldFilename = absOldFilename.GetRelativePathFrom(templateDirectory);
                // Rows are compared by path relative to the template folder, case-insensitively,
                // e.g. a reference to "Parts\a.SLDPRT" under the template matches a row whose
                // source is "Parts\a.sldprt" there and returns that row's destination path.
                foreach (ResultRow row in templateCopier.tblFiles)
                {
                    var relPath = row.oFullName.ToAbsoluteFilePath().GetRelativePathFrom(templateDirectory);

                    if (string.Equals(relPath.ToString(), relOldFilename.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        return row.nFullName;
                    }
                }
                
                return null;
            }
        }
    }
}
