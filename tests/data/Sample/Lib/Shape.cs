/*
 * Sample base type for Circle. Its public field is where Deficient Encapsulation is expected.
 */
namespace Lib
{
    public class Shape
    {
        public string Label;

        public virtual double Area()
        {
            return 0;
        }
    }
}
