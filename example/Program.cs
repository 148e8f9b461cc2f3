/*
 * Prints the wrapper's device configuration, then runs test case 0 on each device id given as an
 * argument, printing callback progress, the summary text and every result entry.
 */
using System;
using DiagEvents;
using Torritix.Common.DiagWrapper.Helper;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using (DiagWrapper diagWrapper = new DiagWrapper())
            {
                Console.Write(diagWrapper.GetConfiguration());
                foreach (string devId in args)
                {
                    // For a valid id the callback fires at 0% and again at 100%, giving two
                    // progress lines.
                    diagWrapper.RunTest(0, devId, data => Console.WriteLine(data.TestName + " " + data.DevId + " " + data.PercentageComplete + "%"));
                    Console.WriteLine(diagWrapper.GetResults());
                    foreach (Tuple<int, string, string, string, STATUSCODE> result in diagWrapper.GetResultList())
                    {
                        Console.WriteLine(result);
                    }
                }
            }
        }
    }
}
