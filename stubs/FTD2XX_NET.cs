// Stand-in for FTDI's FTD2XX_NET wrapper around its Windows driver D2XX, with only the members
// that Form1 uses. The FT232R device is a FIFO whose path is in FTDI_PORT: what a writer puts
// into it is what the device sends, and the writer closing it is the device being unplugged.
namespace FTD2XX_NET
{
	using System;
	using System.IO;
	using System.Threading;

	public class FTDI
	{
		public enum FT_STATUS
		{
			FT_OK,
			FT_IO_ERROR
		}

		public enum FT_DEVICE
		{
			FT_DEVICE_232R
		}

		public class FT_DEVICE_INFO_NODE
		{
			public FT_DEVICE Type;

			public string SerialNumber;
		}

		private FileStream port;

		public bool IsOpen
		{
			get { return this.port != null; }
		}

		public FT_STATUS GetDeviceList(ref FT_DEVICE_INFO_NODE[] devicelist)
		{
			string path = Environment.GetEnvironmentVariable("FTDI_PORT");
			devicelist = File.Exists(path)
				? new FT_DEVICE_INFO_NODE[] { new FT_DEVICE_INFO_NODE { Type = FT_DEVICE.FT_DEVICE_232R, SerialNumber = path } }
				: new FT_DEVICE_INFO_NODE[0];
			return FT_STATUS.FT_OK;
		}

		public FT_STATUS OpenBySerialNumber(string serialnumber)
		{
			// Opening a FIFO for reading waits until a writer opens it: the device is plugged in.
			this.port = new FileStream(serialnumber, FileMode.Open, FileAccess.Read);
			return FT_STATUS.FT_OK;
		}

		public FT_STATUS Close()
		{
			if (this.port != null)
			{
				this.port.Close();
				this.port = null;
			}
			return FT_STATUS.FT_OK;
		}

		public FT_STATUS ResetPort()
		{
			return FT_STATUS.FT_OK;
		}

		public FT_STATUS SetBaudRate(uint BaudRate)
		{
			return FT_STATUS.FT_OK;
		}

		public FT_STATUS SetTimeouts(uint ReadTimeout, uint WriteTimeout)
		{
			return FT_STATUS.FT_OK;
		}

		public FT_STATUS SetEventNotification(uint eventmask, EventWaitHandle eventhandle)
		{
			return FT_STATUS.FT_OK;
		}

		public FT_STATUS Read(byte[] dataBuffer, uint numBytesToRead, ref uint numBytesRead)
		{
			numBytesRead = (uint)this.port.Read(dataBuffer, 0, (int)numBytesToRead);
			// End of file: the writer closed, the device was unplugged.
			return numBytesRead == 0 ? FT_STATUS.FT_IO_ERROR : FT_STATUS.FT_OK;
		}
	}
}
