// Plain stand-in for the host application: loads the subassembly that a catalog names and calls it as the host does.
using System;
using System.Reflection;

namespace Host
{
	internal static class Program
	{
		// args: the subassembly's DLL path and its full class name
		private static void Main(string[] args)
		{
			Type type = Assembly.LoadFrom(args[0]).GetType(args[1], true);
			object subassembly = Activator.CreateInstance(type);
			foreach (string method in new string[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" })
			{
				type.GetMethod(method).Invoke(subassembly, null);
			}
		}
	}
}
