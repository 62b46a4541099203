/*
 * Runs Program.Main end to end with empty console input and captured output. It checks the printed
 * ready-state, subscriber, connection and QMI lines, that Main returns 0, and that it leaves the
 * modem activated. It also checks that Main returns 1 once the modem is marked not present.
 */
using MbnApi;
using System;
using System.IO;
using Xunit;

namespace RenbeLia.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void MainPrintsTheStatusAndLeavesTheModemConnected()
        {
            StandInModem modem = StandIn.Fresh();
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            // With empty input, any console read inside Main meets end of input at once instead of
            // blocking.
            Console.SetIn(new StringReader(""));
            // TextWriter.Synchronized keeps writes from more than one thread from interleaving
            // inside the StringWriter. Console.Out is restored in finally, so a failed assertion
            // does not leave later tests writing into this buffer.
            Console.SetOut(TextWriter.Synchronized(output));
            try
            {
                Assert.Equal(0, Program.Main(new string[0]));
            }
            finally
            {
                Console.SetOut(console);
            }
            string printed = output.ToString();
            Assert.Contains("Ready state: MBN_READY_STATE_INITIALIZED", printed);
            Assert.Contains("ICCID " + StandIn.ICCID + ", number 15555550100", printed);
            Assert.Contains("Connection: MBN_ACTIVATION_STATE_ACTIVATED", printed);
            Assert.Contains("APN broadband", printed);
            Assert.Contains("QMI: cell 27440068, TAC 4660, band B3, SIM slot 1", printed);
            Assert.Equal(MBN_ACTIVATION_STATE.MBN_ACTIVATION_STATE_ACTIVATED, modem.connectionState);

            modem.present = false;
            Console.SetOut(output);
            try
            {
                Assert.Equal(1, Program.Main(new string[0]));
            }
            finally
            {
                Console.SetOut(console);
            }
        }
    }
}
