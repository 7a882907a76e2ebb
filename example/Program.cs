/*
 * Parses the command line into copier inputs, then runs TemplateCopier twice over the same inputs.
 * The first run uses DryRunOperations to print each planned source and destination, and the second
 * uses FilesystemOperations to copy for real, with console progress.
 */
using System;
using System.IO;
using System.Linq;
using NDepend.Path;

namespace Renlezo.TemplateCopier.Example
{
    /// <summary>
    /// Usage: TEMPLATE DESTINATION [FIND=REPLACE ...]. Prints the dry run's plan, then copies.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            var inputs = new TemplateCopierInputs
            {
                TemplateFolder = Path.GetFullPath(args[0]).ToAbsoluteDirectoryPath(),
                DestinationFolder = Path.GetFullPath(args[1]).ToAbsoluteDirectoryPath(),
                SearchPairs = args.Skip(2).Select(rule => rule.Split('=', 2))
                    .Select(parts => new SearchReplacePair(parts[0], parts[1])).ToArray()
            };

            var dryRun = new DryRunOperations(inputs.TemplateFolder, inputs.DestinationFolder);
            new TemplateCopier(inputs, dryRun, new NullProgress()).ProcessTemplate();
            foreach (var operation in dryRun.Results)
                Console.WriteLine("{0} -> {1}", operation.SourceFilename, operation.DestFilename);

            var progress = new ConsoleProgress();
            // The licence key comes from the SWDM_LICENSE_KEY environment variable and is null
            // when that variable is unset.
            var operations = new FilesystemOperations(Environment.GetEnvironmentVariable("SWDM_LICENSE_KEY"), progress);
            new TemplateCopier(inputs, operations, progress).ProcessTemplate();
        }

        class ConsoleProgress : IProgress<string>
        {
            public void Report(string value)
            {
                Console.WriteLine(value);
            }
        }
    }
}
