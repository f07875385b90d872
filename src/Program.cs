namespace FTDIService
{
	public class Program
	{
		public static void Main()
		{
			new Form1().DoTask();
		}
	}
}
