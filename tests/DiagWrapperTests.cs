/*
 * Exercises DiagWrapper through xUnit facts that write a cables configuration, run the wrapper,
 * and compare callback data, result tuples, summary text and configuration listing with exact
 * values. xUnit builds a new instance per fact, so the field initialisers, constructor and Dispose
 * give each fact its own directory and wrapper, then restore the previous directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DiagEvents;
using Torritix.Common.DiagWrapper.Helper;
using Xunit;

namespace DiagWrapperTests
{
    /// <summary>
    /// Each test runs in its own temporary working directory, where it writes the
    /// cables_configuration.xml that it needs; one class, so the tests don't run in parallel.
    /// </summary>
    public class DiagWrapperTests : IDisposable
    {
        /// <summary>
        /// Captured before the constructor switches directories, so Dispose can return here.
        /// </summary>
        private readonly string previousDirectory = Directory.GetCurrentDirectory();
        /// <summary>
        /// A new directory, deleted with its contents in Dispose.
        /// </summary>
        private readonly string workDirectory = Directory.CreateTempSubdirectory().FullName;
        private readonly DiagWrapper diagWrapper = new DiagWrapper();

        /// <summary>
        /// Relative paths, including the cables_configuration.xml read by the device layer, now
        /// resolve inside workDirectory.
        /// </summary>
        public DiagWrapperTests()
        {
            Directory.SetCurrentDirectory(workDirectory);
        }

        /// <summary>
        /// The wrapper is disposed first, and the directory is left before it is deleted
        /// recursively.
        /// </summary>
        public void Dispose()
        {
            diagWrapper.Dispose();
            Directory.SetCurrentDirectory(previousDirectory);
            Directory.Delete(workDirectory, true);
        }

        /// <summary>
        /// Each argument must have three comma-separated parts: "Power Cable,CBL1,Cable" becomes
        /// one Device with DeviceName Power Cable, DeviceMnemonic CBL1 and Commodity Cable.
        /// </summary>
        private static void WriteDevices(params string[] devices)
        {
            string xml = "<Cables>";
            foreach (string device in devices)
            {
                string[] parts = device.Split(',');
                xml += "<Device><DeviceName>" + parts[0] + "</DeviceName><DeviceMnemonic>" + parts[1]
                    + "</DeviceMnemonic><Commodity>" + parts[2] + "</Commodity></Device>";
            }
            // With no arguments this writes an empty Cables root, meaning no devices rather than a
            // missing file.
            File.WriteAllText("cables_configuration.xml", xml + "</Cables>");
        }

        /// <summary>
        /// Tuple items are test case, device id, code, message and status.
        /// </summary>
        private static Tuple<int, string, string, string, STATUSCODE> Result(int testCase, string devId, string code, string message, STATUSCODE status)
        {
            return new Tuple<int, string, string, string, STATUSCODE>(testCase, devId, code, message, status);
        }

        [Fact]
        public void RunTestOnConfiguredDevicePassesAndCallsBackAtStartAndEnd()
        {
            WriteDevices("Power Cable,CBL1,Cable");
            List<string> calls = new List<string>();
            // The recorded text ends with whether an end time was set, so the expected strings
            // show it only on the 100% call.
            bool passed = diagWrapper.RunTest(0, "CBL1", data => calls.Add(data.PercentageComplete + " " + data.TestName + " "
                + data.TestKey + " " + data.TestId + " " + data.DevId + " " + (data.TestEndTime != default(DateTime))));
            Assert.True(passed);
            Assert.Equal(new[] { "0 Cable - Functional Tests idiag.cable.test 0 CBL1 False", "100 Cable - Functional Tests idiag.cable.test 0 CBL1 True" }, calls);
            Assert.Equal(new[] { Result(0, "CBL1", "D0000", "Cable - testing success", STATUSCODE.STATUS_SUCCESS) }, diagWrapper.GetResultList());
            Assert.Equal("Cable Test Passed", diagWrapper.GetResults());
        }

        [Fact]
        public void ResultListIsNullBeforeTheFirstRunAndHoldsOnlyTheLatestRun()
        {
            WriteDevices("Power Cable,CBL1,Cable");
            // Before any run the list is null, not empty.
            Assert.Null(diagWrapper.GetResultList());
            diagWrapper.RunTest(0, "CBL1", data => { });
            // This failing run replaces the earlier success entry instead of being appended to it.
            Assert.False(diagWrapper.RunTest(0, "XYZ", data => { }));
            Assert.Equal(new[] { Result(0, "XYZ", "D0901", "Cable - testing fail", STATUSCODE.STATUS_FAILED) }, diagWrapper.GetResultList());
            Assert.Equal("Cable Test Failed", diagWrapper.GetResults());
        }

        [Fact]
        public void GetConfigurationListsEachDeviceInFileOrder()
        {
            WriteDevices("Power Cable,CBL1,Cable", "Data Cable,CBL2,Harness");
            // Each device yields name, mnemonic and commodity joined by commas plus a newline, in
            // file order.
            Assert.Equal("Power Cable,CBL1,Cable\nData Cable,CBL2,Harness\n", diagWrapper.GetConfiguration());
            WriteDevices();
            Assert.Equal("", diagWrapper.GetConfiguration());
        }

        [Fact]
        public unsafe void DisposeFreesTheNativeObject()
        {
            diagWrapper.Dispose();
            // CableTest is compared as a pointer, which is why this fact is unsafe.
            Assert.True(diagWrapper.CableTest == null);
        }

        [Fact]
        public void InvalidInputRecordsEveryFailureWithoutCallingBack()
        {
            WriteDevices("Power Cable,CBL1,Cable");
            int calls = 0;
            // Test case 3 and an empty id each fail, so two entries are recorded, no callback
            // runs, and the summary reads "Cables" rather than "Cable".
            Assert.False(diagWrapper.RunTest(3, "", data => calls++));
            Assert.Equal(new[] { Result(3, "", "D0006", "Cable - Invalid test Id.", STATUSCODE.STATUS_FAILED),
                Result(3, "", "D0008", "Cable - Invalid device Id.", STATUSCODE.STATUS_FAILED) }, diagWrapper.GetResultList());
            Assert.Equal("Cables Test Failed", diagWrapper.GetResults());
            // A null id gives D0007, unlike the empty-id code D0008, and replaces both earlier
            // entries.
            Assert.False(diagWrapper.RunTest(0, null, data => calls++));
            Assert.Equal(new[] { Result(0, null, "D0007", "Cable - Invalid device Id.", STATUSCODE.STATUS_FAILED) }, diagWrapper.GetResultList());
            Assert.Equal(0, calls);
        }

        [Fact]
        public void MissingConfigurationFailsTheRunAndListsNoDevices()
        {
            CallbackData last = null;
            // No configuration file exists here, yet the callback still reaches 100% without an
            // end time, and GetConfiguration returns an empty string.
            Assert.False(diagWrapper.RunTest(0, "CBL1", data => last = data));
            Assert.Equal(new[] { Result(0, "CBL1", "D0001", "Cable - testing fail", STATUSCODE.STATUS_FAILED) }, diagWrapper.GetResultList());
            Assert.Equal("Cables Test Failed", diagWrapper.GetResults());
            Assert.Equal(100, last.PercentageComplete);
            Assert.Equal(default(DateTime), last.TestEndTime);
            Assert.Equal("", diagWrapper.GetConfiguration());
        }
    }
}
