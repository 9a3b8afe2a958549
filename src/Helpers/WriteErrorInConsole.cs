/*
 * Prints a framed error block to the console naming the method, location, message and inner
 * exception, and adds the stack trace only when one is supplied.
 */
using System;
using System.Collections.Generic;

namespace PointOfSale.Client.Helpers
{
    public static  class WriteErrorInConsole
    {

        public static void WriteToConsole(string MethodName, string Location, string? ErrorMsg,Exception? InnerException, string? StackTrace = null)
        {
            Console.WriteLine("--------------------------------------");
            Console.WriteLine("Error in Method " + MethodName + " in  " + Location);
            Console.WriteLine("Error message : " + ErrorMsg);
            // A null InnerException prints as an empty value after the label.
            Console.WriteLine($"Inner Exception : {InnerException}");
            // The default null omits the stack trace line entirely.
            if (StackTrace != null)
            {
                Console.WriteLine("Stack Trace : " + StackTrace);
            }
            Console.WriteLine("--------------------------------------");

        }
    }
}
