/*
 * Per-file record: source path and name, destination path and name, and folder depth.
 */
namespace Renlezo.TemplateCopier
{
    class ResultRow
    {
        public string oFullName { get; set; }
        public string oName { get; set; }

        public string nFullName { get; set; }
        public string nName { get; set; }

        /// <summary>
        /// Files in the template root get 1, one folder down 2.
        /// </summary>
        public int RootLevel { get; set; }
    }
}
