// Stand-in for OpenNETCF's Led: the phone's notification LED is a device that can't be had here.
// It reports on standard output each state it is set to.
using System;

namespace OpenNETCF.WindowsCE.Notification
{
    public class Led
    {
        public enum LedState { Off, On }

        public void SetLedStatus(int led, LedState state)
        {
            Console.WriteLine("LED " + led + ": " + state);
        }
    }
}
