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
				FTDI fTDI = new FTDI();
				byte[] numArray = this.CreateProtocol(150, new byte[] { 11 });

				byte[] numArray1 = new byte[255];

				uint num1 = 0;

				FTDI.FT_STATUS fTSTATU = FTDI.FT_STATUS.FT_IO_ERROR;

				this.OpenConnection(fTDI);

				fTDI.SetEventNotification(3u, new EventWaitHandle(false, EventResetMode.AutoReset, "DENEME"));
				while (this.isStarted)
				{
					numArray1 = new byte[255];
					// Status starts as FT_IO_ERROR and is only updated when the port is open, so a
					// failed open keeps the reconnect branch below firing on every pass.
					if (fTDI.IsOpen && (fTSTATU = fTDI.Read(numArray1, (uint)numArray1.Length, ref num1)) == FTDI.FT_STATUS.FT_OK && num1 != 0)
					{
						byte[] numArray2 = new byte[num1];
						byte[] numArray3 = null;
						Array.Copy(numArray1, numArray2, num1);
						// Bytes collect across reads, so a frame split over several reads is still
						// assembled; CheckData removes consumed bytes.
						this.mDataList.AddRange(numArray2);
						numArray2 = this.CheckData(this.mDataList);
						// Byte 2 of the extracted frame is its length. It must be at least 6 and
						// no longer than the frame, or the copy below would go out of range.
						if (numArray2 != null && numArray2.Length > 2 && numArray2[2] >= 6 && numArray2[2] <= numArray2.Length)
						{
							// The payload is the bytes from index 6 up to the stated length. For
							// example, a length of 9 gives 3 payload bytes.
							numArray3 = new byte[numArray2[2] - 6];
							Array.Copy(numArray2, 6, numArray3, 0, numArray3.Length);
							this.WriteEvent(3, Encoding.ASCII.GetString(numArray3), EventLogEntryType.Information);
							for (int i = 0; i < numArray3.Length; i++)
							{
								// Each payload byte is used as a virtual-key code. It is pressed,
								// then released with flag 2, the key-up flag.
								Form1.keybd_event(numArray3[i], Form1.ScanCode(numArray3[i]), 0, 0);
								Form1.keybd_event(numArray3[i], Form1.ScanCode(numArray3[i]), 2, 0);
							}
							numArray1 = new byte[255];
						}
					}
					if (fTSTATU == FTDI.FT_STATUS.FT_IO_ERROR)
					{
						this.WriteEvent(1, "Error IO", EventLogEntryType.Error);
						this.OpenConnection(fTDI);
					}
					numArray1 = new byte[255];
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
			FTDI.FT_DEVICE_INFO_NODE fTDEVICEINFONODE = null;
			FTDI.FT_DEVICE_INFO_NODE[] fTDEVICEINFONODEArray = null;
			// Resetting and closing first lets this method run again after an IO error on a handle
			// that is already open.
			ftdi.ResetPort();
			ftdi.Close();
			if (ftdi.GetDeviceList(ref fTDEVICEINFONODEArray) != FTDI.FT_STATUS.FT_OK)
			{
				return false;
			}
			foreach (FTDI.FT_DEVICE_INFO_NODE fTDEVICEINFONODE1 in fTDEVICEINFONODEArray)
			{
				// Only the first FT232R device in the list is used.
				if (fTDEVICEINFONODE1.Type == FTDI.FT_DEVICE.FT_DEVICE_232R)
				{
					fTDEVICEINFONODE = fTDEVICEINFONODE1;
					break;
				}
			}
			if (fTDEVICEINFONODE == null)
			{
				return false;
			}
			if (ftdi.OpenBySerialNumber(fTDEVICEINFONODE.SerialNumber) != FTDI.FT_STATUS.FT_OK)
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
			string str = "FTDService";
			string str1 = "Application";
			try
			{
				// Creating an event source needs administrator rights. Any logging failure is
				// swallowed so it cannot stop the read loop.
				if (!EventLog.SourceExists(str))
				{
					EventLog.CreateEventSource(str, str1);
				}
				EventLog.WriteEntry(str, Message, Logtype, MessageId);
			}
			catch
			{
			}
		}

		private byte XORByte(byte[] _bytes)
		{
			byte num = 0;
			foreach (byte num1 in _bytes)
			{
				num = (byte)(num ^ num1);
			}
			return num;
		}

		private byte[] CheckData(ArrayList m_list)
		{
			byte[] numArray = new byte[] { 2 };
			byte[] numArray1 = new byte[] { 3 };
			int num1 = 0;
			int num = this.IndexOf(m_list, 0, numArray);
			if (num != -1 && (num1 = this.IndexOf(m_list, num, numArray1)) != -1)
			{
				byte[] numArray2 = new byte[num1 - num - numArray.Length];
				m_list.CopyTo(num + numArray.Length, numArray2, 0, numArray2.Length);
				// Everything up to and including the end marker is dropped, even if the frame is
				// then rejected. A frame that was not recognised is lost.
				m_list.RemoveRange(0, num1 + numArray1.Length);
				if (numArray2.Length > 1 && numArray2[1] == 255)
				{
					return numArray2;
				}
			}
			if (num == -1)
			{
				// No start marker: none of these bytes can begin a frame.
				m_list.Clear();
			}
			return null;
		}

		private byte[] CreateProtocol(byte DeviceId, byte[] data)
		{
			byte num;
			byte num1;
			// The checksum is the XOR of 253, the device id, the data length plus 3, and every
			// data byte.
			byte length = (byte)(253 ^ DeviceId ^ data.Length + 3 ^ this.XORByte(data));
			string str = string.Format("{0:X}", length);
			byte[] bytes = Encoding.ASCII.GetBytes(str);
			// The checksum is sent as two ASCII hex digits. A single digit gets a leading '0', so
			// 0x0A is sent as "0A".
			if (bytes.Length != 1)
			{
				num = bytes[0];
				num1 = bytes[1];
			}
			else
			{
				num = 48;
				num1 = bytes[0];
			}
			// The frame is 2, 255, id, length+3, data, two checksum digits, then 3. One data byte
			// gives 8 bytes in total.
			byte[] numArray = new byte[7 + data.Length];
			numArray[0] = 2;
			numArray[1] = 255;
			numArray[2] = DeviceId;
			numArray[3] = Convert.ToByte(data.Length + 3);
			Array.Copy(data, 0, numArray, 4, data.Length);
			numArray[7 + data.Length - 3] = num;
			numArray[7 + data.Length - 2] = num1;
			numArray[7 + data.Length - 1] = 3;
			return numArray;
		}

		private int IndexOf(byte[] m_list, int m_startindex, byte[] m_data)
		{
			int num = 0;
			int num1 = m_startindex;
			while (num1 < m_list.Length)
			{
				while (num < m_data.Length)
				{
					// The pattern runs past the end of the list, so no match is possible from here
					// on.
					if (m_list.Length <= num1 + num)
					{
						return -1;
					}
					if (m_list[num1 + num] != m_data[num])
					{
						num = 0;
						break;
					}
					else
					{
						num++;
					}
				}
				if (num == m_data.Length)
				{
					return num1;
				}
				num1++;
			}
			return -1;
		}

		private int IndexOf(ArrayList m_list, int m_startindex, byte[] m_data)
		{
			int num = 0;
			int num1 = m_startindex;
			while (num1 < m_list.Count)
			{
				while (num < m_data.Length)
				{
					if (m_list.Count <= num1 + num)
					{
						return -1;
					}
					if ((byte)m_list[num1 + num] != m_data[num])
					{
						num = 0;
						break;
					}
					else
					{
						num++;
					}
				}
				if (num == m_data.Length)
				{
					return num1;
				}
				num1++;
			}
			return -1;
		}
	}
}
