/*
 * Builds the model of one type declaration from its syntax: its methods and constructors, one
 * field per declared variable, and its 1-based start and end lines. A later call to
 * ResolveRelations, given a name index of every model type, links types by identifier text. Each
 * simple name that resolves adds a fan-out edge and the matching fan-in edge, and the first class
 * in a class's base list becomes its parent and gains it as a child. Lookups prefer a type of the
 * same project.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System.Collections.Generic;
using System.Linq;

namespace SourceModel
{
    /// <summary>
    /// A class, struct, interface or record, with its methods and fields and, after the second
    /// pass, its parent, children and the model types it uses (fan-out) and is used by (fan-in).
    /// </summary>
    class SM_Type
    {
        private SM_SourceFile sourceFile;

        internal SM_Type(TypeDeclarationSyntax syntax, SM_SourceFile sourceFile, SM_Namespace ns, SM_Project project)
        {
            this.sourceFile = sourceFile;
            Syntax = syntax;
            Namespace = ns;
            Project = project;
            Name = syntax.Identifier.Text;
            // Operators, destructors and conversion operators are left out, so SM_Method only ever
            // sees a method or a constructor.
            Methods = syntax.Members.OfType<BaseMethodDeclarationSyntax>().Where(m => m is MethodDeclarationSyntax || m is ConstructorDeclarationSyntax)
                .Select(m => new SM_Method(m, this)).ToList();
            // One SM_Field per variable, so "int a, b;" gives two fields sharing one declaration
            // and its modifiers.
            Fields = syntax.Members.OfType<FieldDeclarationSyntax>().SelectMany(f => f.Declaration.Variables.Select(v => new SM_Field(v.Identifier.Text, f))).ToList();
            FileLinePositionSpan span = syntax.GetLocation().GetLineSpan();
            // Roslyn counts lines from 0; adding 1 gives 1-based lines, which AnalyzedProject
            // compares with clone place lines.
            StartLine = span.StartLinePosition.Line + 1;
            EndLine = span.EndLinePosition.Line + 1;
        }

        public string Name { get; private set; }
        public TypeDeclarationSyntax Syntax { get; private set; }
        public SM_Namespace Namespace { get; private set; }
        public SM_Project Project { get; private set; }
        public List<SM_Method> Methods { get; private set; }
        public List<SM_Field> Fields { get; private set; }
        public int StartLine { get; private set; }
        public int EndLine { get; private set; }
        public SM_Type Parent { get; private set; }
        public List<SM_Type> Children { get; } = new List<SM_Type>();
        public List<SM_Type> FanInTypes { get; } = new List<SM_Type>();
        public List<SM_Type> FanOutTypes { get; } = new List<SM_Type>();

        public SM_SourceFile GetSourceFile()
        {
            return sourceFile;
        }

        /// <summary>
        /// The whole text of the type's source file.
        /// </summary>
        public string GetDefinition()
        {
            return sourceFile.Text;
        }

        /// <summary>
        /// Every name in the declaration that resolves to another model type makes a use of it;
        /// the first class of the base list is the parent.
        /// </summary>
        internal void ResolveRelations(Dictionary<string, List<SM_Type>> typesByName)
        {
            // Matching is by identifier text only, so any simple name equal to a model type's
            // name, such as a local or member, counts as a use; generic names count by their
            // identifier.
            foreach (SimpleNameSyntax name in Syntax.DescendantNodes().OfType<SimpleNameSyntax>())
            {
                SM_Type used = resolve(name.Identifier.Text, typesByName);
                // Self-use is skipped, and the Contains check keeps one edge per used type, so
                // this call adds this type to a FanInTypes list at most once.
                if (used != null && used != this && !FanOutTypes.Contains(used))
                {
                    FanOutTypes.Add(used);
                    used.FanInTypes.Add(this);
                }
            }

            // Structs, interfaces and records keep a null parent.
            if (!(Syntax is ClassDeclarationSyntax) || Syntax.BaseList == null)
            {
                return;
            }
            foreach (BaseTypeSyntax baseType in Syntax.BaseList.Types)
            {
                // A qualified base such as A.B is matched by its right part; other forms, such as
                // alias-qualified names, give null and are skipped.
                SimpleNameSyntax name = baseType.Type is QualifiedNameSyntax qualified ? qualified.Right : baseType.Type as SimpleNameSyntax;
                SM_Type candidate = name == null ? null : resolve(name.Identifier.Text, typesByName);
                // Interfaces in the base list fail the class test, so the first base that resolves
                // to a class wins and the loop stops there.
                if (candidate != null && candidate != this && candidate.Syntax is ClassDeclarationSyntax)
                {
                    Parent = candidate;
                    candidate.Children.Add(this);
                    return;
                }
            }
        }

        /// <summary>
        /// A name is looked up in the type's own project first, then in the others.
        /// </summary>
        private SM_Type resolve(string name, Dictionary<string, List<SM_Type>> typesByName)
        {
            if (!typesByName.TryGetValue(name, out List<SM_Type> candidates))
            {
                return null;
            }
            // With "Util" defined in this project and in another, this project's type wins;
            // otherwise the first entry of the list is used, in the order GetTypesByName grouped
            // them.
            return candidates.FirstOrDefault(t => t.Project == Project) ?? candidates[0];
        }
    }

    class SM_Method
    {
        public SM_Method(BaseMethodDeclarationSyntax syntax, SM_Type type)
        {
            Syntax = syntax;
            Type = type;
            // The cast holds because SM_Type only passes methods and constructors.
            Name = syntax is MethodDeclarationSyntax method ? method.Identifier.Text : ((ConstructorDeclarationSyntax)syntax).Identifier.Text;
        }

        public string Name { get; private set; }
        public BaseMethodDeclarationSyntax Syntax { get; private set; }
        public SM_Type Type { get; private set; }
    }

    class SM_Field
    {
        public SM_Field(string name, FieldDeclarationSyntax syntax)
        {
            Name = name;
            Syntax = syntax;
        }

        public string Name { get; private set; }
        public FieldDeclarationSyntax Syntax { get; private set; }
    }
}
