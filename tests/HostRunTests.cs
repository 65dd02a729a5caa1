using System.Diagnostics;
using Xunit;

// Each case starts the host stand-in as its own mono process, since the static constructor runs once per process.
public class HostRunTests : IDisposable
{
	/// <summary>
	/// Climbs four levels from the test output folder to the repository root, where the built host
	/// and subassembly live.
	/// </summary>
	private static readonly string Root = Path.Combine(AppContext.BaseDirectory, "../../../../");
	/// <summary>
	/// xUnit builds a new instance for each test, so every case gets empty folders; Dispose deletes
	/// them recursively.
	/// </summary>
	private readonly string _application = Directory.CreateTempSubdirectory().FullName;
	private readonly string _subassembly = Directory.CreateTempSubdirectory().FullName;

	public HostRunTests()
	{
		foreach (string file in new string[] { "Host.exe", "ProxyDllTemplate.tpl" })
		{
			File.Copy(Path.Combine(Root, "stubs/Host/bin/Debug/net48", file), Path.Combine(_application, file));
		}
		File.Copy(Path.Combine(Root, "src/bin/Debug/net48/RStO12_Tafel_3_Zeile_6_V2019_1.dll"), Path.Combine(_subassembly, "RStO12_Tafel_3_Zeile_6_V2019_1.dll"));
	}

	public void Dispose()
	{
		Directory.Delete(_application, true);
		Directory.Delete(_subassembly, true);
	}

	private string Template => Path.Combine(_application, "ProxyDllTemplate.tpl");

	private string Proxy => Path.Combine(_subassembly, "fc95f53d5dad457097f0128f44b3cc1a_Proxy.dll");

	private (int ExitCode, string Output) Run()
	{
		ProcessStartInfo start = new ProcessStartInfo("mono") { RedirectStandardOutput = true, RedirectStandardError = true };
		start.ArgumentList.Add(Path.Combine(_application, "Host.exe"));
		start.ArgumentList.Add(Path.Combine(_subassembly, "RStO12_Tafel_3_Zeile_6_V2019_1.dll"));
		start.ArgumentList.Add("Subassembly.RStO12_Tafel_3_Zeile_6_V2019_1");
		using Process process = Process.Start(start)!;
		// Stderr is read asynchronously while stdout is drained, so neither pipe fills and stalls
		// the child.
		Task<string> error = process.StandardError.ReadToEndAsync();
		string output = process.StandardOutput.ReadToEnd() + error.Result;
		process.WaitForExit();
		return (process.ExitCode, output);
	}

	private static void AssertEveryCallReachedProxy(string output)
	{
		foreach (string method in new string[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" })
		{
			// Each of the four calls must print its method name followed by the subassembly class
			// and the proxy's reported values.
			Assert.Contains(method + ": RStO12_Tafel_3_Zeile_6_V2019_1 fc95f53d5dad457097f0128f44b3cc1a.xaml 13.0.613.0", output);
		}
	}

	[Fact]
	public void FirstUseBuildsProxyBesideSubassemblyAndForwardsEveryCall()
	{
		var run = Run();
		Assert.Equal(0, run.ExitCode);
		Assert.True(File.Exists(Proxy));
		AssertEveryCallReachedProxy(run.Output);
	}

	[Fact]
	public void SecondRunKeepsProxy()
	{
		Run();
		DateTime built = File.GetLastWriteTimeUtc(Proxy);
		var run = Run();
		Assert.Equal(0, run.ExitCode);
		// An unchanged write time shows the second run reused the proxy instead of rewriting it.
		Assert.Equal(built, File.GetLastWriteTimeUtc(Proxy));
		AssertEveryCallReachedProxy(run.Output);
	}

	[Fact]
	public void TemplateNewerThanProxyRebuildsIt()
	{
		Run();
		File.WriteAllText(Template, File.ReadAllText(Template).Replace("Report(\"Draw\")", "Report(\"Rebuilt Draw\")"));
		// Dating the template a minute after the proxy forces a rebuild, and the changed Draw text
		// proves the rebuilt proxy is the one loaded.
		File.SetLastWriteTimeUtc(Template, File.GetLastWriteTimeUtc(Proxy).AddMinutes(1));
		var run = Run();
		Assert.Equal(0, run.ExitCode);
		Assert.Contains("Rebuilt Draw: RStO12_Tafel_3_Zeile_6_V2019_1", run.Output);
	}

	[Fact]
	public void ProxyIsUsedWhenTemplateIsGone()
	{
		Run();
		File.Delete(Template);
		var run = Run();
		Assert.Equal(0, run.ExitCode);
		AssertEveryCallReachedProxy(run.Output);
	}

	[Fact]
	public void TemplateThatDoesNotCompileFailsRun()
	{
		// The placeholder stays but the body isn't C#, so the run must exit nonzero and leave no
		// proxy behind.
		File.WriteAllText(Template, "public class %SubassemblyClassName_Proxy% { not C# }");
		var run = Run();
		Assert.NotEqual(0, run.ExitCode);
		Assert.Contains("Failed to compile assembly from source!", run.Output);
		Assert.False(File.Exists(Proxy));
	}
}
