/*
 * Reads a source file's text once at construction and parses it into a syntax tree that records
 * the path. It also keeps a flag that clone analysis sets and nothing here clears.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using System.IO;
using System.Linq;

namespace SourceModel
{
    class SM_SourceFile
    {
        private bool isFileProcessedForCloneAnalysis;

        public SM_SourceFile(string path)
        {
            Text = File.ReadAllText(path);
            Tree = CSharpSyntaxTree.ParseText(Text, path: path);
        }

        public string Text { get; private set; }
        public SyntaxTree Tree { get; private set; }

        public bool IsFileProcessedForCloneAnalysis()
        {
            return isFileProcessedForCloneAnalysis;
        }

        public void SetIsFileProcessedForCloneAnalysis()
        {
            isFileProcessedForCloneAnalysis = true;
        }

        /// <summary>
        /// Lines of code: the lines that are not blank.
        /// </summary>
        internal static int CountLines(string text)
        {
            // Trim also removes a leftover '\r' of Windows line ends, so text of "a", a blank line
            // and "b" counts 2.
            return text.Split('\n').Count(line => line.Trim().Length > 0);
        }
    }
}
