using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.CodeDom.Compiler;
using Microsoft.CSharp;

namespace Subassembly
{
	/// <summary>
	/// All state is static and shared by every instance; the helper DLL is loaded and instantiated
	/// once per process.
	/// </summary>
	internal class RStO12_Tafel_3_Zeile_6_V2019_1
	{
		private static object _subassemblyProxy;

		private static MethodInfo _DrawMethod;
		private static MethodInfo _GetLogicalNamesMethod;
		private static MethodInfo _GetInputParametersMethod;
		private static MethodInfo _GetOutputParametersMethod;

		static RStO12_Tafel_3_Zeile_6_V2019_1()
		{
			_subassemblyProxy = null;
			_DrawMethod = null;
			_GetLogicalNamesMethod = null;
			_GetInputParametersMethod = null;
			_GetOutputParametersMethod = null;

			string executingAssemblyPathName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			string proxyAssemblyFileName = Path.Combine(executingAssemblyPathName, "fc95f53d5dad457097f0128f44b3cc1a_Proxy.dll");

			// Next, check if a newer version of the proxy template is present in the application folder
			string applicationPathName = Path.GetDirectoryName(Application.ExecutablePath);
			string proxyFileTemplateName = Path.Combine(applicationPathName, "ProxyDllTemplate.tpl");

			bool needToRecompileProxyAssembly = false;

			if (!File.Exists(proxyAssemblyFileName)) // if the proxy dll doesn't exists, recompile it
			{
				needToRecompileProxyAssembly = true;
			}
			else if (File.Exists(proxyFileTemplateName))
			{
				DateTime proxyAssemblyLastWriteTime = File.GetLastWriteTime(proxyAssemblyFileName);
				DateTime templateLastWriteTime = File.GetLastWriteTime(proxyFileTemplateName);

				// Strictly older only: equal timestamps keep the existing DLL, so a template
				// touched in the same instant is not picked up.
				if (proxyAssemblyLastWriteTime < templateLastWriteTime)
				{
					needToRecompileProxyAssembly = true;
				}
			}

			if (needToRecompileProxyAssembly)
			{
				string proxyCS = File.ReadAllText(proxyFileTemplateName);
				// The placeholders must match the template text exactly. Any token left unreplaced
				// stays in the source and would likely fail compilation.
				string sourceCodes = proxyCS.Replace("%SubassemblyClassName_Proxy%", "RStO12_Tafel_3_Zeile_6_V2019_1");
				sourceCodes = sourceCodes.Replace("%XamlFileName_Proxy%", "fc95f53d5dad457097f0128f44b3cc1a");
				sourceCodes = sourceCodes.Replace("%Version_Proxy%", "13.0.613.0");

				string winformAssemblyFileName = "System.Windows.Forms.dll";
				string csharpAssemblyFileName = "Microsoft.CSharp.dll";
				string systemAssemblyFileName = "System.dll";

				string[] assembliesReferenced = new string[] { winformAssemblyFileName, csharpAssemblyFileName, systemAssemblyFileName };

				// if already exists, delete the dll first, otherwise the c# compiler will fail
				if (File.Exists(proxyAssemblyFileName))
					File.Delete(proxyAssemblyFileName);

				// Throws ApplicationException on compile errors. As this runs in the static
				// constructor, the type becomes unusable for the whole process
				// (TypeInitializationException).
				CompileCodes(sourceCodes, assembliesReferenced, proxyAssemblyFileName);
			}

			// Reached after a rebuild, and when the existing DLL is at least as new as the template
			// or the template is absent. Any load failure throws ApplicationException with its cause, as above.
			InitializeMethods(proxyAssemblyFileName);
		}

		private static void InitializeMethods(string dllFile)
		{
			try
			{
				Assembly assembly = Assembly.LoadFrom(dllFile);
				// Passing true makes a missing type throw, which the catch below reports with its cause.
				Type type = assembly.GetType("Autodesk.SubassemblyComposer.CivilRuntime.RStO12_Tafel_3_Zeile_6_V2019_1", true);

				_DrawMethod = type.GetMethod("Draw");
				_GetLogicalNamesMethod = type.GetMethod("GetLogicalNames");
				_GetInputParametersMethod = type.GetMethod("GetInputParameters");
				_GetOutputParametersMethod = type.GetMethod("GetOutputParameters");

				_subassemblyProxy = Activator.CreateInstance(type);
			}
			catch (Exception exception)
			{
				throw new ApplicationException("Failed to load the proxy assembly! " + exception.Message, exception);
			}
		}

		private static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
		{
			// The third argument requests debug information for the generated DLL.
			CompilerParameters compilerParam = new CompilerParameters(assembliesReferenced, outputDLLPath, true);
			compilerParam.GenerateExecutable = false;			
			using (CSharpCodeProvider csharpCP = new CSharpCodeProvider())
			{
				CompilerResults compilerResults = csharpCP.CompileAssemblyFromSource(compilerParam, sourceCodes);
				if(compilerResults.Errors.HasErrors)
				{
					throw new ApplicationException("Failed to compile assembly from source!" + Environment.NewLine + string.Join(Environment.NewLine, compilerResults.Errors.Cast<CompilerError>()));
				}
			}
		}

		public void Draw()
		{
			// The template method takes no parameters, so null is passed; any return value is
			// discarded.
			_DrawMethod.Invoke(_subassemblyProxy, null/*method parameters*/);
		}

		public void GetLogicalNames()
		{
			_GetLogicalNamesMethod.Invoke(_subassemblyProxy, null/*method parameters*/);
		}

		public void GetOutputParameters()
		{
			_GetOutputParametersMethod.Invoke(_subassemblyProxy, null/*method parameters*/);
		}

		public void GetInputParameters()
		{
			_GetInputParametersMethod.Invoke(_subassemblyProxy, null/*method parameters*/);
		}
	}
}
