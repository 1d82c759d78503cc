/*
 * Sample type whose Owner property points back to Lib, closing the namespace cycle.
 */
namespace Lib.Data
{
    public class Catalog
    {
        public Lib.Registry Owner { get; set; }

        public int Size
        {
            get { return 0; }
        }
    }
}
