/*
 * Contract for rewriting a destination file from its source counterpart.
 */
namespace Renlezo.TemplateCopier
{
    interface FileContentsUpdater
    {
        void UpdateFileContents(string sourceFile, string destinationFile);
    }
}
