/*
 * Turns one project's source model into metric tables, smell lists and hotspots. ComputeMetrics
 * must run first, and only after type relations are resolved, because DIT, NC, FANIN and FANOUT
 * read Parent, Children and the fan lists. DetectDesignSmells and DetectImplSmells read its lists,
 * and ComputeHotspots counts the smells they produced, so calling it earlier finds none. Each
 * detect method fetches thresholds from the SmellThresholds instance on every call and replaces
 * its list, so a rerun does not append to old results. Design smells also need the clone sets
 * given at construction.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SourceModel;
using Wellarex.BE.Preferences;
using WellarexCodeCloneDetector;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Wellarex.BE
{
    /// <summary>
    /// The metrics, smells and hotspots of one project. Each method fills its own list anew.
    /// </summary>
    class AnalyzedProject
    {
        /// <summary>
        /// Each node of these kinds adds one to cyclomatic complexity, while default labels and
        /// else branches add nothing; for example, if (a &amp;&amp; b) x(); else y(); gives 1 + 1 +
        /// 1 = 3.
        /// </summary>
        private static readonly SyntaxKind[] branchKinds =
        {
            SyntaxKind.IfStatement, SyntaxKind.WhileStatement, SyntaxKind.ForStatement, SyntaxKind.ForEachStatement,
            SyntaxKind.ForEachVariableStatement, SyntaxKind.CaseSwitchLabel, SyntaxKind.CasePatternSwitchLabel, SyntaxKind.CatchClause,
            SyntaxKind.LogicalAndExpression, SyntaxKind.LogicalOrExpression, SyntaxKind.ConditionalExpression, SyntaxKind.CoalesceExpression
        };

        private SM_Project project;
        private List<CloneSet> cloneSets;

        public AnalyzedProject(SM_Project project, List<CloneSet> cloneSets)
        {
            this.project = project;
            this.cloneSets = cloneSets;
        }

        public string ProjectName
        {
            get { return project.Name; }
        }

        public List<TypeMetrics> TypeMetricsList { get; private set; } = new List<TypeMetrics>();
        public List<MethodMetrics> MethodMetricsList { get; private set; } = new List<MethodMetrics>();
        public List<Smell> DesignSmellList { get; private set; } = new List<Smell>();
        public List<Smell> ImplSmellList { get; private set; } = new List<Smell>();
        public List<Smell> ArchSmellList { get; private set; } = new List<Smell>();
        public List<Hotspot> HotspotList { get; private set; } = new List<Hotspot>();

        public SM_Project GetProject()
        {
            return project;
        }

        public void ComputeMetrics()
        {
            // Lambdas and local functions inside a method count toward its CC and LOC, because
            // DescendantNodes and the syntax text include them.
            MethodMetricsList = getTypes().SelectMany(t => t.Methods).Select(m => new MethodMetrics
            {
                Method = m,
                LOC = SM_SourceFile.CountLines(m.Syntax.ToString()),
                CC = 1 + m.Syntax.DescendantNodes().Count(n => branchKinds.Contains(n.Kind())),
                PC = m.Syntax.ParameterList.Parameters.Count
            }).ToList();
            TypeMetricsList = getTypes().Select(t => new TypeMetrics
            {
                Type = t,
                LOC = SM_SourceFile.CountLines(t.Syntax.ToString()),
                NOF = t.Fields.Count,
                NOM = t.Methods.Count,
                NOPM = t.Methods.Count(m => m.Syntax.Modifiers.Any(SyntaxKind.PublicKeyword)),
                WMC = MethodMetricsList.Where(m => m.Method.Type == t).Sum(m => m.CC),
                DIT = getDepthOfInheritance(t),
                NC = t.Children.Count,
                LCOM = getLackOfCohesion(t),
                FANIN = t.FanInTypes.Count,
                FANOUT = t.FanOutTypes.Count
            }).ToList();
        }

        public void DetectDesignSmells()
        {
            SmellThresholdDTO thresholds = SmellThresholds.getInstance().getStoredSmellThresholdDTO();
            DesignSmellList = new List<Smell>();
            foreach (TypeMetrics m in TypeMetricsList)
            {
                SM_Type t = m.Type;
                // Any one of the three limits is enough, and a type over several of them still
                // gets one smell.
                if (m.NOPM >= thresholds.IM_NOPM_Threshold || m.NOM >= thresholds.IM_NOM_Threshold || m.WMC >= thresholds.IM_WMC_Threshold)
                {
                    DesignSmellList.Add(newSmell(t, null, "Insufficient Modularization", "The type has " + m.NOPM + " public methods, " + m.NOM + " methods and a WMC of " + m.WMC + "."));
                }
                // All three must hold; the LCOM of -1 given to a type without methods or fields
                // stays below any non-negative limit.
                if (m.LCOM >= thresholds.MA_LCOM_Threshold && m.NOM >= thresholds.MA_NOM_Threshold && m.NOF >= thresholds.MA_NOF_Threshold)
                {
                    DesignSmellList.Add(newSmell(t, null, "Multifaceted Abstraction", "The type has an LCOM of " + format(m.LCOM) + " with " + m.NOM + " methods and " + m.NOF + " fields."));
                }
                // Static public fields count too; const and readonly ones are exempt.
                List<string> publicFields = t.Fields.Where(f => f.Syntax.Modifiers.Any(SyntaxKind.PublicKeyword) && !f.Syntax.Modifiers.Any(SyntaxKind.ConstKeyword)
                    && !f.Syntax.Modifiers.Any(SyntaxKind.ReadOnlyKeyword)).Select(f => f.Name).ToList();
                if (publicFields.Count > 0)
                {
                    DesignSmellList.Add(newSmell(t, null, "Deficient Encapsulation", "The type has " + publicFields.Count + " public fields: " + string.Join(" ", publicFields) + "."));
                }
                // There is no threshold here: any type that no model type uses and none inherits
                // from is reported.
                if (m.FANIN == 0 && m.NC == 0)
                {
                    DesignSmellList.Add(newSmell(t, null, "Unutilized Abstraction", "The type has a fan-in of 0 and no children."));
                }
                if (m.FANIN >= thresholds.HUB_FANIN_Threshold && m.FANOUT >= thresholds.HUB_FANOUT_Threshold)
                {
                    DesignSmellList.Add(newSmell(t, null, "Hub-like Modularization", "The type has a fan-in of " + m.FANIN + " and a fan-out of " + m.FANOUT + "."));
                }
                // Only two-type cycles are caught, and each side of a pair in this project reports
                // it, so a mutual use of A and B gives two smells.
                List<string> cyclicTypes = t.FanOutTypes.Where(u => u.FanOutTypes.Contains(t)).Select(u => u.Name).ToList();
                if (cyclicTypes.Count > 0)
                {
                    DesignSmellList.Add(newSmell(t, null, "Cyclically-dependent Modularization", "The type and " + string.Join(" ", cyclicTypes) + " use each other."));
                }
                if (m.NC >= thresholds.WH_NC_Threshold)
                {
                    DesignSmellList.Add(newSmell(t, null, "Wide Hierarchy", "The type has " + m.NC + " children."));
                }
                if (m.DIT >= thresholds.DH_DIT_Threshold)
                {
                    DesignSmellList.Add(newSmell(t, null, "Deep Hierarchy", "The type has a depth of inheritance of " + m.DIT + "."));
                }
                // Clone places are matched by the same SM_SourceFile object and a line range; only
                // the first matching set is reported, and a place inside a nested type also lies
                // inside its outer type's range.
                CloneSet clone = cloneSets.FirstOrDefault(s => s.Places.Any(p => p.SourceFile == t.GetSourceFile() && p.StartLine >= t.StartLine && p.EndLine <= t.EndLine));
                if (clone != null)
                {
                    DesignSmellList.Add(newSmell(t, null, "Duplicate Abstraction", "The type takes in clone " + clone.Index + ", which stands in " + clone.Places.Count + " places."));
                }
            }
        }

        public void DetectImplSmells()
        {
            SmellThresholdDTO thresholds = SmellThresholds.getInstance().getStoredSmellThresholdDTO();
            ImplSmellList = new List<Smell>();
            foreach (SM_Type t in getTypes())
            {
                // Fields are checked per type with no method, so their smells carry an empty
                // MethodName; the limit is strict, so a name of exactly the limit's length passes.
                foreach (SM_Field field in t.Fields.Where(f => f.Name.Length > thresholds.LI_Length_Threshold))
                {
                    ImplSmellList.Add(newSmell(t, null, "Long Identifier", "The identifier " + field.Name + " has " + field.Name.Length + " characters."));
                }
            }
            foreach (MethodMetrics m in MethodMetricsList)
            {
                SM_Type t = m.Method.Type;
                SyntaxNode method = m.Method.Syntax;
                if (m.LOC >= thresholds.LM_LOC_Threshold)
                {
                    ImplSmellList.Add(newSmell(t, m.Method, "Long Method", "The method has " + m.LOC + " lines of code."));
                }
                if (m.CC >= thresholds.CM_CC_Threshold)
                {
                    ImplSmellList.Add(newSmell(t, m.Method, "Complex Method", "The method has a cyclomatic complexity of " + m.CC + "."));
                }
                if (m.PC >= thresholds.LPL_PC_Threshold)
                {
                    ImplSmellList.Add(newSmell(t, m.Method, "Long Parameter List", "The method has " + m.PC + " parameters."));
                }
                // The method name, its parameters and every declarator inside the body are
                // checked, including declarators in lambdas.
                IEnumerable<string> identifiers = new[] { m.Method.Name }.Concat(m.Method.Syntax.ParameterList.Parameters.Select(p => p.Identifier.Text))
                    .Concat(method.DescendantNodes().OfType<VariableDeclaratorSyntax>().Select(v => v.Identifier.Text));
                foreach (string identifier in identifiers.Where(i => i.Length > thresholds.LI_Length_Threshold))
                {
                    ImplSmellList.Add(newSmell(t, m.Method, "Long Identifier", "The identifier " + identifier + " has " + identifier.Length + " characters."));
                }
                // The body block is itself a descendant statement, and each nested statement is
                // measured on its own.
                foreach (StatementSyntax statement in method.DescendantNodes().OfType<StatementSyntax>())
                {
                    int length = getStatementLength(statement);
                    if (length > thresholds.LS_Length_Threshold)
                    {
                        ImplSmellList.Add(newSmell(t, m.Method, "Long Statement", "The statement has " + length + " characters."));
                    }
                }
                foreach (SyntaxNode node in method.DescendantNodes())
                {
                    // Only the conditions of if, while and ?: are measured; for, do and other
                    // expressions are not.
                    ExpressionSyntax condition = node is IfStatementSyntax ifStatement ? ifStatement.Condition
                        : node is WhileStatementSyntax whileStatement ? whileStatement.Condition
                        : node is ConditionalExpressionSyntax conditional ? conditional.Condition : null;
                    // The condition node itself is included, so a && b || c counts 2 operators.
                    int operators = condition == null ? 0 : condition.DescendantNodesAndSelf().Count(n => n.IsKind(SyntaxKind.LogicalAndExpression) || n.IsKind(SyntaxKind.LogicalOrExpression));
                    if (operators >= thresholds.CC_Operators_Threshold)
                    {
                        ImplSmellList.Add(newSmell(t, m.Method, "Complex Conditional", "The condition has " + operators + " logical operators."));
                    }
                    if (node is CatchClauseSyntax catchClause && catchClause.Block.Statements.Count == 0)
                    {
                        ImplSmellList.Add(newSmell(t, m.Method, "Empty Catch Block", "The catch block has no statements."));
                    }
                    if (node.IsKind(SyntaxKind.NumericLiteralExpression))
                    {
                        // Token.Value is an int, long, double, decimal and so on, depending on the
                        // literal, so 1 and 1.0 are both exempt while each other occurrence, such
                        // as 2 or 0.5, gives a smell.
                        double value = Convert.ToDouble(((LiteralExpressionSyntax)node).Token.Value);
                        if (value != 0 && value != 1)
                        {
                            ImplSmellList.Add(newSmell(t, m.Method, "Magic Number", "The method uses the number " + node + "."));
                        }
                    }
                    // Only switch statements are checked; switch expressions are different nodes.
                    if (node is SwitchStatementSyntax switchStatement && !switchStatement.Sections.Any(s => s.Labels.Any(l => l.IsKind(SyntaxKind.DefaultSwitchLabel))))
                    {
                        ImplSmellList.Add(newSmell(t, m.Method, "Missing Default", "The switch statement has no default case."));
                    }
                }
            }
        }

        /// <summary>
        /// The components are the project's namespaces; A depends on B when a type of A uses a type
        /// of B.
        /// </summary>
        public void DetectArchSmells(string projectName)
        {
            SmellThresholdDTO thresholds = SmellThresholds.getInstance().getStoredSmellThresholdDTO();
            ArchSmellList = new List<Smell>();
            List<SM_Namespace> components = project.GetAllNamespaces();
            // A namespace's dependencies are the other namespaces of this project that hold its
            // types' fan-out types; the set drops duplicates and types of other projects.
            Dictionary<SM_Namespace, HashSet<SM_Namespace>> dependencies = components.ToDictionary(c => c, c => new HashSet<SM_Namespace>(
                c.GetAllTypes().SelectMany(t => t.FanOutTypes).Where(u => u.Project == project && u.Namespace != c).Select(u => u.Namespace)));
            // Instability is efferent / (afferent + efferent), or 0 with no outgoing edge: if A
            // depends on B and C and nothing depends on A, A gets 2 / (0 + 2) = 1, and B, with no
            // edges out, gets 0.
            Func<SM_Namespace, double> instability = c =>
            {
                int efferent = dependencies[c].Count;
                int afferent = components.Count(o => dependencies[o].Contains(c));
                return efferent == 0 ? 0 : (double)efferent / (afferent + efferent);
            };
            foreach (SM_Namespace c in components)
            {
                // Each namespace on a cycle is reported for itself, so a cycle of three namespaces
                // gives three smells.
                if (reachesItself(c, dependencies))
                {
                    ArchSmellList.Add(newArchSmell(c.Name, "Cyclic Dependency", "The namespace reaches itself through its dependencies on " + string.Join(" ", dependencies[c].Select(d => d.Name)) + "."));
                }
                // One smell for each dependency whose instability is higher than the depending
                // namespace's own.
                foreach (SM_Namespace d in dependencies[c].Where(d => instability(d) > instability(c)))
                {
                    ArchSmellList.Add(newArchSmell(c.Name, "Unstable Dependency", "The namespace has an instability of " + format(instability(c)) + " and depends on " + d.Name + ", whose instability is " + format(instability(d)) + "."));
                }
                if (c.GetAllTypes().Count >= thresholds.GC_Types_Threshold)
                {
                    ArchSmellList.Add(newArchSmell(c.Name, "God Component", "The namespace has " + c.GetAllTypes().Count + " types."));
                }
            }
            // Average degree counts each edge at both ends, so 3 namespaces with 3 edges give 2 *
            // 3 / 3 = 2; with no namespaces the result is 0 instead of a division by zero.
            double degree = components.Count == 0 ? 0 : 2.0 * dependencies.Values.Sum(d => d.Count) / components.Count;
            if (degree >= thresholds.DS_Degree_Threshold)
            {
                // This smell belongs to no single namespace, so its Namespace is empty.
                ArchSmellList.Add(newArchSmell("", "Dense Structure", "The namespaces of " + projectName + " have an average degree of " + format(degree) + "."));
            }
        }

        /// <summary>
        /// The types whose design smells plus the implementation smells of their methods reach the
        /// hotspot threshold.
        /// </summary>
        public void ComputeHotspots()
        {
            int threshold = SmellThresholds.getInstance().getStoredSmellThresholdDTO().Hotspot_Threshold;
            // Smells are matched by namespace and type name, so architecture smells never count
            // here, and two types with the same namespace and type name get the same count;
            // method-level and field smells of the type are included.
            HotspotList = getTypes().Select(t => new Hotspot
            {
                Namespace = t.Namespace.Name,
                TypeName = t.Name,
                SmellCount = DesignSmellList.Concat(ImplSmellList).Count(s => s.Namespace == t.Namespace.Name && s.TypeName == t.Name)
            }).Where(h => h.SmellCount >= threshold).ToList();
        }

        private IEnumerable<SM_Type> getTypes()
        {
            return project.GetAllNamespaces().SelectMany(n => n.GetAllTypes());
        }

        private static int getDepthOfInheritance(SM_Type type)
        {
            HashSet<SM_Type> ancestors = new HashSet<SM_Type>();
            // Add returns false on an ancestor seen before, which ends the walk if Parent links
            // loop; for C : B : A the depth of C is 2.
            for (SM_Type parent = type.Parent; parent != null && ancestors.Add(parent); parent = parent.Parent)
            {
            }
            return ancestors.Count;
        }

        /// <summary>
        /// 1 - (sum over fields of the methods using it) / (NOM * NOF); -1 without methods or fields.
        /// </summary>
        private static double getLackOfCohesion(SM_Type type)
        {
            if (type.Methods.Count == 0 || type.Fields.Count == 0)
            {
                return -1;
            }
            // A method uses a field when any identifier in it has the field's name; with 2 methods
            // and 2 fields, where one field is used by both and the other by one, uses is 3 and
            // LCOM is 1 - 3/4 = 0.25.
            int uses = type.Fields.Sum(f => type.Methods.Count(m => m.Syntax.DescendantNodes().OfType<IdentifierNameSyntax>().Any(n => n.Identifier.Text == f.Name)));
            // uses never exceeds NOM * NOF, so the result lies between 0 and 1, rounded to two
            // places.
            return Math.Round(1 - (double)uses / (type.Methods.Count * type.Fields.Count), 2);
        }

        /// <summary>
        /// The statement's text up to its first nested statement, white space folded.
        /// </summary>
        private static int getStatementLength(StatementSyntax statement)
        {
            string text = statement.ToString();
            StatementSyntax nested = statement.DescendantNodes().OfType<StatementSyntax>().FirstOrDefault();
            if (nested != null)
            {
                // Cutting at the first nested statement measures only a statement's head: if (x) {
                // ... } gives "if (x)", which is 6 characters, and a block gives "{", which is 1.
                text = text.Substring(0, nested.SpanStart - statement.SpanStart);
            }
            // Folding each run of white space into one space keeps indentation and line breaks
            // from adding length.
            return Regex.Replace(text, "\\s+", " ").Trim().Length;
        }

        private static bool reachesItself(SM_Namespace component, Dictionary<SM_Namespace, HashSet<SM_Namespace>> dependencies)
        {
            HashSet<SM_Namespace> seen = new HashSet<SM_Namespace>();
            // The search starts from the direct dependencies, so the component counts only when
            // reached through at least one edge; seen stops other cycles from looping forever.
            Stack<SM_Namespace> toVisit = new Stack<SM_Namespace>(dependencies[component]);
            while (toVisit.Count > 0)
            {
                SM_Namespace next = toVisit.Pop();
                if (next == component)
                {
                    return true;
                }
                if (seen.Add(next))
                {
                    foreach (SM_Namespace d in dependencies[next])
                    {
                        toVisit.Push(d);
                    }
                }
            }
            return false;
        }

        private static Smell newSmell(SM_Type type, SM_Method method, string name, string cause)
        {
            // Design smells pass a null method and get an empty MethodName.
            return new Smell { Namespace = type.Namespace.Name, TypeName = type.Name, MethodName = method == null ? "" : method.Name, Name = name, Cause = cause };
        }

        private static Smell newArchSmell(string ns, string name, string cause)
        {
            return new Smell { Namespace = ns, TypeName = "", MethodName = "", Name = name, Cause = cause };
        }

        private static string format(double value)
        {
            // Invariant culture keeps '.' as the decimal separator; for example, 0.333 becomes
            // "0.33".
            return Math.Round(value, 2).ToString(CultureInfo.InvariantCulture);
        }
    }
}
