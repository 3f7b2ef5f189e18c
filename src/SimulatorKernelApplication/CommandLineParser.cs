/*
 * Maps the command line to a single switch: arguments are checked in order, ignoring case, with
 * one leading '-' or '/' removed, and the first recognised one wins.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace torneTec.Veos.Components.SimulatorKernelApplication
{
    /// <summary>
    /// Provides convenient access to application command line options.
    /// </summary>
    internal static class CommandLineParser
    {
        private static readonly string[] ParamSeparators = {"-", "/"};

        private static readonly Dictionary<string, CommandLineSwitchType> CommandLineSwitches =
            new Dictionary<string, CommandLineSwitchType>
            {
                { "enableremote", CommandLineSwitchType.EnableRemote },
                { "disableremote", CommandLineSwitchType.DisableRemote },
                { "shutdown", CommandLineSwitchType.Shutdown },
                { "register", CommandLineSwitchType.Register },
            };

        public static CommandLineSwitchType ParseArguments(string[] args)
        {
            foreach (string arg in args)
            {
                string argument = arg.ToLowerInvariant();
                if (ParamSeparators.Any(separator => argument.StartsWith(separator, StringComparison.Ordinal)))
                {
                    // Only one character is stripped, so "--shutdown" becomes "-shutdown" and is
                    // not recognised.
                    argument = argument.Remove(0, 1);
                }

                // Unrecognised arguments are skipped, so {"foo", "/Register"} still yields
                // Register.
                if (CommandLineSwitches.TryGetValue(argument, out CommandLineSwitchType commandLineSwitchType))
                {
                    return commandLineSwitchType;
                }
            }

            // No arguments at all means a normal run (None); arguments with no recognised switch
            // give Unknown.
            return args.Length == 0 ? CommandLineSwitchType.None : CommandLineSwitchType.Unknown; 
        }
    }
}
