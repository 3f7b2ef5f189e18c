/*
 * Checks the switch that ParseArguments picks from the command line.
 */
using Xunit;

namespace torneTec.Veos.Components.SimulatorKernelApplication.Tests
{
    public class CommandLineParserTests
    {
        /// <summary>
        /// The cases show that a leading - or / is optional and case is ignored. No arguments give
        /// None, "--shutdown" and "-start" give Unknown, and "foo" before "/Shutdown" still yields
        /// Shutdown.
        /// </summary>
        [Theory]
        [InlineData("None")]
        [InlineData("Shutdown", "-shutdown")]
        [InlineData("EnableRemote", "/EnableRemote")]
        [InlineData("DisableRemote", "DISABLEREMOTE")]
        [InlineData("Shutdown", "foo", "/Shutdown", "register")]
        [InlineData("Unknown", "--shutdown")]
        [InlineData("Unknown", "-start")]
        public void ParseArguments_GivesTheFirstRecognisedSwitch(string expected, params string[] args)
        {
            Assert.Equal(expected, CommandLineParser.ParseArguments(args).ToString());
        }
    }
}
