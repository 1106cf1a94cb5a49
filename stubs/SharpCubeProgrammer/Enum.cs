// Stand-in for SharpCubeProgrammer's enums: the values DalriNor uses and the errors the
// simulated device gives.
namespace SharpCubeProgrammer.Enum
{
    public enum CubeProgrammerError
    {
        CubeprogrammerNoError = 0,
        CubeprogrammerErrorNoDevice = -1,
        CubeprogrammerErrorNotConnected = -2,
        CubeprogrammerErrorFile = -3,
        CubeprogrammerErrorVerify = -4,
    }

    public enum MessageType
    {
        Normal,
        Info,
        GreenInfo,
        Title,
        Warning,
        Error,
        Verbosity1,
        Verbosity2,
        Verbosity3,
        GreenInfoNoPopup,
        WarningNoPopup,
        ErrorNoPopup,
    }

    public enum VerbosityLevel
    {
        Level0,
    }
}
