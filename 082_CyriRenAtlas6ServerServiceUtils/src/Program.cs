/*
 * Runs the utility by constructing CommandLineProcess, which does all of its work in the
 * constructor. It then prints any collected error and uses the length of the error text as the
 * exit code, so success gives 0.
 */
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using System;

namespace CyriRen.Atlas6.ServerServiceUtils
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.Title = "Processing - Please Wait...";
            var commandLineProcess = new CommandLineProcess(args);
            if(!(commandLineProcess.ErrorMsg.Length.Equals(0)))
            {
                Console.WriteLine("Error: {0}", commandLineProcess.ErrorMsg);
            }
            Environment.ExitCode = commandLineProcess.ErrorMsg.Length;
        }
    }
}
