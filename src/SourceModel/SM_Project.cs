/*
 * Reads one C# project file into the source model. LoadProject fills the source-file list and the
 * referenced-project paths, GenerateSourceModel groups every type declaration into namespaces, and
 * GenerateSourceModelSecondPass resolves type relations through the shared SM_ProjectList. The
 * second pass reads the types of every project in that list, so it should run only after each
 * project in the list has finished its first pass. UnloadProject empties the three lists but keeps
 * the path and name.
 */
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace SourceModel
{
    /// <summary>
    /// A C# project: its source files parsed by Roslyn, its namespaces and types, and the paths of
    /// the projects it references.
    /// </summary>
    class SM_Project
    {
        private readonly string path;
        private readonly SM_ProjectList projectList;
        /// <summary>
        /// Stays null until LoadProject fails, then holds that exception's message.
        /// </summary>
        private string errorMessage;
        private List<SM_SourceFile> sourceFiles = new List<SM_SourceFile>();
        private List<string> referencedProjects = new List<string>();
        private List<SM_Namespace> namespaces = new List<SM_Namespace>();

        internal SM_Project(string path, SM_ProjectList projectList)
        {
            this.path = toFullPath(path);
            this.projectList = projectList;
            // Taken from the normalised path, so "src\App.csproj" gives the name "App".
            Name = Path.GetFileNameWithoutExtension(this.path);
        }

        public string Name { get; private set; }
        public bool IsReferencedProject { get; set; }

        public string GetProjectPath()
        {
            return path;
        }

        public string GetErrorMessage()
        {
            return errorMessage;
        }

        public List<string> GetReferencedProjectList()
        {
            return referencedProjects;
        }

        public List<SM_Namespace> GetAllNamespaces()
        {
            return namespaces;
        }

        internal int GetLoc()
        {
            // Zero when nothing is loaded or after UnloadProject.
            return sourceFiles.Sum(f => SM_SourceFile.CountLines(f.Text));
        }

        /// <summary>
        /// Reads the &lt;Compile Include&gt; items, or every *.cs below the project folder outside
        /// bin/ and obj/ when there are none, and the &lt;ProjectReference Include&gt; paths. False
        /// when the project file or a source file cannot be read or is not XML.
        /// </summary>
        public bool LoadProject()
        {
            try
            {
                XDocument document = XDocument.Load(path);
                string folder = Path.GetDirectoryName(path);
                List<string> files = getIncludedPaths(document, "Compile", folder);
                // The fallback runs only when no Compile item has an Include attribute, and
                // sorting by path keeps the file order stable between runs. Files listed by
                // Compile items are not checked against bin/ or obj/.
                if (files.Count == 0)
                {
                    files = Directory.GetFiles(folder, "*.cs", SearchOption.AllDirectories).Where(f => !IsBuildOutput(folder, f)).OrderBy(f => f).ToList();
                }
                sourceFiles = files.Select(f => new SM_SourceFile(f)).ToList();
                referencedProjects = getIncludedPaths(document, "ProjectReference", folder);
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is XmlException || ex is UnauthorizedAccessException)
            {
                errorMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Namespaces and their types, nested types included, from the syntax trees.
        /// </summary>
        public void GenerateSourceModel()
        {
            // Starting from an empty list means a repeated call does not add every type twice.
            namespaces = new List<SM_Namespace>();
            foreach (SM_SourceFile file in sourceFiles)
            {
                foreach (TypeDeclarationSyntax declaration in file.Tree.GetRoot().DescendantNodes().OfType<TypeDeclarationSyntax>())
                {
                    // Ancestors lists the innermost namespace first, so Reverse puts it outermost
                    // first: a type in namespace B.C inside namespace A gives "A.B.C". Nested
                    // types take the namespace of the type that holds them.
                    string name = string.Join(".", declaration.Ancestors().OfType<BaseNamespaceDeclarationSyntax>().Reverse().Select(n => n.Name.ToString()));
                    if (name.Length == 0)
                    {
                        name = "(global)";
                    }
                    // Namespaces are merged by name, so one namespace spread over several files is
                    // one SM_Namespace.
                    SM_Namespace ns = namespaces.FirstOrDefault(n => n.Name == name);
                    if (ns == null)
                    {
                        ns = new SM_Namespace(name);
                        namespaces.Add(ns);
                    }
                    ns.GetAllTypes().Add(new SM_Type(declaration, file, ns, this));
                }
            }
        }

        /// <summary>
        /// Resolves parents, children, fan-in and fan-out across all projects of the list.
        /// </summary>
        public void GenerateSourceModelSecondPass()
        {
            // Types are grouped by Name alone, so types with the same name in different namespaces
            // or projects share one list.
            Dictionary<string, List<SM_Type>> typesByName = projectList.GetTypesByName();
            foreach (SM_Namespace ns in namespaces)
            {
                foreach (SM_Type type in ns.GetAllTypes())
                {
                    type.ResolveRelations(typesByName);
                }
            }
        }

        public void UnloadProject()
        {
            sourceFiles = new List<SM_SourceFile>();
            namespaces = new List<SM_Namespace>();
            referencedProjects = new List<string>();
        }

        /// <summary>
        /// The referenced project paths of a project file; none when it cannot be read.
        /// </summary>
        internal static List<string> ReadProjectReferences(string projectPath)
        {
            string fullPath = toFullPath(projectPath);
            try
            {
                return getIncludedPaths(XDocument.Load(fullPath), "ProjectReference", Path.GetDirectoryName(fullPath));
            }
            catch (Exception ex) when (ex is IOException || ex is XmlException || ex is UnauthorizedAccessException)
            {
                return new List<string>();
            }
        }

        internal static bool IsBuildOutput(string folder, string file)
        {
            // Only whole path segments match. A file under bin/Debug is skipped, but one under
            // binary/ is kept.
            string[] parts = Path.GetRelativePath(folder, file).Split(Path.DirectorySeparatorChar);
            return parts.Contains("bin") || parts.Contains("obj");
        }

        private static List<string> getIncludedPaths(XDocument document, string item, string folder)
        {
            // LocalName ignores the MSBuild XML namespace of older project files. Each Include is
            // resolved against the project's own folder.
            return document.Descendants().Where(e => e.Name.LocalName == item && e.Attribute("Include") != null)
                .Select(e => toFullPath(Path.Combine(folder, e.Attribute("Include").Value))).ToList();
        }

        private static string toFullPath(string path)
        {
            // Backslashes become the platform separator first, so "..\Lib\Lib.csproj" also
            // resolves on systems that use '/'.
            return Path.GetFullPath(path.Replace('\\', Path.DirectorySeparatorChar));
        }
    }
}
