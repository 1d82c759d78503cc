/*
 * Runs solution and batch modes on the sample through the helper that skips the licence check,
 * then reads back what they wrote. The -C option writes one CSV per kind of result into the given
 * folder, and -X writes one XML file with a Project element per project. The batch case checks
 * that a project listed alone is exported without the Lib project it references.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace RenvaRex.Tests
{
    public class ExportTests
    {
        private static readonly string sampleSolution = Path.Combine(TestSupport.SampleFolder, "Sample.sln");

        [Fact]
        public void SolutionResultsAreExportedAsCsvFiles()
        {
            string folder = TestSupport.NewFolder("csv-out");

            TestSupport.RunBehindLicenceCheck(sampleSolution, "-C", folder);

            // Rows start with project, namespace and type, then the metric columns. Circle's row
            // is matched whole, so any change in a value or in column order fails it.
            Assert.Contains("App,App,Circle,12,1,2,2,2,1,0,0,1,1", File.ReadAllLines(Path.Combine(folder, "TypeMetrics.csv")));
            // Method rows add the method name after the type name.
            Assert.Contains("Lib,Lib,Registry,Count,11,3,1", File.ReadAllLines(Path.Combine(folder, "MethodMetrics.csv")));
            // Take(2) checks the header and that the first smell row is Program's Unutilized
            // Abstraction, so row order matters here.
            Assert.Equal(new[] { "Project,Namespace,Type,Smell,Cause", "App,App,Program,Unutilized Abstraction,The type has a fan-in of 0 and no children." },
                File.ReadAllLines(Path.Combine(folder, "DesignSmells.csv")).Take(2));
            // Matches the five parameters of Program.Sum in the sample.
            Assert.Contains("App,App,Program,Sum,Long Parameter List,The method has 5 parameters.", File.ReadAllLines(Path.Combine(folder, "ImplementationSmells.csv")));
            // Architecture rows have no type column, only project, namespace, smell and cause.
            Assert.Contains("Lib,Lib,Cyclic Dependency,The namespace reaches itself through its dependencies on Lib.Data.", File.ReadAllLines(Path.Combine(folder, "ArchitectureSmells.csv")));
        }

        [Fact]
        public void SolutionResultsAreExportedAsOneXmlFile()
        {
            string file = Path.Combine(TestSupport.NewFolder("xml-out"), "results.xml");

            TestSupport.RunBehindLicenceCheck(sampleSolution, "-X", file);

            // Projects come in analysis order, App then Lib, and the indexes below rely on that.
            XElement[] projects = XDocument.Load(file).Root.Elements("Project").ToArray();
            Assert.Equal(new[] { "App", "Lib" }, projects.Select(p => p.Attribute("Name").Value));
            // The PC value 5 on Sum's row matches the five parameters reported in the CSV case.
            Assert.Equal("5", projects[0].Element("MethodMetrics").Elements().Single(r => r.Attribute("Method").Value == "Sum").Attribute("PC").Value);
            Assert.Equal("Deficient Encapsulation", projects[1].Element("DesignSmells").Elements().Single(r => r.Attribute("Type").Value == "Shape").Attribute("Smell").Value);
            // Single() requires Lib to have exactly one implementation smell: the switch with no
            // default in Registry.Count.
            Assert.Equal("Missing Default", projects[1].Element("ImplementationSmells").Elements().Single().Attribute("Smell").Value);
            // Two cyclic-dependency rows, which fits Lib and Lib.Data each depending on the other:
            // Registry holds a Catalog, and Catalog.Owner is a Registry.
            Assert.Equal(2, projects[1].Element("ArchitectureSmells").Elements().Count(r => r.Attribute("Smell").Value == "Cyclic Dependency"));
        }

        [Fact]
        public void BatchProjectsAreExportedWithoutTheirReferencedProjects()
        {
            string folder = TestSupport.NewFolder("batch-out");
            string batchFile = Path.Combine(folder, "batch.txt");
            // The batch file lists only App.csproj, which references Lib.
            File.WriteAllLines(batchFile, new[] { "[Projects]", Path.Combine(TestSupport.SampleFolder, "App", "App.csproj") });

            // The run with no export option writes the CSV files checked below. The second run
            // writes the XML file into the same folder.
            TestSupport.RunBehindLicenceCheck(batchFile, folder);
            TestSupport.RunBehindLicenceCheck(batchFile, "-X", Path.Combine(folder, "results.xml"));

            // Skip(1) drops the header. Only App's three smells remain, in this order, and none
            // come from Lib.
            Assert.Equal(new[] { "App,App,Circle,Area,Magic Number,The method uses the number 3.14.", "App,App,Program,Sum,Long Parameter List,The method has 5 parameters.",
                "App,App,Program,Load,Empty Catch Block,The catch block has no statements." }, File.ReadAllLines(Path.Combine(folder, "ImplementationSmells.csv")).Skip(1));
            // Column 2 is the type name, so only App's two types may appear.
            Assert.Equal(new[] { "Circle", "Program" }, File.ReadAllLines(Path.Combine(folder, "TypeMetrics.csv")).Skip(1).Select(l => l.Split(',')[2]));
            Assert.Equal(new[] { "App" }, XDocument.Load(Path.Combine(folder, "results.xml")).Root.Elements("Project").Select(p => p.Attribute("Name").Value));
        }
    }
}
