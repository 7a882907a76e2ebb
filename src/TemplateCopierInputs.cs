/*
 * Settings for one copy run: template root, destination root and the name replacements to apply.
 */
using NDepend.Path;

namespace Renlezo.TemplateCopier
{
    public class TemplateCopierInputs
    {
        public IAbsoluteDirectoryPath TemplateFolder { get; set; }
        public IAbsoluteDirectoryPath DestinationFolder { get; set; }
        public SearchReplacePair[] SearchPairs { get; set; }
    }
}
