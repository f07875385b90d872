namespace FTDIService.Tests
{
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
	}
}
