/*
 * Performs the real template operations on disk and reports each step through the progress sink.
 * Folders are created only when missing and take the source folder's access rules, files are
 * overwritten, and SolidWorks files get their references rewritten by a new link fixer built for
 * each file.
 */
using System;
using System.IO;
using System.Security.AccessControl;

namespace Renlezo.TemplateCopier
{
    public class FilesystemOperations : TemplateOperations
    {

        private readonly string documentManagerLicenseKey;
        private readonly IProgress<string> progress;

        public FilesystemOperations(string documentManagerLicenseKey, IProgress<string> progress)
        {
            this.documentManagerLicenseKey = documentManagerLicenseKey;
            this.progress = progress;
        }

        public void CopyFile(string absSrcFile, string absDestFile)
        {
            MsgLine(string.Format("Copying file {0} to {1}", absSrcFile, absDestFile));

            // Overwrite is enabled, so rerunning into an existing destination replaces earlier
            // copies.
            File.Copy(absSrcFile, absDestFile, true);
        }

        public void CreateFolder(string absSrcFolder, string absDestFolder)
        {
            if (!Directory.Exists(absDestFolder))
            {
                MsgLine(string.Format("Creating folder {0}", absDestFolder));

                Directory.CreateDirectory(absDestFolder);
                // Applied only to a newly created folder, so existing destination folders keep
                // their permissions.
                match_folder_security(absSrcFolder, absDestFolder, true);
            }
        }

        public void UpdateFileContents(string absSrcFile, string absDestFile, SolidWorksLinkFixerInputs inputs)
        {
            if (SolidWorksLinkFixer.IsSolidWorksFile(absDestFile))
            {
                MsgLine(string.Format("Updating SolidWorks links for {0}", absDestFile));

                // Failures are reported and swallowed here, so the caller's loop moves on to the
                // next file.
                try
                {
                    var fixer = new SolidWorksLinkFixer(this.documentManagerLicenseKey, inputs, progress);
                    fixer.UpdateFileContents(absSrcFile, absDestFile);

                }
                catch (Exception e)
                {
                    MsgLine(string.Format("Error updating file contents for {0}. Error {1}", absDestFile, e));
                    return;
                }
            }
        }

        private void match_folder_security(string from_folder, string to_folder, bool inherit)
        {
            DirectoryInfo dirInfo = new DirectoryInfo(from_folder);
            DirectoryInfo newDirInfo = new DirectoryInfo(to_folder);

            // Only the access-rule section is read, as SDDL text, and loaded into a fresh security
            // object.
            string sddlForm = dirInfo.GetAccessControl(AccessControlSections.Access).GetSecurityDescriptorSddlForm(AccessControlSections.Access);

            DirectorySecurity ds = new DirectorySecurity();
            ds.SetSecurityDescriptorSddlForm(sddlForm, AccessControlSections.Access);

            // With inherit true, protection is off so rules from the parent also apply; with
            // false, the folder is protected and inherited rules are kept as explicit copies.
            if (inherit.Equals(true))
            {
                ds.SetAccessRuleProtection(false, false);
            }
            if (inherit.Equals(false))
            {
                ds.SetAccessRuleProtection(true, true);
            }
            newDirInfo.SetAccessControl(ds);
        }
        
        private void MsgLine(string v)
        {
            progress.Report(v);
        }
    }
}
