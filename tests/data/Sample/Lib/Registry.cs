/*
 * Sample type that depends on Lib.Data through its field. Its switch with no default is the
 * Missing Default that the trend tests remove.
 */
using Lib.Data;

namespace Lib
{
    public class Registry
    {
        private Catalog catalog = new Catalog();

        public int Count(string kind)
        {
            switch (kind)
            {
                case "shape":
                    return catalog.Size;
                case "none":
                    return 0;
            }
            return -1;
        }
    }
}
