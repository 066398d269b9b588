/*
 * TFTP packet opcodes, numbered from RRQ = 1 through OACK = 6, plus NONE.
 */
using System.Net.Sockets;
using Microsoft.Win32;
using System.ServiceProcess;
using System.Configuration.Install;


namespace sTFTPnet
{
	public enum TFTPopcode
	{
		RRQ = 1,
		WRQ,
		DATA,
		ACK,
		ERROR,
		OACK,
		NONE
	}


}
