/*
 * Opens a copied SolidWorks document through the Document Manager API, redirects each external
 * reference to the matching copied file found through the inputs, saves it and closes it. One
 * HRESULT is turned into a message while other COM errors propagate, and per-reference and save
 * errors are reported without stopping the run.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using SolidWorks.Interop.swdocumentmgr;

namespace Renlezo.TemplateCopier
{
    class SolidWorksLinkFixer : FileContentsUpdater
    {
        private readonly string documentManagerLicenseKey;
        private readonly SolidWorksLinkFixerInputs inputs;
        private readonly IProgress<string> progress;

        /// <summary>
        /// Case-insensitive extension check, so "a.sldprt" and "A.SLDPRT" both count.
        /// </summary>
        public static bool IsSolidWorksFile(string filename) {
            return 
                filename.EndsWith(".SLDPRT", StringComparison.OrdinalIgnoreCase) ||
                filename.EndsWith(".SLDASM", StringComparison.OrdinalIgnoreCase) ||
                filename.EndsWith(".SLDDRW", StringComparison.OrdinalIgnoreCase);
        }

        public SolidWorksLinkFixer(string documentManagerLicenseKey, SolidWorksLinkFixerInputs inputs, IProgress<string> progress)
        {
            this.inputs = inputs;
            this.progress = progress;
            this.documentManagerLicenseKey = documentManagerLicenseKey;
        }

        public void UpdateFileContents(string sourceFile, string destinationFile)
        {
            try
            {
                DoFixLinksForFile(destinationFile);
            }
            catch (COMException comex)
            {
                // This HRESULT is reported as a missing SolidWorks install; any other COM error is
                // passed on to the caller, which reports it.
                if (comex.HResult == -2147221164)
                {
                    MsgLine(string.Format("Could not fix links for ${0}. SolidWorks isn't installed", destinationFile));
                }
                else
                {
                    throw;
                }
            }
        }

        private void DoFixLinksForFile(string filenameOfDocumentToFix)
        {
            object dependents = null;

            string documentLicenseKey = documentManagerLicenseKey;
            SwDmDocumentType docType = SwDmDocumentType.swDmDocumentAssembly;
            SwDMClassFactory classFactory = new SwDMClassFactoryClass();
            // The license key goes to the class factory, and the document manager it returns is
            // what opens the file.
            SwDMApplication swdocMgr = classFactory.GetApplication(documentLicenseKey);

            SwDmDocumentOpenError error;
            SwDMDocument8 swdoc = (SwDMDocument8)swdocMgr.GetDocument(filenameOfDocumentToFix, docType, false, out error);

            // Once opened, the document is closed however the fix ends.
            try
            {
                MsgLine(string.Format("Fixing links for {0}", Path.GetFileName(filenameOfDocumentToFix)));

                SwDMSearchOption swSearchOpt = (SwDMSearchOption)swdocMgr.GetSearchOptionObject();
                // Adds the destination folder so reference lookups search the copied tree.
                swSearchOpt.AddSearchPath(inputs.DestinationFolder.ToString());

                // A null result from the reference query becomes an empty array, so a document
                // with no references is simply saved and closed.
                string[] extReferences = (string[])swdoc.GetAllExternalReferences2(swSearchOpt, out dependents) ?? new string[0];
                foreach (var extReference in extReferences)
                {
                    // Null means the reference lies outside the template folder or has no recorded
                    // copy.
                    string newReference = inputs.GetNewFilenameForFile(extReference);
                    if (newReference != null)
                    {
                        swSearchOpt.AddSearchPath(newReference);

                        try
                        {
                            // The old reference is passed upper-cased; a failure here is reported
                            // and the loop continues with the next reference.
                            swdoc.ReplaceReference(extReference.ToUpper(), newReference);
                        }
                        catch (Exception ex)
                        {
                            MsgLine(string.Format("Replace Reference Error : {0} {1}", extReference, ex));
                        }
                    }
                    else 
                    {
                        MsgLine(string.Format("{0} wasn't updated in {1}, we couldn't find the file in our template file list.", extReference, filenameOfDocumentToFix));
                    }
                }

                // Save
                try
                {
                    // Save failures are reported, not thrown, and the finally block still closes
                    // the document.
                    swdoc.Save();
                }
                catch (Exception ex)
                {
                    MsgLine(string.Format("Saving Error: {0} {1}", filenameOfDocumentToFix, ex));
                }
            }
            finally
            {
                // Close.
                swdoc.CloseDoc();
            }
        }
        
        private void MsgLine(string v)
        {
            progress.Report(v);
        }
    }
}
