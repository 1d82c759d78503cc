/*
 * Builds the source model straight from project files through AnalyzeProjects and inspects it,
 * without the export layer. The findType helper flattens every project's namespaces and types and
 * requires exactly one type with the given name. The cases cover the Lib project inferred from
 * App's reference, inheritance and fan-in/fan-out links across projects, unloadable projects being
 * logged and skipped, and references followed through more than one level.
 */
using SourceModel;
using Wellarex.BE;
using Wellarex.Utils;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace RenvaRex.Tests
{
    public class SourceModelTests
    {
        private static SM_Type findType(List<AnalyzedProject> projects, string name)
        {
            // Single throws if the name is missing or appears twice, so sample type names must
            // stay unique across all projects.
            return projects.SelectMany(p => p.GetProject().GetAllNamespaces()).SelectMany(n => n.GetAllTypes()).Single(t => t.Name == name);
        }

        [Fact]
        public void SampleModelResolvesTypesAcrossProjectsAndInfersTheReferencedProjectOnce()
        {
            // Only App.csproj is given. Lib must come from App's project reference, appear once,
            // and be flagged as referenced.
            List<AnalyzedProject> projects = new AnalyzeProjects(new AppManager()).analyzeAsync(new List<string> { Path.Combine(TestSupport.SampleFolder, "App", "App.csproj") });

            Assert.Equal(new[] { "App", "Lib" }, projects.Select(p => p.ProjectName));
            Assert.False(projects[0].GetProject().IsReferencedProject);
            Assert.True(projects[1].GetProject().IsReferencedProject);
            // Lib.Data must come before Lib, so this check depends on the order the analysis
            // yields.
            Assert.Equal(new[] { "Lib.Data", "Lib" }, projects[1].GetProject().GetAllNamespaces().Select(n => n.Name));
            SM_Type circle = findType(projects, "Circle");
            SM_Type shape = findType(projects, "Shape");
            SM_Type registry = findType(projects, "Registry");
            // The constructor counts as a method named after the type and comes first.
            Assert.Equal(new[] { "Circle", "Area" }, circle.Methods.Select(m => m.Name));
            Assert.Equal(new[] { "catalog" }, registry.Fields.Select(f => f.Name));
            // The links are object references across projects, so Circle in App points at the very
            // Shape instance built for Lib.
            Assert.Same(shape, circle.Parent);
            Assert.Equal(new[] { circle }, shape.Children);
            Assert.Contains(shape, circle.FanOutTypes);
            Assert.Contains(circle, shape.FanInTypes);
            // Program is the only type using Circle, and Registry's only outgoing dependency is
            // Catalog, through its field.
            Assert.Equal(new[] { findType(projects, "Program") }, circle.FanInTypes);
            Assert.Equal(new[] { findType(projects, "Catalog") }, registry.FanOutTypes);
        }

        [Fact]
        public void AProjectThatCannotBeLoadedIsReportedAndSkipped()
        {
            string folder = TestSupport.NewFolder();
            string notXml = Path.Combine(folder, "NotXml.csproj");
            // Content that is not XML, so loading this project fails.
            File.WriteAllText(notXml, "not a project");
            // This file is never created, so its path fails with a missing-file error.
            string missing = Path.Combine(folder, "Missing.csproj");

            // The two bad projects come first, to show that a failure doesn't stop the rest of the
            // list.
            List<AnalyzedProject> projects = new AnalyzeProjects(new AppManager()).analyzeAsync(
                new List<string> { missing, notXml, Path.Combine(TestSupport.SampleFolder, "Lib", "Lib.csproj") });

            Assert.Equal(new[] { "Lib" }, projects.Select(p => p.ProjectName));
            // The log is read from the app data folder that TestSupport redirects to a temp
            // folder. Contains is used because earlier tests may have written to the same log.
            string log = File.ReadAllText(Path.Combine(RegistryReader.getWellarexAppDataDir(), "Wellarex.log"));
            // Each entry names the project path, then gives the exception message on the next
            // line. For the missing file, only the message's start is matched.
            Assert.Contains("The selected project " + notXml + " could not be analyzed.\nData at the root level is invalid.", log);
            Assert.Contains("The selected project " + missing + " could not be analyzed.\nCould not find file", log);
        }

        [Fact]
        public void ProjectsReachedThroughReferencesOfReferencesAreAnalyzed()
        {
            string folder = TestSupport.NewFolder();
            string[] names = { "First", "Second", "Third" };
            // Builds a chain First → Second → Third with one class each. Only First is handed to
            // the analysis.
            for (int i = 0; i < names.Length; i++)
            {
                Directory.CreateDirectory(Path.Combine(folder, names[i]));
                // The last project gets no reference, which ends the chain. Each path is relative
                // to the referencing project's folder.
                string reference = i + 1 < names.Length ? "<ItemGroup><ProjectReference Include=\"..\\" + names[i + 1] + "\\" + names[i + 1] + ".csproj\" /></ItemGroup>" : "";
                File.WriteAllText(Path.Combine(folder, names[i], names[i] + ".csproj"), "<Project Sdk=\"Microsoft.NET.Sdk\">" + reference + "</Project>");
                File.WriteAllText(Path.Combine(folder, names[i], names[i] + ".cs"), "class " + names[i] + "Type { }");
            }

            List<AnalyzedProject> projects = new AnalyzeProjects(new AppManager()).analyzeAsync(new List<string> { Path.Combine(folder, "First", "First.csproj") });

            // Order must follow the chain, and only the requested project is not marked as
            // referenced.
            Assert.Equal(names, projects.Select(p => p.ProjectName));
            Assert.Equal(new[] { false, true, true }, projects.Select(p => p.GetProject().IsReferencedProject));
            // A class with no namespace declaration still gives exactly one namespace entry,
            // holding ThirdType.
            Assert.Equal("ThirdType", projects[2].GetProject().GetAllNamespaces().Single().GetAllTypes().Single().Name);
        }
    }
}
