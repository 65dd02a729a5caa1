// Plain stand-in for the host application's proxy template: each method prints the call and the replaced values.
using System;

namespace Autodesk.SubassemblyComposer.CivilRuntime
{
	public class %SubassemblyClassName_Proxy%
	{
		private static void Report(string method)
		{
			Console.WriteLine(method + ": %SubassemblyClassName_Proxy% %XamlFileName_Proxy%.xaml %Version_Proxy%");
		}

		public void Draw()
		{
			Report("Draw");
		}

		public void GetLogicalNames()
		{
			Report("GetLogicalNames");
		}

		public void GetInputParameters()
		{
			Report("GetInputParameters");
		}

		public void GetOutputParameters()
		{
			Report("GetOutputParameters");
		}
	}
}
