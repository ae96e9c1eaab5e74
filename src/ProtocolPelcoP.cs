/*
 * Builds 8-byte Pelco P frames: STX 0xA0, the address, two command bytes, two data bytes, ETX
 * 0xAF, then an XOR checksum from PtzHelper.XorSum. The constructor places STX and ETX once. Every
 * operation rewrites bytes 1 to 5 and then the checksum, so the checksum has to be computed last.
 * Direction codes and menu cursor moves come from ProtocolPelcoBase.
 */
using System.ComponentModel;

namespace ALDEREL.PTZ.Core
{
    [DisplayName("Pelco P")]
    internal class ProtocolPelcoP : ProtocolPelcoBase
    {
	    const byte Stx = 0xA0;
	    const byte Etx = 0xAF;
	    const int ProtocolLength = 8;
	    const string unsupportedInfo="Pelco P protocol doesn't support this operation. ";

	    public ProtocolPelcoP()
	    {
		    capabilities[PtzCapability.MenuOpeartion] = true;
		    capabilities[PtzCapability.ClearPreset] = true;

		    data = new byte[ProtocolLength];
		    data[0] = Stx;
		    data[6] = Etx;
            length = ProtocolLength;
	    }

	    /// <summary>
	    /// Addresses are zero-based on the wire: Address 1 is sent as 0.
	    /// </summary>
	    protected override byte ConvertAddress()
	    {
		    return (byte)(Address-1);
	    }

	    protected override void Iris(IrisSubFunction subFunc)
	    {
		    data[1] = ConvertAddress();
		    // Open and close are 0x04 and 0x08 in byte 2, which differs from Pelco D's 0x02 and
		    // 0x04.
		    switch (subFunc)
		    {
			    case IrisSubFunction.Auto:
			    case IrisSubFunction.Manual:
				    throw new UnsupportedException("Pelco P doesn't support auto/manual iris command. ");
			    case IrisSubFunction.Open:
				    data[2] = 0x04;
				    break;
			    case IrisSubFunction.Close:
				    data[2] = 0x08;
				    break;
			    case IrisSubFunction.Stop:
				    data[2] = 0x00;
				    break;
		    }
		    data[3] = 0x00;
		    data[4] = 0x00;
		    data[5] = 0x00;
		    // The checksum is computed from byte 0 onward, including STX, and stored in the last
		    // byte.
		    data[7] = PtzHelper.XorSum(data, 0, data.Length - 1);
	    }

	    protected override void Menu(MenuSubFunction subFunc)
	    {
		    switch (subFunc)
		    {
			    case MenuSubFunction.Open:
				    // Menu open recalls preset 95, as in Pelco D.
				    Preset(PresetSubFunction.Go, 95);
				    break;
			    case MenuSubFunction.Close:
				    throw new UnsupportedException("Pelco P doesn't support menu close command. ");
			    case MenuSubFunction.CursorUp:
				    MenuUp();
				    break;
			    case MenuSubFunction.CursorDown:
				    MenuDown();
				    break;
			    case MenuSubFunction.CursorLeft:
				    MenuLeft();
				    break;
			    case MenuSubFunction.CursorRight:
				    MenuRight();
				    break;
		    }
	    }

	    protected override void Preset(PresetSubFunction subFunc, byte index)
	    {
		    data[1] = ConvertAddress();
		    data[2] = 0x00;
		    switch (subFunc)
		    {
			    case PresetSubFunction.Set:
				    data[3] = 0x03;
				    break;
			    case PresetSubFunction.Go:
				    data[3] = 0x07;
				    break;
			    case PresetSubFunction.Clear:
				    data[3] = 0x05;
				    break;
		    }
		    data[4] = 0x00;
		    data[5] = index;
		    data[7] = PtzHelper.XorSum(data, 0, data.Length - 1);
	    }

	    protected override void Focus(FocusSubFunction subFunc)
	    {
		    data[1] = ConvertAddress();
		    // Far and near are 0x01 and 0x02 in byte 2; auto and manual throw.
		    switch (subFunc)
		    {
			    case FocusSubFunction.Auto:
			    case FocusSubFunction.Manual:
				    throw new UnsupportedException("Pelco P doesn't support auto/manual focus command. ");
			    case FocusSubFunction.Far:
				    data[2] = 0x01;
				    break;
			    case FocusSubFunction.Near:
				    data[2] = 0x02;
				    break;
			    case FocusSubFunction.Stop:
				    data[2] = 0x00;
				    break;
		    }
		    data[3] = 0x00;
		    data[4] = 0x00;
		    data[5] = 0x00;
		    data[7] = PtzHelper.XorSum(data, 0, data.Length - 1);
	    }

	    protected override void FreeMove(byte[] coordinates)
	    {
		    FreeMoveItem move = new FreeMoveItem(coordinates);
		    byte command1 = FindPanTilt(move.PanTiltWay);
		    byte command2 = FindZoom(move.ZoomWay);

		    data[1] = ConvertAddress();
		    data[2] = 0x00;
		    // Pan/tilt and zoom bits share byte 3, and the pan and tilt speeds go in bytes 4 and
		    // 5.
		    data[3] = (byte)(command1 | command2);
		    data[4] = move.PanSpeed;
		    data[5] = move.TiltSpeed;
		    data[7] = PtzHelper.XorSum(data, 0, data.Length - 1);
	    }

	    protected override void StopAction()
	    {
		    data[1] = ConvertAddress();
		    // Bytes 2 to 5 all zero form the stop command, and the address is refreshed in case it
		    // changed.
		    data[2] = 0x00;
		    data[3] = 0x00;
		    data[4] = 0x00;
		    data[5] = 0x00;
		    data[7] = PtzHelper.XorSum(data, 0, data.Length - 1);
	    }
    }
}
