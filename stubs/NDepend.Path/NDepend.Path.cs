// Replacement for the NDepend.Path package, which no registry here serves: only the members that
// Renlezo.TemplateCopier calls, written from those callers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IOPath = System.IO.Path;

namespace NDepend.Path
{
    public interface IAbsoluteDirectoryPath
    {
        IEnumerable<IAbsoluteDirectoryPath> ChildrenDirectoriesPath { get; }
        DirectoryInfo DirectoryInfo { get; }
        IRelativeDirectoryPath GetRelativePathFrom(IAbsoluteDirectoryPath pivotDirectory);
    }

    public interface IAbsoluteFilePath
    {
        bool CanGetRelativePathFrom(IAbsoluteDirectoryPath pivotDirectory);
        IRelativeFilePath GetRelativePathFrom(IAbsoluteDirectoryPath pivotDirectory);
    }

    public interface IRelativeDirectoryPath
    {
        IAbsoluteDirectoryPath GetAbsolutePathFrom(IAbsoluteDirectoryPath pivotDirectory);
        IRelativeFilePath GetChildFileWithName(string fileName);
    }

    public interface IRelativeFilePath
    {
        IAbsoluteFilePath GetAbsolutePathFrom(IAbsoluteDirectoryPath pivotDirectory);
    }

    public static class PathHelpers
    {
        public static IAbsoluteDirectoryPath ToAbsoluteDirectoryPath(this string path)
        {
            return new AbsolutePath(path);
        }

        public static IAbsoluteFilePath ToAbsoluteFilePath(this string path)
        {
            return new AbsolutePath(path);
        }

        public static IRelativeDirectoryPath ToRelativeDirectoryPath(this string path)
        {
            return new RelativePath(path);
        }

        public static IRelativeFilePath ToRelativeFilePath(this string path)
        {
            return new RelativePath(path);
        }
    }

    /// <summary>
    /// This machine's full path with no trailing separator, so one folder always gives one string.
    /// </summary>
    class AbsolutePath : IAbsoluteDirectoryPath, IAbsoluteFilePath
    {
        private readonly string path;

        public AbsolutePath(string path)
        {
            if (!IOPath.IsPathFullyQualified(path))
                throw new ArgumentException(string.Format("{0} is not an absolute path", path));
            this.path = IOPath.TrimEndingDirectorySeparator(IOPath.GetFullPath(path));
        }

        public IEnumerable<IAbsoluteDirectoryPath> ChildrenDirectoriesPath
        {
            get { return Directory.GetDirectories(path).Select(PathHelpers.ToAbsoluteDirectoryPath); }
        }

        public DirectoryInfo DirectoryInfo
        {
            get { return new DirectoryInfo(path); }
        }

        /// <summary>
        /// Here only a path at or below the pivot counts, so GetRelativePathFrom throws for a
        /// sibling folder. NDepend.Path differs: a path on the same root also gives a relative path
        /// that climbs with "..\".
        /// </summary>
        public bool CanGetRelativePathFrom(IAbsoluteDirectoryPath pivotDirectory)
        {
            string relative = IOPath.GetRelativePath(pivotDirectory.ToString(), path);
            return relative != ".." && !relative.StartsWith(".." + IOPath.DirectorySeparatorChar) && !IOPath.IsPathRooted(relative);
        }

        /// <summary>
        /// Written ".\a\b" with backslashes, and "." for the folder itself.
        /// </summary>
        private RelativePath GetRelativePath(IAbsoluteDirectoryPath pivotDirectory)
        {
            if (!CanGetRelativePathFrom(pivotDirectory))
                throw new ArgumentException(string.Format("{0} is not under {1}", path, pivotDirectory));

            string relative = IOPath.GetRelativePath(pivotDirectory.ToString(), path);
            return new RelativePath(relative == "." ? "." : ".\\" + relative.Replace(IOPath.DirectorySeparatorChar, '\\'));
        }

        IRelativeDirectoryPath IAbsoluteDirectoryPath.GetRelativePathFrom(IAbsoluteDirectoryPath pivotDirectory)
        {
            return GetRelativePath(pivotDirectory);
        }

        IRelativeFilePath IAbsoluteFilePath.GetRelativePathFrom(IAbsoluteDirectoryPath pivotDirectory)
        {
            return GetRelativePath(pivotDirectory);
        }

        public override string ToString()
        {
            return path;
        }
    }

    class RelativePath : IRelativeDirectoryPath, IRelativeFilePath
    {
        private readonly string path;

        public RelativePath(string path)
        {
            this.path = path;
        }

        public IRelativeFilePath GetChildFileWithName(string fileName)
        {
            return new RelativePath(path + "\\" + fileName);
        }

        private AbsolutePath GetAbsolutePath(IAbsoluteDirectoryPath pivotDirectory)
        {
            return new AbsolutePath(IOPath.Combine(pivotDirectory.ToString(), path.Replace('\\', IOPath.DirectorySeparatorChar)));
        }

        IAbsoluteDirectoryPath IRelativeDirectoryPath.GetAbsolutePathFrom(IAbsoluteDirectoryPath pivotDirectory)
        {
            return GetAbsolutePath(pivotDirectory);
        }

        IAbsoluteFilePath IRelativeFilePath.GetAbsolutePathFrom(IAbsoluteDirectoryPath pivotDirectory)
        {
            return GetAbsolutePath(pivotDirectory);
        }

        public override string ToString()
        {
            return path;
        }
    }
}
