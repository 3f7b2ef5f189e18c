/*
 * The parser's result: None for no arguments, Unknown for unrecognised ones, otherwise the
 * requested action.
 */
namespace torneTec.Veos.Components.SimulatorKernelApplication
{
    internal enum CommandLineSwitchType
    {
        None,
        Unknown,
        EnableRemote,
        DisableRemote,
        Shutdown,
        Register
    }
}
