// Stand-in for the cable test device's native library (its TestEvent object), which can't be had
// here. It models a device that knows the cables listed in cables_configuration.xml in the
// working directory: the query counts them and the cable test passes for a listed mnemonic.
using System;
using System.Runtime.InteropServices;
using System.Xml;

namespace Diagnostic
{
    public unsafe struct TestEvent
    {
        /// <summary>
        /// Number of configured devices; nonzero means devices are configured
        /// </summary>
        public int QueryConfig()
        {
            return Devices().Count;
        }

        /// <summary>
        /// Runs the cable test on the device with the given mnemonic
        /// </summary>
        /// <returns>1 when the test passed, else 0</returns>
        public int RunTest(int testCase, byte* devId)
        {
            string mnemonic = Marshal.PtrToStringAnsi((IntPtr)devId);
            foreach (XmlNode device in Devices())
            {
                if (device.SelectSingleNode("DeviceMnemonic").InnerText == mnemonic)
                {
                    return 1;
                }
            }
            return 0;
        }

        private static XmlNodeList Devices()
        {
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.Load("cables_configuration.xml");
            return xmlDocument.GetElementsByTagName("Device");
        }
    }
}
