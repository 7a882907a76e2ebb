/*
 * One text substitution applied, case-insensitively, to template folder and file paths.
 */
namespace Renlezo.TemplateCopier
{
    public class SearchReplacePair
    {
        public string TextToFind { get; set; }
        public string ReplaceWith { get; set; }

        public SearchReplacePair(string find, string replace)
        {
            this.TextToFind = find;
            this.ReplaceWith = replace;
        }
    }


}
