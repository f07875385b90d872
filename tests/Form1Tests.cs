namespace FTDIService.Tests
{
	using System.IO;
	using Xunit;

	public class Form1Tests
	{
		[Fact]
		public void OpensThePortAndOpensItAgainWhenTheDeviceIsUnplugged()
		{
			using (Device device = new Device())
			{
				using (device.Plug())
				{
					Assert.Equal(new[] { "2 Information Opend Port" }, device.Log(1));
				}
				Assert.Equal(new[] { "2 Information Opend Port", "1 Error Error IO" }, device.Log(2));
				using (device.Plug())
				{
					Assert.Equal(new[] { "2 Information Opend Port", "1 Error Error IO", "2 Information Opend Port" }, device.Log(3));
				}
			}
		}

		[Fact]
		public void TypesAndLogsThePayloadOfAFrame()
		{
			using (Device device = new Device())
			using (FileStream port = device.Plug())
			{
				device.Send(port, 2, 0, 255, 9, 0, 0, 0, 65, 66, 67, 3);
				Assert.Equal(new[] { "press vk=65 scan=30", "release vk=65 scan=30", "press vk=66 scan=48", "release vk=66 scan=48", "press vk=67 scan=46", "release vk=67 scan=46" }, device.Keys(6));
				Assert.Equal(new[] { "2 Information Opend Port", "3 Information ABC" }, device.Log(2));
			}
		}

		[Fact]
		public void AssemblesSplitFramesAndDropsFramesThatBreakTheRules()
		{
			using (Device device = new Device())
			using (FileStream port = device.Plug())
			{
				device.Send(port, 2, 0, 255, 7, 0);
				device.Send(port, 0, 0, 49, 3);
				// Not 255 after the first byte, a length under 6, and a length past the frame's end.
				device.Send(port, 2, 0, 254, 7, 0, 0, 0, 50, 3);
				device.Send(port, 2, 0, 255, 5, 0, 0, 0, 51, 3);
				device.Send(port, 2, 0, 255, 8, 0, 0, 0, 52, 3);
				device.Send(port, 2, 0, 255, 7, 0, 0, 0, 53, 3);
				Assert.Equal(new[] { "press vk=49 scan=2", "release vk=49 scan=2", "press vk=53 scan=6", "release vk=53 scan=6" }, device.Keys(4));
				Assert.Equal(new[] { "2 Information Opend Port", "3 Information 1", "3 Information 5" }, device.Log(3));
			}
		}
	}
}
