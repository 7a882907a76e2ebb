// Stand-in for the SolidWorks Document Manager interop, part of a CAD system that is not rebuilt
// here: only what Renlezo.TemplateCopier calls. A document is a text file holding one external
// reference, a full path, on each line. The licence key is handed on and not judged.
using System;
using System.IO;

namespace SolidWorks.Interop.swdocumentmgr
{
    public enum SwDmDocumentType
    {
        swDmDocumentAssembly
    }

    public enum SwDmDocumentOpenError
    {
        swDmDocumentOpenErrorNone
    }

    public interface SwDMClassFactory
    {
        SwDMApplication GetApplication(string licenseKey);
    }

    public class SwDMClassFactoryClass : SwDMClassFactory
    {
        public SwDMApplication GetApplication(string licenseKey)
        {
            return new SwDMApplication();
        }
    }

    public class SwDMApplication
    {
        public SwDMDocument GetDocument(string fullPathName, SwDmDocumentType docType, bool allowReadOnly, out SwDmDocumentOpenError result)
        {
            result = SwDmDocumentOpenError.swDmDocumentOpenErrorNone;
            return new TextDocument(fullPathName);
        }

        public object GetSearchOptionObject()
        {
            return new SwDMSearchOption();
        }
    }

    public class SwDMSearchOption
    {
        public void AddSearchPath(string path)
        {
            // References are returned as written in the document, so no search path is needed.
        }
    }

    public interface SwDMDocument
    {
        void Save();
        void CloseDoc();
    }

    public interface SwDMDocument8 : SwDMDocument
    {
        object GetAllExternalReferences2(SwDMSearchOption searchOption, out object dependents);
        void ReplaceReference(string oldReference, string newReference);
    }

    class TextDocument : SwDMDocument8
    {
        private readonly string fileName;
        private string[] references;

        public TextDocument(string fileName)
        {
            this.fileName = fileName;
            references = File.ReadAllLines(fileName);
        }

        public object GetAllExternalReferences2(SwDMSearchOption searchOption, out object dependents)
        {
            dependents = null;
            return references.Length == 0 ? null : (string[])references.Clone();
        }

        public void ReplaceReference(string oldReference, string newReference)
        {
            for (int i = 0; i < references.Length; i++)
            {
                if (string.Equals(references[i], oldReference, StringComparison.OrdinalIgnoreCase))
                    references[i] = newReference;
            }
        }

        public void Save()
        {
            File.WriteAllLines(fileName, references);
        }

        public void CloseDoc()
        {
            references = null;
        }
    }
}
