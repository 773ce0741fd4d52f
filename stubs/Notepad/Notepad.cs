// Plain stand-in for Notepad.exe, the Windows text editor, which the rollback starts to show the
// error log. It prints the file named on its command line to standard output.
using System;
using System.IO;

namespace Notepad
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Console.Write(File.ReadAllText(String.Join(" ", args)));
        }
    }
}
