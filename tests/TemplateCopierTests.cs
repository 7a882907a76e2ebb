/*
 * xUnit tests that build a small template tree in a fresh temporary folder, run TemplateCopier
 * over it and check what it produced or planned. The constructor creates only the template folder,
 * so the destination is left for the copier to create, and Dispose deletes the whole root. DryRun
 * sorts the recorded pairs so that comparisons do not depend on traversal order. The other tests
 * use FilesystemOperations with a ListProgress that keeps every message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NDepend.Path;
using Xunit;

namespace Renlezo.TemplateCopier.Tests
{
    public class TemplateCopierTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own random root.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string template;
        private readonly string destination;

        public TemplateCopierTests()
        {
            template = Path.Combine(root, "template");
            destination = Path.Combine(root, "destination");
            Directory.CreateDirectory(template);
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        private void WriteTemplateFile(string relativePath, params string[] lines)
        {
            string path = Path.Combine(template, relativePath);
            // Parent folders are created first so that nested relative paths can be written; with
            // no lines given, the file is empty.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, lines);
        }

        private TemplateCopierInputs Inputs(params SearchReplacePair[] rules)
        {
            return new TemplateCopierInputs
            {
                TemplateFolder = template.ToAbsoluteDirectoryPath(),
                DestinationFolder = destination.ToAbsoluteDirectoryPath(),
                SearchPairs = rules
            };
        }

        private TemplateCopierInputs NestedTemplate()
        {
            WriteTemplateFile("root.txt", "root");
            WriteTemplateFile(Path.Combine("Client", "notes.md"), "notes");
            WriteTemplateFile(Path.Combine("Client", "Drawings", "plan.txt"), "plan");
            Directory.CreateDirectory(Path.Combine(template, "Empty"));
            // "client" matches the folder "Client" regardless of case, so Client becomes Acme and
            // plan.txt becomes layout.txt, while Empty and root.txt keep their names.
            return Inputs(new SearchReplacePair("client", "Acme"), new SearchReplacePair("plan", "layout"));
        }

        private List<(string, string)> DryRun(TemplateCopierInputs inputs)
        {
            var operations = new DryRunOperations(inputs.TemplateFolder, inputs.DestinationFolder);
            new TemplateCopier(inputs, operations, new NullProgress()).ProcessTemplate();
            return operations.Results.Select(r => (r.SourceFilename, r.DestFilename)).OrderBy(r => r).ToList();
        }

        private class ListProgress : List<string>, IProgress<string>
        {
            public void Report(string value)
            {
                Add(value);
            }
        }

        [Fact]
        public void CopiesEveryFolderAndFileUnderItsRenamedPath()
        {
            var progress = new ListProgress();
            // A null licence key is passed here.
            new TemplateCopier(NestedTemplate(), new FilesystemOperations(null, progress), progress).ProcessTemplate();

            Assert.True(Directory.Exists(Path.Combine(destination, "Empty")));
            foreach (var (from, to) in new[] {
                ("root.txt", "root.txt"),
                (Path.Combine("Client", "notes.md"), Path.Combine("Acme", "notes.md")),
                (Path.Combine("Client", "Drawings", "plan.txt"), Path.Combine("Acme", "Drawings", "layout.txt")) })
            {
                Assert.Equal(File.ReadAllBytes(Path.Combine(template, from)), File.ReadAllBytes(Path.Combine(destination, to)));
            }
            // There are six entries: Empty, Acme, Acme/Drawings, root.txt, notes.md and
            // layout.txt. Nothing is left under an old name, and nothing is copied twice.
            Assert.Equal(6, Directory.GetFileSystemEntries(destination, "*", SearchOption.AllDirectories).Length);
            // The last progress message is "Completed.".
            Assert.Equal("Completed.", progress.Last());
        }

        [Fact]
        public void DryRunListsEachPlannedOperationOnceAndTouchesNothing()
        {
            // Paths are relative to the template and destination and written with backslashes on
            // every platform. Folders appear as well as files, each once.
            var expected = new List<(string, string)>
            {
                ("Client", "Acme"),
                ("Client\\Drawings", "Acme\\Drawings"),
                ("Client\\Drawings\\plan.txt", "Acme\\Drawings\\layout.txt"),
                ("Client\\notes.md", "Acme\\notes.md"),
                ("Empty", "Empty"),
                ("root.txt", "root.txt"),
            };

            Assert.Equal(expected, DryRun(NestedTemplate()));
            // The destination folder is never created during a dry run.
            Assert.False(Directory.Exists(destination));
        }

        [Fact]
        public void RenameRulesApplyInOrderIgnoringCaseAndLiterallyAndSkipEmptyRules()
        {
            WriteTemplateFile("alpha_1x0_1.0(b).txt");
            var inputs = Inputs(
                new SearchReplacePair("ALPHA", "beta"),
                new SearchReplacePair("Beta", "gamma"),
                new SearchReplacePair("1.0(b)", "$0"),
                new SearchReplacePair("", "X"),
                new SearchReplacePair("txt", null));

            // Traced: "ALPHA" turns alpha into beta, and "Beta" then turns that into gamma.
            // "1.0(b)" is matched as plain text, and "$0" is inserted as written. The rule with an
            // empty search and the rule with a null replacement change nothing, so .txt stays.
            Assert.Equal(new List<(string, string)> { ("alpha_1x0_1.0(b).txt", "gamma_1x0_$0.txt") }, DryRun(inputs));
        }

        [Fact]
        public void RepointsCadLinksAtTheRenamedCopies()
        {
            // This part sits beside the template, not under it, so its link cannot be pointed at a
            // copy.
            string outside = Path.Combine(root, "Bolt.SLDPRT");
            // The stub Document Manager reads each line as one external reference given as a full
            // path.
            string[] assembly = { Path.Combine(template, "Parts", "Widget.SLDPRT"), outside };
            WriteTemplateFile(Path.Combine("Parts", "Widget.SLDPRT"));
            WriteTemplateFile("Top.SLDASM", assembly);
            // The same text goes into a non-CAD file, which is expected to be copied byte for
            // byte.
            WriteTemplateFile("Top.txt", assembly);
            // The drawing links to the assembly, which is itself renamed from Top to Main.
            WriteTemplateFile("Top.SLDDRW", Path.Combine(template, "Top.SLDASM"));
            var progress = new ListProgress();

            new TemplateCopier(
                Inputs(new SearchReplacePair("Widget", "Gadget"), new SearchReplacePair("Top", "Main")),
                new FilesystemOperations(null, progress), progress).ProcessTemplate();

            // The Widget link now points to the renamed copy in the destination, while the outside
            // link stays unchanged.
            Assert.Equal(new[] { Path.Combine(destination, "Parts", "Gadget.SLDPRT"), outside },
                File.ReadAllLines(Path.Combine(destination, "Main.SLDASM")));
            // The unchanged outside link is reported through progress.
            Assert.Contains(progress, message => message.StartsWith(outside + " wasn't updated"));
            Assert.Equal(new[] { Path.Combine(destination, "Main.SLDASM") },
                File.ReadAllLines(Path.Combine(destination, "Main.SLDDRW")));
            Assert.Equal(assembly, File.ReadAllLines(Path.Combine(destination, "Main.txt")));
        }
    }
}
