/*
 * Destination root plus a reference-to-copy path lookup, supplied to the link fixer.
 */
using NDepend.Path;

namespace Renlezo.TemplateCopier
{
    public interface SolidWorksLinkFixerInputs
    {
        IAbsoluteDirectoryPath DestinationFolder { get; }

        string GetNewFilenameForFile(string oldFilename);
    }
}
