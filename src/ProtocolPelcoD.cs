/*
 * Builds 7-byte Pelco D frames in the shared data buffer. A frame is the sync byte 0xFF, the
 * address, two command bytes, two data bytes, then a checksum from PtzHelper.AddSum taken from
 * byte 1 on. Byte 0 is set once in the constructor, and each operation rewrites bytes 1 to 6, with
 * the checksum last. QueryPosition and GotoPosition build their own frames, write them straight to
 * the outputter and, for queries, read the replies.
 */
using ALDEREL.PTZ.Core.Output;
using System.ComponentModel;

namespace ALDEREL.PTZ.Core
{
    [DisplayName("Pelco D")]
    internal class ProtocolPelcoD : ProtocolPelcoBase
    {
	    private const int ProtocolLength = 7;

        public ProtocolPelcoD()
	    {
            // AUX sends index 0 as output 1, so the number on the wire is one higher than the
            // index.
            AuxCount = 8;
		
		    capabilities[PtzCapability.MenuOpeartion]=true;
		    capabilities[PtzCapability.Aux]=true;
		    capabilities[PtzCapability.ClearPreset]=true;

		    data=new byte[ProtocolLength];
		    data[0]=0xff;
            length = ProtocolLength;
	    }

	    protected override void Iris(IrisSubFunction subFunc)
	    {
		    data[1]=ConvertAddress();
		    // Auto and manual iris throw UnsupportedException; open and close set 0x02 and 0x04 in
		    // byte 2.
		    switch(subFunc)
		    {
		    case IrisSubFunction.Auto:
		    case IrisSubFunction.Manual:
			    throw new UnsupportedException("Pelco D doesn't support auto/manual iris command. "); 
		    case IrisSubFunction.Open:
			    data[2]=0x02;
			    break;
		    case IrisSubFunction.Close:
			    data[2]=0x04;
			    break;
		    case IrisSubFunction.Stop:
			    data[2]=0x00;
			    break;
		    }
		    data[3]=0x00;
		    data[4]=0x00;
		    data[5]=0x00;
		    data[6]=PtzHelper.AddSum(data,1,data.Length-1,0xFF);
	    }

        protected override void AUX(AuxSubFunction subFunc,int index)
        {
            base.AUX(subFunc,index);
            data[1]=ConvertAddress();
            data[2] = 0x00;
            // On and Off are commands 0x09 and 0x0B in byte 3, with the output number in byte 5.
            switch(subFunc)
		    {
		    case AuxSubFunction.On:
			    data[3]=0x09;
			    break;
		    case AuxSubFunction.Off:
			    data[3]=0x0B;
			    break;
		    }
		    data[4]=0x00;
		    data[5]=(byte)(0x01+index);
		    data[6]=PtzHelper.AddSum(data,1,data.Length-1,0xFF);
        }
	    public override bool QueryPosition(AsyncOutputterBase output, out double pan, out double tilt, out double zoom)
	    {
		    // The outputs start at 0, so after a failed query any value not yet read stays 0,
		    // while values parsed before the failure stay set.
		    pan=tilt=zoom=0;
		    try
		    {
			    //FF0000510000XX
			    //FF001100PPPPyy --- the offset angle of pan position is PPPP/100 degree.
			    //FF0000530000XX
			    //FF001100TTTTzz --- the offset angle of tilt position is TTTT/100 degree.
			    //FF0000550000XX
			    //FF001100ZZZZyy --- zoom position is ZZZZ/65535*100%.

			    byte[] cmd=new byte[]{0xFF,address,0x00/*blank*/,0x51/*pan query*/,0x00/*blank*/,0x00/*blank*/,0x00/*blank*/};
			    // Each reply is read after a fixed 100 ms wait and parsed from bytes 4 and 5; a short
			    // reply or one of another type (0x59 pan, 0x5B tilt, 0x5D zoom) gives false.
			    byte[] response=new byte[7];
			    // The query frame uses the address field directly, not ConvertAddress.
			    cmd[6]=PtzHelper.AddSum(cmd,1,cmd.Length-1,0xFF);
			    output.Write(cmd,0,cmd.Length);
			    System.Threading.Thread.Sleep(100);
			    int count=output.Read(response,0,response.Length);
			    if(count<response.Length || response[3]!=0x59) return false;
			
			    // The position is big-endian in bytes 4 and 5, in hundredths: 0x2328 (9000) gives
			    // 90.00 degrees.
			    pan=((response[4]<<8)+response[5])/100.0;
			    cmd[3]=0x53;//tilt query
			    cmd[6]=PtzHelper.AddSum(cmd,1,cmd.Length-1,0xFF);
			    output.Write(cmd,0,cmd.Length);
			    System.Threading.Thread.Sleep(100);
			    count=output.Read(response,0,response.Length);
			    if(count<response.Length || response[3]!=0x5B) return false;
			    tilt=((response[4]<<8)+response[5])/100.0;

			    cmd[3]=0x55;//zoom query
			    cmd[6]=PtzHelper.AddSum(cmd,1,cmd.Length-1,0xFF);
			    output.Write(cmd,0,cmd.Length);
			    System.Threading.Thread.Sleep(100);
			    count=output.Read(response,0,response.Length);
			    if(count<response.Length || response[3]!=0x5D) return false;
			    // Zoom is scaled to a percentage: 0xFFFF gives 100 and 0x8000 gives about 50.0.
			    zoom=((response[4]<<8)+response[5])*100.0/0xffff;
		    }
		    catch
		    {
			    // Any exception during a write or read is reported as false.
			    return false;
		    }
		    return true;
	    }

	    /// <summary>
	    /// Sends up to three absolute-position frames back to back without reading replies; mask
	    /// bit 0x01 selects pan, 0x02 tilt and 0x04 zoom. Example: pan 90.5 becomes 9050 = 0x235A,
	    /// sent as 0x23 0x5A; zoom 50 becomes (int)(50*0xFFFF/100) = 32767 = 0x7FFF.
	    /// </summary>
	    public override void GotoPosition(AsyncOutputterBase output, double pan, double tilt, double zoom,int mask)
	    {
		    byte[] cmd=new byte[]{0xFF,address,0x00/*blank*/,0x4B/*pan absolute position*/,0x00/*blank*/,0x00/*blank*/,0x00/*blank*/};
		    int temp=0;

		    if((mask & 0x01)!=0)
		    {
			    temp=(int)(pan*100);
			    cmd[4]=(byte)(temp>>8);
			    cmd[5]=(byte)temp;
			    cmd[6]=PtzHelper.AddSum(cmd,1,cmd.Length-1,0xFF);
			    output.Write(cmd,0,cmd.Length);
		    }
		    if((mask & 0x02)!=0)
		    {
			    temp=(int)(tilt*100);
			    // cmd is reused, so its command, value and checksum bytes are rewritten for each
			    // axis before it is sent.
			    cmd[3]=0x4D;//tilt absolute position
			    cmd[4]=(byte)(temp>>8);
			    cmd[5]=(byte)temp;
			    cmd[6]=PtzHelper.AddSum(cmd,1,cmd.Length-1,0xFF);
			    output.Write(cmd,0,cmd.Length);
		    }
		    if((mask & 0x04)!=0)
		    {
			    temp=(int)(zoom*0xFFFF/100);
			    cmd[3]=0x4F;//zoom absolute position
			    cmd[4]=(byte)(temp>>8);
			    cmd[5]=(byte)temp;
			    cmd[6]=PtzHelper.AddSum(cmd,1,cmd.Length-1,0xFF);
			    output.Write(cmd,0,cmd.Length);
		    }
	    }

	    /// <summary>
	    /// Menu open recalls preset 95, the cursor moves reuse FreeMove through the base helpers,
	    /// and close is unsupported.
	    /// </summary>
	    protected override void Menu(MenuSubFunction subFunc)
	    {
		    switch(subFunc)
		    {
		    case MenuSubFunction.Open:
			    Preset(PresetSubFunction.Go,95);
			    break;
		    case MenuSubFunction.Close:
			    throw new UnsupportedException("Pelco D doesn't support menu close command.");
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
		    data[1]=ConvertAddress();
            data[2] = 0x00;
		    // Set, Go and Clear are 0x03, 0x07 and 0x05 in byte 3, with the preset number in byte
		    // 5.
		    switch(subFunc)
		    {
		    case PresetSubFunction.Set:			
			    data[3]=0x03;
			    break;
		    case PresetSubFunction.Go:
			    data[3]=0x07;
			    break;
		    case PresetSubFunction.Clear:
			    data[3]=0x05;
			    break;
		    }
		    data[4]=0x00;
		    data[5]=index;
		    data[6]=PtzHelper.AddSum(data,1,data.Length-1,0xFF);
	    }

	    protected override void Focus(FocusSubFunction subFunc)
	    {
		    data[1]=ConvertAddress();
		    // Far sets 0x80 in byte 3 and near sets 0x01 in byte 2; auto and manual throw.
		    switch(subFunc)
		    {
		    case FocusSubFunction.Auto:
		    case FocusSubFunction.Manual:
			    throw new UnsupportedException("Pelco D doesn't support auto/manual focus command. ");
		    case FocusSubFunction.Far:
			    data[2]=0x00;
			    data[3]=0x80;
			    break;
		    case FocusSubFunction.Near:
			    data[2]=0x01;
			    data[3]=0x00;
			    break;
		    case FocusSubFunction.Stop:
			    data[2]=0x00;
			    data[3]=0x00;
			    break;
		    }
		    data[4]=0x00;
		    data[5]=0x00;
		    data[6]=PtzHelper.AddSum(data,1,data.Length-1,0xFF);
	    }

	    protected override void FreeMove(byte[] coordinates)
	    {
		    FreeMoveItem move=new FreeMoveItem(coordinates);
		    byte command1=FindPanTilt(move.PanTiltWay);
		    byte command2=FindZoom(move.ZoomWay);

		    data[1]=ConvertAddress();
		    data[2]=0x00;
		    // Direction bits are ORed into one byte: NorthEast with ZoomIn gives 10 | 32 = 42
		    // (0x2A). Bytes 4 and 5 carry the pan and tilt speeds.
		    data[3]=(byte)(command1 | command2);
		    data[4]=move.PanSpeed;
		    data[5]=move.TiltSpeed;
		    data[6]=PtzHelper.AddSum(data,1,data.Length-1,0xFF);
	    }

	    protected override void StopAction()
	    {
		    data[1]=ConvertAddress();
		    data[2]=0x00;
		    // Command and data bytes all zero form the stop frame.
		    data[3]=0x00;
		    data[4]=0x00;
		    data[5]=0x00;
		    data[6]=PtzHelper.AddSum(data,1,data.Length-1,0xFF);
	    }
    }
}
