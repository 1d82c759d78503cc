using SourceModel;
using System.Collections.Generic;
using System.Linq;

namespace WellarexCodeCloneDetector
{
    /// <summary>
    /// A run of code lines that stands in two or more places.
    /// </summary>
    class CloneSet
    {
        public int Index { get; set; }
        public List<(SM_SourceFile SourceFile, int StartLine, int EndLine)> Places { get; } = new List<(SM_SourceFile, int, int)>();
    }

    /// <summary>
    /// Finds runs of at least threshold lines that stand in two or more places of the files it is
    /// given. Lines are compared trimmed; blank lines and lines of braces alone are left out.
    /// </summary>
    class WellarexCloneDetector
    {
        private readonly int threshold;
        private int firstIndex;
        private readonly List<(SM_SourceFile SourceFile, List<string> Lines, List<int> LineNumbers)> files = new List<(SM_SourceFile, List<string>, List<int>)>();

        public WellarexCloneDetector(int threshold)
        {
            this.threshold = threshold;
        }

        /// <summary>
        /// Takes the text of the type's source file; the clone sets are numbered from the
        /// cloneIndex of the first call.
        /// </summary>
        public void setData(SM_Type type, string text, ref int cloneIndex)
        {
            if (files.Count == 0)
            {
                firstIndex = cloneIndex;
            }
            List<string> lines = new List<string>();
            List<int> lineNumbers = new List<int>();
            string[] allLines = text.Split('\n');
            for (int i = 0; i < allLines.Length; i++)
            {
                string line = allLines[i].Trim();
                if (!line.All(c => c == '{' || c == '}'))
                {
                    lines.Add(line);
                    lineNumbers.Add(i + 1);
                }
            }
            files.Add((type.GetSourceFile(), lines, lineNumbers));
        }

        /// <summary>
        /// Windows of threshold lines that stand more than once are marked; each stretch of marked,
        /// overlapping windows in a file is a place, and places that share a window join one set.
        /// </summary>
        public List<CloneSet> getClones()
        {
            Dictionary<string, int> windowCounts = new Dictionary<string, int>();
            foreach (var file in files)
            {
                foreach (string key in windowKeys(file.Lines))
                {
                    windowCounts[key] = windowCounts.GetValueOrDefault(key) + 1;
                }
            }

            List<CloneSet> cloneSets = new List<CloneSet>();
            Dictionary<string, CloneSet> setOfWindow = new Dictionary<string, CloneSet>();
            foreach (var file in files)
            {
                List<string> keys = windowKeys(file.Lines);
                for (int start = 0; start < keys.Count; start++)
                {
                    if (windowCounts[keys[start]] < 2)
                    {
                        continue;
                    }
                    int end = start;
                    while (end + 1 < keys.Count && windowCounts[keys[end + 1]] > 1)
                    {
                        end++;
                    }
                    List<string> placeKeys = keys.GetRange(start, end - start + 1);
                    CloneSet cloneSet = placeKeys.Where(setOfWindow.ContainsKey).Select(k => setOfWindow[k]).FirstOrDefault();
                    if (cloneSet == null)
                    {
                        cloneSet = new CloneSet();
                        cloneSets.Add(cloneSet);
                    }
                    cloneSet.Places.Add((file.SourceFile, file.LineNumbers[start], file.LineNumbers[end + threshold - 1]));
                    placeKeys.ForEach(k => setOfWindow[k] = cloneSet);
                    start = end;
                }
            }

            List<CloneSet> clones = cloneSets.Where(s => s.Places.Count > 1).ToList();
            for (int i = 0; i < clones.Count; i++)
            {
                clones[i].Index = firstIndex + i;
            }
            return clones;
        }

        private List<string> windowKeys(List<string> lines)
        {
            return Enumerable.Range(0, System.Math.Max(0, lines.Count - threshold + 1)).Select(i => string.Join("\n", lines.GetRange(i, threshold))).ToList();
        }
    }
}
