using System;
using System.Reflection;
using Xunit;
using Xunit.Abstractions;

public class Probe
{
	private readonly ITestOutputHelper o;
	public Probe(ITestOutputHelper o) { this.o = o; }

	[Fact]
	public void Load()
	{
		Assembly a = typeof(BelteTor.MacroPackage).Assembly;
		Type[] types;
		try { types = a.GetTypes(); }
		catch (ReflectionTypeLoadException e) { types = e.Types; o.WriteLine("RTLE " + e.LoaderExceptions[0].Message); }
		var sb = new System.Text.StringBuilder();
		foreach (Type t in types)
		{
			if (t == null) continue;
			try
			{
				t.GetFields(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
				t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle);
				sb.AppendLine("OK " + t.FullName);
			}
			catch (Exception e) { sb.AppendLine("FAIL " + t.FullName + " " + e.GetType().Name + " " + (e.InnerException ?? e).Message.Split('\n')[0]); }
		}
		System.IO.File.WriteAllText("/tmp/tests-probe.txt", sb.ToString());
	}
}
