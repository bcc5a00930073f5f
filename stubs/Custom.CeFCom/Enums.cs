// Stand-in for the enums of the printer maker's CeFCom library (no registry serves it):
// only the values that RenvaNex uses.
namespace Custom.CeFCom.Enums;

public enum ProtocolTypeEnum
{
    Ethernet
}

public enum LogLevelEnum
{
    OnlyError
}
