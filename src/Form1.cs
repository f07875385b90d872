namespace FTDIService
{
	using FTD2XX_NET;
	using System;
	using System.Collections;
	using System.Diagnostics;
	using System.Runtime.InteropServices;
	using System.Text;
	using System.Threading;

	public class Form1
	{
		private const int KEYEVENTF_EXTENDEDKEY = 1;

		private const int KEYEVENTF_KEYUP = 2;

		[DllImport("user32.dll", CallingConvention=CallingConvention.Winapi, CharSet=CharSet.Auto, EntryPoint="keybd_event", ExactSpelling=true, SetLastError=false)]
		public static extern void keybd_event(byte vk, byte scan, int flags, int extrainfo);

		[DllImport("user32")]
		public static extern uint MapVirtualKey(uint uCode, uint uMapType);

		private bool isStarted;

		private ArrayList mDataList;

		public Form1()
		{
			this.mDataList = new ArrayList();
			this.isStarted = false;
		}

		public void DoTask()
		{
			this.isStarted = true;
			try
			{
				FTDI ftdi = new FTDI();
				byte[] protocol = this.CreateProtocol(150, new byte[] { 11 });

				byte[] buffer = new byte[255];

				uint bytesRead = 0;

				FTDI.FT_STATUS status = FTDI.FT_STATUS.FT_IO_ERROR;

				this.OpenConnection(ftdi);

				ftdi.SetEventNotification(3u, new EventWaitHandle(false, EventResetMode.AutoReset, "DENEME"));
				while (this.isStarted)
				{
					buffer = new byte[255];
					// Status starts as FT_IO_ERROR and is only updated when the port is open, so a
					// failed open keeps the reconnect branch below firing on every pass.
					if (ftdi.IsOpen && (status = ftdi.Read(buffer, (uint)buffer.Length, ref bytesRead)) == FTDI.FT_STATUS.FT_OK && bytesRead != 0)
					{
						byte[] data = new byte[bytesRead];
						byte[] payload = null;
						Array.Copy(buffer, data, bytesRead);
						// Bytes collect across reads, so a frame split over several reads is still
						// assembled; CheckData removes consumed bytes.
						this.mDataList.AddRange(data);
						data = this.CheckData(this.mDataList);
						// Byte 2 of the extracted frame is its length. It must be at least 6 and
						// no longer than the frame, or the copy below would go out of range.
						if (data != null && data.Length > 2 && data[2] >= 6 && data[2] <= data.Length)
						{
							// The payload is the bytes from index 6 up to the stated length. For
							// example, a length of 9 gives 3 payload bytes.
							payload = new byte[data[2] - 6];
							Array.Copy(data, 6, payload, 0, payload.Length);
							this.WriteEvent(3, Encoding.ASCII.GetString(payload), EventLogEntryType.Information);
							for (int i = 0; i < payload.Length; i++)
							{
								// Each payload byte is used as a virtual-key code. It is pressed,
								// then released.
								Form1.keybd_event(payload[i], Form1.ScanCode(payload[i]), 0, 0);
								Form1.keybd_event(payload[i], Form1.ScanCode(payload[i]), Form1.KEYEVENTF_KEYUP, 0);
							}
							buffer = new byte[255];
						}
					}
					if (status == FTDI.FT_STATUS.FT_IO_ERROR)
					{
						this.WriteEvent(1, "Error IO", EventLogEntryType.Error);
						this.OpenConnection(ftdi);
					}
					buffer = new byte[255];
				}
			}
			catch (Exception exception)
			{
				this.WriteEvent(1, exception.Message, EventLogEntryType.Error);
			}
		}

		private static byte ScanCode(byte Character)
		{
			// Map type 0 translates a virtual-key code into its scan code.
			return Convert.ToByte(Form1.MapVirtualKey(Character, 0));
		}

		private bool OpenConnection(FTDI ftdi)
		{
			FTDI.FT_DEVICE_INFO_NODE device = null;
			FTDI.FT_DEVICE_INFO_NODE[] devices = null;
			// Resetting and closing first lets this method run again after an IO error on a handle
			// that is already open.
			ftdi.ResetPort();
			ftdi.Close();
			if (ftdi.GetDeviceList(ref devices) != FTDI.FT_STATUS.FT_OK)
			{
				return false;
			}
			foreach (FTDI.FT_DEVICE_INFO_NODE node in devices)
			{
				// Only the first FT232R device in the list is used.
				if (node.Type == FTDI.FT_DEVICE.FT_DEVICE_232R)
				{
					device = node;
					break;
				}
			}
			if (device == null)
			{
				return false;
			}
			if (ftdi.OpenBySerialNumber(device.SerialNumber) != FTDI.FT_STATUS.FT_OK)
			{
				return false;
			}
			ftdi.SetBaudRate(115200);
			// The 1000 ms read timeout keeps Read from blocking forever, so the loop can see
			// isStarted change.
			ftdi.SetTimeouts(1000, 1000);
			this.WriteEvent(2, "Opend Port", EventLogEntryType.Information);
			return true;
		}

		private void WriteEvent(int MessageId, string Message, EventLogEntryType Logtype)
		{
			string source = "FTDService";
			string logName = "Application";
			try
			{
				// Creating an event source needs administrator rights. Any logging failure is
				// swallowed so it cannot stop the read loop.
				if (!EventLog.SourceExists(source))
				{
					EventLog.CreateEventSource(source, logName);
				}
				EventLog.WriteEntry(source, Message, Logtype, MessageId);
			}
			catch
			{
			}
		}

		private byte XORByte(byte[] _bytes)
		{
			byte checksum = 0;
			foreach (byte value in _bytes)
			{
				checksum = (byte)(checksum ^ value);
			}
			return checksum;
		}

		private byte[] CheckData(ArrayList m_list)
		{
			byte[] startMarker = new byte[] { 2 };
			byte[] endMarker = new byte[] { 3 };
			int end = 0;
			int start = this.IndexOf(m_list, 0, startMarker);
			if (start != -1 && (end = this.IndexOf(m_list, start, endMarker)) != -1)
			{
				byte[] frame = new byte[end - start - startMarker.Length];
				m_list.CopyTo(start + startMarker.Length, frame, 0, frame.Length);
				// Everything up to and including the end marker is dropped, even if the frame is
				// then rejected. A frame that was not recognised is lost.
				m_list.RemoveRange(0, end + endMarker.Length);
				if (frame.Length > 1 && frame[1] == 255)
				{
					return frame;
				}
			}
			if (start == -1)
			{
				// No start marker: none of these bytes can begin a frame.
				m_list.Clear();
			}
			return null;
		}

		private byte[] CreateProtocol(byte DeviceId, byte[] data)
		{
			byte highDigit;
			byte lowDigit;
			// The checksum is the XOR of 253, the device id, the data length plus 3, and every
			// data byte.
			byte checksum = (byte)(253 ^ DeviceId ^ data.Length + 3 ^ this.XORByte(data));
			string hex = string.Format("{0:X}", checksum);
			byte[] digits = Encoding.ASCII.GetBytes(hex);
			// The checksum is sent as two ASCII hex digits. A single digit gets a leading '0', so
			// 0x0A is sent as "0A".
			if (digits.Length != 1)
			{
				highDigit = digits[0];
				lowDigit = digits[1];
			}
			else
			{
				highDigit = 48;
				lowDigit = digits[0];
			}
			// The frame is 2, 255, id, length+3, data, two checksum digits, then 3. One data byte
			// gives 8 bytes in total.
			byte[] frame = new byte[7 + data.Length];
			frame[0] = 2;
			frame[1] = 255;
			frame[2] = DeviceId;
			frame[3] = Convert.ToByte(data.Length + 3);
			Array.Copy(data, 0, frame, 4, data.Length);
			frame[7 + data.Length - 3] = highDigit;
			frame[7 + data.Length - 2] = lowDigit;
			frame[7 + data.Length - 1] = 3;
			return frame;
		}

		private int IndexOf(byte[] m_list, int m_startindex, byte[] m_data)
		{
			int matched = 0;
			int index = m_startindex;
			while (index < m_list.Length)
			{
				while (matched < m_data.Length)
				{
					// The pattern runs past the end of the list, so no match is possible from here
					// on.
					if (m_list.Length <= index + matched)
					{
						return -1;
					}
					if (m_list[index + matched] != m_data[matched])
					{
						matched = 0;
						break;
					}
					else
					{
						matched++;
					}
				}
				if (matched == m_data.Length)
				{
					return index;
				}
				index++;
			}
			return -1;
		}

		private int IndexOf(ArrayList m_list, int m_startindex, byte[] m_data)
		{
			int matched = 0;
			int index = m_startindex;
			while (index < m_list.Count)
			{
				while (matched < m_data.Length)
				{
					if (m_list.Count <= index + matched)
					{
						return -1;
					}
					if ((byte)m_list[index + matched] != m_data[matched])
					{
						matched = 0;
						break;
					}
					else
					{
						matched++;
					}
				}
				if (matched == m_data.Length)
				{
					return index;
				}
				index++;
			}
			return -1;
		}
	}
}
