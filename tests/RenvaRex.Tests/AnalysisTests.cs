/*
 * Analyses small C# sources, built as strings, through TestSupport.AnalyzeSources. It checks
 * metrics, design, implementation and architecture smells by their exact cause texts, the hotspot
 * count and clone detection. It also checks that a user's threshold file overrides the shipped
 * one. Most sources pair a case that meets a limit with one that misses it by one.
 */
using Wellarex.BE;
using Wellarex.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace RenvaRex.Tests
{
    public class AnalysisTests
    {
        /// <summary>
        /// Concatenates text(0) to text(count - 1): repeat(3, i =&gt; "M" + i + " ") gives "M0 M1
        /// M2 ".
        /// </summary>
        private static string repeat(int count, Func<int, string> text)
        {
            return string.Concat(Enumerable.Range(0, count).Select(text));
        }

        /// <summary>
        /// Gives the smells of one type, or of a namespace when the smell has no type name, as
        /// "Name: Cause". Since &amp;&amp; binds tighter than ||, passing "" takes every smell
        /// without a type name, whatever its namespace.
        /// </summary>
        private static List<string> smellsOf(List<Smell> smells, string typeOrNamespace)
        {
            return smells.Where(s => s.TypeName == typeOrNamespace || s.TypeName == "" && s.Namespace == typeOrNamespace).Select(s => s.Name + ": " + s.Cause).ToList();
        }

        [Fact]
        public void TypeAndMethodMetricsAreComputedFromTheSource()
        {
            // Leaf sits under Mid and Base, a depth of 2; its constructor and Get are both public.
            // The WMC of 12 is the constructor's 1 plus Get's complexity of 11.
            AnalyzedProject project = TestSupport.AnalyzeSources(@"namespace N
{
    class Base { }
    class Mid : Base { }
    class Leaf : Mid
    {
        private int a;
        private int? b;

        public Leaf(int a) { this.a = a; }

        public int Get(int x, bool y)
        {
            if (x > 0 && x < 9 || y) { x++; }
            while (x > 9) { x--; }
            for (int i = 0; i < x; i++) { }
            foreach (int i in new int[0]) { }
            switch (x) { case 1: break; default: break; }
            try { } catch { }
            return x > 0 ? a : b ?? 0;
        }
    }
}");
            TypeMetrics leaf = project.TypeMetricsList.Single(m => m.Type.Name == "Leaf");
            // A boxed int never equals a boxed double, so each expected value must have its
            // property's type, hence 0.25 and -1.0 as doubles.
            Assert.Equal(new object[] { 16, 2, 2, 2, 12, 2, 0, 0.25, 0, 1 },
                new object[] { leaf.LOC, leaf.NOF, leaf.NOM, leaf.NOPM, leaf.WMC, leaf.DIT, leaf.NC, leaf.LCOM, leaf.FANIN, leaf.FANOUT });
            TypeMetrics mid = project.TypeMetricsList.Single(m => m.Type.Name == "Mid");
            // Mid has no methods or fields and is expected to give -1.0 as LCOM. Its fan-in and
            // fan-out of 1 can only come from Leaf deriving from it and it deriving from Base.
            Assert.Equal(new object[] { 1, 1, 1, 1, -1.0 }, new object[] { mid.DIT, mid.NC, mid.FANIN, mid.FANOUT, mid.LCOM });
            MethodMetrics get = project.MethodMetricsList.Single(m => m.Method.Name == "Get");
            Assert.Equal(new[] { 10, 11, 2 }, new[] { get.LOC, get.CC, get.PC });
        }

        [Fact]
        public void DesignSmellsAreDetectedAtTheirThresholds()
        {
            // The fields of Wide and Fields give Almost, Facets, Fields and Big a fan-in, which
            // keeps Almost free of the Unutilized Abstraction that D6 shows. Almost's 19 public
            // methods and D5's depth of 5 each fall one short of the limits.
            AnalyzedProject project = TestSupport.AnalyzeSources(
                "class Big { " + repeat(20, i => "public void M" + i + "() { } ") + "}",
                "class Almost { " + repeat(19, i => "public void M" + i + "() { } ") + "}",
                "class Facets { " + repeat(7, i => "int f" + i + "; void M" + i + "() { f" + i + "++; } ") + "}",
                "class Fields { public int open; public const int Fixed = 1; public readonly int closed; Big big; }",
                "class Hub { " + repeat(20, i => "H" + i + " h" + i + "; ") + "} " + repeat(20, i => "class H" + i + " { Hub hub; } "),
                "class Wide { Almost almost; Facets facets; Fields fields; } " + repeat(10, i => "class W" + i + " : Wide { } "),
                "class D0 { } " + repeat(6, i => "class D" + (i + 1) + " : D" + i + " { } "));

            Assert.Contains("Insufficient Modularization: The type has 20 public methods, 20 methods and a WMC of 20.", smellsOf(project.DesignSmellList, "Big"));
            Assert.Empty(smellsOf(project.DesignSmellList, "Almost"));
            // Each method uses only its own field, so no two methods share one.
            Assert.Contains("Multifaceted Abstraction: The type has an LCOM of 0.86 with 7 methods and 7 fields.", smellsOf(project.DesignSmellList, "Facets"));
            // The const and readonly public fields are not reported, only open.
            Assert.Contains("Deficient Encapsulation: The type has 1 public fields: open.", smellsOf(project.DesignSmellList, "Fields"));
            // Hub refers to each H type and each refers back, so fan-in and fan-out are 20 and the
            // types form a cycle.
            Assert.Contains("Hub-like Modularization: The type has a fan-in of 20 and a fan-out of 20.", smellsOf(project.DesignSmellList, "Hub"));
            Assert.Contains(smellsOf(project.DesignSmellList, "Hub"), s => s.StartsWith("Cyclically-dependent Modularization: The type and H0 H1 H2"));
            Assert.Contains("Wide Hierarchy: The type has 10 children.", smellsOf(project.DesignSmellList, "Wide"));
            Assert.Equal(new[] { "Unutilized Abstraction: The type has a fan-in of 0 and no children.", "Deep Hierarchy: The type has a depth of inheritance of 6." },
                smellsOf(project.DesignSmellList, "D6"));
            Assert.Empty(smellsOf(project.DesignSmellList, "D5"));
        }

        [Fact]
        public void ImplementationSmellsAndHotspotsAreDetectedAndTheUsersThresholdsOverrideTheShippedOnes()
        {
            // Sits on both sides of several limits: names of 33 and 30 characters, five and four
            // parameters, conditions with three and two logical operators, catch blocks without
            // and with a statement, and the numbers 42, 1 and 0. Long spans 100 lines: its
            // signature, two braces and 97 calls.
            string source = @"class Impl
{
    private int aFieldWhoseNameIsLongerThanThirty;
    private int aFieldWhoseNameIsThirtyLetters;

    int Five(int a, int b, int c, int d, int e) { return a; }

    int Four(int a, int b, int c, int d) { return a; }

    void Long()
    {
" + repeat(97, i => "        Five(0, 1, 0, 1, 0);\n") + @"    }

    void Branches(bool a, bool b, bool c, bool d)
    {
        if (a && b || c && d) { }
        if (a && b || c) { }
        try { } catch { }
        try { } catch { throw; }
        int x = 42 + 1 + 0;
        switch (x) { case 1: break; }
        switch (x) { default: break; }
        string text = ""This statement is longer than one hundred and twenty characters once the declaration around it is counted in."";
        string shorter = ""This statement is one hundred and twenty characters long, once the declaration around it is counted."";
    }
}";
            List<string> expected = new List<string>
            {
                "Long Identifier: The identifier aFieldWhoseNameIsLongerThanThirty has 33 characters.",
                "Long Parameter List: The method has 5 parameters.",
                "Long Method: The method has 100 lines of code.",
                "Complex Method: The method has a cyclomatic complexity of 11.",
                "Long Statement: The statement has 126 characters.",
                "Complex Conditional: The condition has 3 logical operators.",
                "Empty Catch Block: The catch block has no statements.",
                "Magic Number: The method uses the number 42.",
                "Missing Default: The switch statement has no default case."
            };
            AnalyzedProject project = TestSupport.AnalyzeSources(source);
            // Equal fixes the exact list and order of Impl's implementation smells.
            Assert.Equal(expected, smellsOf(project.ImplSmellList, "Impl"));
            project.ComputeHotspots();
            // The one hotspot counts 10 smells against the nine listed above, so it takes in at
            // least one smell of another kind.
            Assert.Equal(10, project.HotspotList.Single().SmellCount);

            string userConfig = Path.Combine(RegistryReader.getWellarexAppDataDir(), "SmellThreshold.config");
            // The user's copy raises the parameter limit from 5 to 6, which SmellThresholds
            // prefers to the shipped file, so Five is no longer reported. If the shipped value
            // changes, Replace matches nothing and the assertion fails. The finally block restores
            // the shipped thresholds for later tests.
            File.WriteAllText(userConfig, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "SmellThreshold.config"))
                .Replace("<LPL_PC_Threshold>5<", "<LPL_PC_Threshold>6<"));
            try
            {
                Assert.DoesNotContain(smellsOf(TestSupport.AnalyzeSources(source).ImplSmellList, "Impl"), s => s.StartsWith("Long Parameter List"));
            }
            finally
            {
                File.Delete(userConfig);
            }
        }

        [Fact]
        public void ArchitectureSmellsAreDetectedOverTheProjectsNamespaces()
        {
            // U is used by W and uses V, an instability of 1/(1+1) = 0.5. V is used by U and uses
            // X and Y, 2/(1+2) = 0.67, which is higher than U's, hence the smell. G's 30 types
            // trigger God Component; Almost's 29 do not.
            AnalyzedProject project = TestSupport.AnalyzeSources(
                "namespace P { class A { Q.B b; } } namespace Q { class B { P.A a; } }",
                "namespace W { class TW { U.TU u; } } namespace U { class TU { V.TV v; } } namespace V { class TV { X.TX x; Y.TY y; } } namespace X { class TX { } } namespace Y { class TY { } }",
                "namespace G { " + repeat(30, i => "class G" + i + " { } ") + "} namespace Almost { " + repeat(29, i => "class A" + i + " { } ") + "}");
            // Each namespace's type refers to all six types, so every namespace depends on the
            // five others. This fits an average degree of 10, counted as five outgoing plus five
            // incoming.
            AnalyzedProject dense = TestSupport.AnalyzeSources(repeat(6, i => "namespace D" + i + " { class T" + i + " { " + repeat(6, j => "D" + j + ".T" + j + " t" + j + "; ") + "} } "));

            Assert.Equal(new[]
            {
                "P: Cyclic Dependency: The namespace reaches itself through its dependencies on Q.",
                "Q: Cyclic Dependency: The namespace reaches itself through its dependencies on P.",
                "U: Unstable Dependency: The namespace has an instability of 0.5 and depends on V, whose instability is 0.67.",
                "G: God Component: The namespace has 30 types."
            }, project.ArchSmellList.Select(s => s.Namespace + ": " + s.Name + ": " + s.Cause));
            // These namespaces also form cycles, so smellsOf with "" returns further namespace
            // smells, and the Dense Structure one is expected last.
            Assert.Equal("Dense Structure: The namespaces of Test have an average degree of 10.", smellsOf(dense.ArchSmellList, "").Last());
        }

        [Fact]
        public void ARunOfEqualLinesInTwoTypesIsOneCloneAndMakesBothDuplicateAbstractions()
        {
            // The detector skips brace-only lines, so Second's extra braces leave its ten lines
            // aligned with First's. Third shares only the nine lines from v1 on, and the test
            // expects that to be too few, so clone 0 stands in exactly 2 places.
            string tenLines = repeat(10, i => "        int v" + i + " = " + i + ";\n");
            AnalyzedProject project = TestSupport.AnalyzeSources(
                "class First\n{\n    void M()\n    {\n" + tenLines + "    }\n}\n",
                "class Second\n{\n    void N()\n    {\n        {\n" + tenLines + "        }\n    }\n}\n",
                "class Third\n{\n    void O()\n    {\n" + tenLines.Substring(tenLines.IndexOf('\n') + 1) + "    }\n}\n");

            Assert.Equal("Duplicate Abstraction: The type takes in clone 0, which stands in 2 places.", smellsOf(project.DesignSmellList, "First").Single(s => s.StartsWith("Duplicate")));
            Assert.Contains("Duplicate Abstraction: The type takes in clone 0, which stands in 2 places.", smellsOf(project.DesignSmellList, "Second"));
            Assert.DoesNotContain(smellsOf(project.DesignSmellList, "Third"), s => s.StartsWith("Duplicate"));
        }
    }
}
