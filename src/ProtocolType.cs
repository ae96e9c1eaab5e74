namespace ALDEREL.PTZ.Core
{
    /// <summary>
    /// The serial protocols of the catalog and of the extended command interpreters.
    /// </summary>
    public enum ProtocolType
    {
        Unknown,
        PelcoD,
        PelcoP,
        Sony,
        Canon,
        Canon2,
        Bosch,
        Samsung,
        SamsungT,
        LG,
        PanasonicV1,
        PanasonicAW,
        PanasonicKXC,
        ADAscii,
        ADManchester,
        ADRS422RS485,
        LiLin1,
        LiLin2,
        Yoko,
        ERNA,
        Hitachi
    }
}
