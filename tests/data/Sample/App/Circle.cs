/*
 * Sample type in App deriving from Lib's Shape, which gives a parent link across projects. Its
 * 3.14 is the magic number the tests expect.
 */
using Lib;

namespace App
{
    public class Circle : Shape
    {
        private double radius;

        public Circle(double radius)
        {
            this.radius = radius;
        }

        public override double Area()
        {
            return 3.14 * radius * radius;
        }
    }
}
