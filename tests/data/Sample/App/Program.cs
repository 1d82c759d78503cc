/*
 * Sample entry type and Circle's only user. The five parameters of Sum and the empty catch in Load
 * are smells the export tests expect.
 */
using System;
using System.IO;

namespace App
{
    public class Program
    {
        public static void Main(string[] args)
        {
            Console.WriteLine(new Circle(args.Length).Area() + Sum(1, 0, 1, 0, 1));
            Console.WriteLine(Load(args[0]));
        }

        public static int Sum(int a, int b, int c, int d, int e)
        {
            return a + b + c + d + e;
        }

        public static string Load(string path)
        {
            try
            {
                return File.ReadAllText(path);
            }
            catch (IOException)
            {
            }
            return "";
        }
    }
}
