/*
 * The library's example: calls each job of IISConfig and prints what it returns.
 */
using System;
using IISConfig;

namespace Example
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("IIS version from the registry: " + ClIIsInfo.GetIIsVersionFromReg());
        }
    }
}
