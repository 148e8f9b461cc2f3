using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml;
using Torritix.Common.DiagWrapper.Helper;

namespace DiagEvents
{
    /// <summary>
    /// The main event class to demonstrate the test cases 
    /// </summary>
    public class DiagWrapper : IDisposable
    {
        private Mutex mut;
        private List<Tuple<int, string, string, string, STATUSCODE>> TestResultList;
        private CallbackData cbd;
        public unsafe Diagnostic.TestEvent* CableTest;
        public string TestResults;
        public unsafe DiagWrapper()
        {
            // Unmanaged memory sized to the native TestEvent, so the object lives outside the GC
            // heap and its pointer stays fixed for native calls.
            IntPtr ptr = Marshal.AllocHGlobal(sizeof(Diagnostic.TestEvent));
            try
            {
                *(Diagnostic.TestEvent*)ptr.ToPointer() = new Diagnostic.TestEvent();
            }
            catch
            {
                // If initializing the native object throws, free the block before rethrowing so it
                // is not leaked.
                Marshal.FreeHGlobal(ptr);
                throw;
            }
            CableTest = (Diagnostic.TestEvent*)ptr.ToPointer();
            mut = new Mutex();
            TestResults = "";
        }
        private unsafe void Cleanup()
        {
            Marshal.FreeHGlobal((IntPtr)CableTest);
            CableTest = null;
            if (mut != null)
            {
                mut.Dispose();
            }
        }
        /// <summary>
        /// Run the test for the given test case
        /// </summary>
        /// <param name="testCase">test case to be run</param>
        /// <param name="devId">Device Id</param>
        /// <param name="RunTestcb">call back to be called to notify the test case start, progress and end</param>
        /// <returns>test case run was successful or not</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool RunTest(int testCase, string devId, RunTestCallback RunTestcb)
        {
            // A fresh list on every run, so GetResultList holds only the latest run and returns
            // null before the first one.
            TestResultList = new List<Tuple<int, string, string, string, STATUSCODE>>();
            // Only test case 0 is accepted. Checks do not stop at the first failure: testCase 3
            // with devId "" records both D0006 and D0008.
            if (testCase != 0)
            {
                TestResultList.Add(new Tuple<int, string, string, string, STATUSCODE>(testCase, devId, "D0006", "Cable - Invalid test Id.", STATUSCODE.STATUS_FAILED));
            }
            if (devId == null)
            {
                TestResultList.Add(new Tuple<int, string, string, string, STATUSCODE>(testCase, devId, "D0007", "Cable - Invalid device Id.", STATUSCODE.STATUS_FAILED));
            }
            if (devId == "")
            {
                TestResultList.Add(new Tuple<int, string, string, string, STATUSCODE>(testCase, devId, "D0008", "Cable - Invalid device Id.", STATUSCODE.STATUS_FAILED));
            }
            // On invalid input the callback is never called and the native test never runs.
            if (TestResultList.Count > 0)
            {
                TestResults = "Cables Test Failed";
                return false;
            }
            cbd = new CallbackData();
            cbd.PercentageComplete = 0;
            cbd.TestStartTime = DateTime.UtcNow;
            cbd.DevId = devId;
            cbd.TestId = testCase;
            cbd.TestName = "Cable - Functional Tests";
            cbd.TestKey = "idiag.cable.test";
            RunTestcb(cbd);
            bool passed = false;
            // ANSI copy for the native call. It must be freed on both the success and exception
            // paths.
            IntPtr ansiDevId = Marshal.StringToHGlobalAnsi(devId);
            // Serializes native calls on CableTest between RunTest and GetConfiguration. Mutex
            // ownership is per thread, so release happens on this same thread.
            mut.WaitOne();
            try
            {
                passed = CableTest->RunTest(testCase, (byte*)ansiDevId.ToPointer()) != 0;
            }
            catch (Exception exception)
            {
                // On the exception path, passed is still false, and the callback gets 100% without
                // TestEndTime. The summary reads "Cables Test Failed" here and on invalid input,
                // but "Cable Test Failed" after a native failure.
                mut.ReleaseMutex();
                Console.WriteLine(exception.Message);
                Marshal.FreeHGlobal(ansiDevId);
                cbd.PercentageComplete = 100;
                RunTestcb(cbd);
                TestResults = "Cables Test Failed";
                TestResultList.Add(new Tuple<int, string, string, string, STATUSCODE>(testCase, devId, "D0001", "Cable - testing fail", STATUSCODE.STATUS_FAILED));
                return passed;
            }
            mut.ReleaseMutex();
            Marshal.FreeHGlobal(ansiDevId);
            //as no event sent from device dll , percentage_complete hardcoded from app side
            if (passed)
            {
                TestResults = "Cable Test Passed";
                TestResultList.Add(new Tuple<int, string, string, string, STATUSCODE>(testCase, devId, "D0000", "Cable - testing success", STATUSCODE.STATUS_SUCCESS));
            }
            else
            {
                TestResults = "Cable Test Failed";
                TestResultList.Add(new Tuple<int, string, string, string, STATUSCODE>(testCase, devId, "D0901", "Cable - testing fail", STATUSCODE.STATUS_FAILED));
            }
            cbd.PercentageComplete = 100;
            cbd.TestEndTime = DateTime.UtcNow;
            RunTestcb(cbd);
            return passed;
        }
        /// <summary>
        /// Gets the configured devices, one line per device
        /// </summary>
        /// <returns>List of devices</returns>
        public unsafe string GetConfiguration()
        {
            string configuration = "";
            mut.WaitOne();
            bool configured = false;
            try
            {
                // A nonzero native return means devices are configured. Otherwise, or on an
                // exception, an empty string is returned.
                configured = CableTest->QueryConfig() != 0;
            }
            catch (Exception exception)
            {
                mut.ReleaseMutex();
                Console.WriteLine(exception.Message);
                return configuration;
            }
            mut.ReleaseMutex();
            if (configured)
            {
                // Relative path, resolved against the process working directory.
                StreamReader streamReader = File.OpenText("cables_configuration.xml");
                configuration = streamReader.ReadToEnd();
                streamReader.Close();
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.LoadXml(configuration);
                XmlNodeList devices = xmlDocument.GetElementsByTagName("Device");
                configuration = "";
                // One line per Device as "name,mnemonic,commodity\n". Each Device needs all three
                // child elements.
                for (int i = 0; i < devices.Count; i++)
                {
                    //device name
                    configuration += devices[i].SelectSingleNode("DeviceName").InnerText + ",";
                    //device mnemonic
                    configuration += devices[i].SelectSingleNode("DeviceMnemonic").InnerText + ",";
                    //commodity
                    configuration += devices[i].SelectSingleNode("Commodity").InnerText + "\n";
                }
            }
            return configuration;
        }

        /// <summary>
        /// Gets the result list for the test cases
        /// </summary>
        /// <returns>List of Results</returns>
        public List<Tuple<int, string, string, string, STATUSCODE>> GetResultList()
        {
            return TestResultList;
        }
        /// <summary>
        /// Gets the String representation of test results
        /// </summary>
        /// <returns>Results in String format</returns>
        public string GetResults()
        {
            return TestResults;
        }
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Only an explicit Dispose frees the native block and the mutex.
            if (disposing)
            {
                Cleanup();
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
