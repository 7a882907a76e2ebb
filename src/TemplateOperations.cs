/*
 * Steps the copier delegates, so a dry run can record them and the filesystem version can perform
 * them.
 */
namespace Renlezo.TemplateCopier
{
    public interface TemplateOperations
    {
        void CreateFolder(string absSrcFolder, string absDestFolder);
        void CopyFile(string absSrcFile, string absDestFile);
        void UpdateFileContents(string absSrcFile, string absDestFile, SolidWorksLinkFixerInputs inputs);
    }
}
