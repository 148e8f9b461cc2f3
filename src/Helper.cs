using System;

namespace Torritix.Common.DiagWrapper.Helper
{
    /// <summary>
    /// Status of one test result entry
    /// </summary>
    public enum STATUSCODE
    {
        STATUS_SUCCESS,
        STATUS_FAILED
    }

    /// <summary>
    /// Called by RunTest at the start and at the end of a test run
    /// </summary>
    /// <param name="data">state of the running test</param>
    public delegate void RunTestCallback(CallbackData data);

    /// <summary>
    /// State of a test run handed to the caller's callback
    /// </summary>
    public class CallbackData
    {
        public int PercentageComplete { get; set; }
        public DateTime TestStartTime { get; set; }
        public DateTime TestEndTime { get; set; }
        public string DevId { get; set; }
        public int TestId { get; set; }
        public string TestName { get; set; }
        public string TestKey { get; set; }
    }
}
