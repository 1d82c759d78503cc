/*
 * Pairs a namespace name with its types; GetAllTypes returns the stored list itself, so adding to
 * it changes the namespace.
 */
using System.Collections.Generic;

namespace SourceModel
{
    class SM_Namespace
    {
        private List<SM_Type> types = new List<SM_Type>();

        public SM_Namespace(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public List<SM_Type> GetAllTypes()
        {
            return types;
        }
    }
}
