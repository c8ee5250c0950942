using System;

namespace OBSCURAS
{
    internal static class Program
    {
        [STAThread]
        static void Main()
        {
        }
    }
}
