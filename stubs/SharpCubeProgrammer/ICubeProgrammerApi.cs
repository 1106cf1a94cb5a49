// Stand-in for SharpCubeProgrammer's ICubeProgrammerApi: the members DalriNor calls through it.
using SharpCubeProgrammer.Enum;
using SharpCubeProgrammer.Struct;

namespace SharpCubeProgrammer.Interface
{
    public interface ICubeProgrammerApi
    {
        (CubeProgrammerError, byte[]) ReadMemory(string address, int size);
        uint HexConverterToUint(string hex);
        OptionBytes? InitOptionBytesInterface();
        void Disconnect();
    }
}
