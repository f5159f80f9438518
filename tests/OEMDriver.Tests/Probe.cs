using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BelteTor;
using UsbHidDevice;
using Xunit;
using Xunit.Abstractions;

public class Probe
{
	private readonly ITestOutputHelper o;
	public Probe(ITestOutputHelper o) { this.o = o; }

	void Try(string name, Action a)
	{
		try { a(); o.WriteLine("OK   " + name); }
		catch (Exception e) { o.WriteLine("FAIL " + name + ": " + e.GetType().Name + " " + e.Message.Split((char)10)[0] + " @ " + e.StackTrace.Replace((char)10, (char)124)); }
	}

	[MethodImpl(MethodImplOptions.NoInlining)] static void P1() { var p = new MacroPackage(); p.macroInfo.Name = "ab"; var b = MacroPackage.MacroPackageToByte(p, FirmwareType.Jm); MacroPackage q = null; var r = MacroPackage.ByteToMacroPackage(b, ref q, new UiLibrary.Theme()); if (r != 0) throw new Exception("r=" + r + " " + BitConverter.ToString(b)); }
	[MethodImpl(MethodImplOptions.NoInlining)] static void P2() { var m = new MacroBase(1, 4); m.Data = new byte[] { 4, 4, 5, 4 }; m.parse_macro_data(); if (m.EventList[0].str != "Key Make A") throw new Exception(m.EventList[0].str); }
	[MethodImpl(MethodImplOptions.NoInlining)] static void P3() { int u = 0; KeysOperator.ASCallToUsageId(System.Windows.Forms.Keys.A, ref u); }
	[MethodImpl(MethodImplOptions.NoInlining)] static void P4() { SensorDPIStage.GetSensorDPIStage(SensorIndex.Sensor_3311, 12000); }
	[MethodImpl(MethodImplOptions.NoInlining)] static void P5() { QfUsbHidDevice.CheckSum(new byte[17]); JmUsbHidDevice.CheckSum(new byte[4], 0, 4); }
	[MethodImpl(MethodImplOptions.NoInlining)] static void P6() { string f = System.IO.Path.GetTempFileName(); XmlHelper.SaveObjectAsXml(new CalibrationParam("x", 1, 2, new byte[] { 1 }), f); var c = XmlHelper.DecodeXml<CalibrationParam>(f); if (c.LiftedDistance != 2) throw new Exception(); }
	[MethodImpl(MethodImplOptions.NoInlining)] static void P7() { LangLibrary.Language.GetText(LangLibrary.LangKey.LIFT); }
	[MethodImpl(MethodImplOptions.NoInlining)] static void P8() { var t = new TgUsbHidDevice(); t.SetTargetDevice(1); }
	[MethodImpl(MethodImplOptions.NoInlining)] static void P9() { var t = new TgUsbHidDevice(); t.Handle = 99; byte m = 0; t.GetDeviceMode(ref m); }
	[MethodImpl(MethodImplOptions.NoInlining)] static void P10() { var j = new JmUsbHidDevice(new QfDeviceInfo("x")); j.SetAngle(1); }
	[MethodImpl(MethodImplOptions.NoInlining)] static void P11() { bool hk = false; KeysOperator.VirtualKeyCorrection(0x41, false, 0, ref hk, 0); }
	[MethodImpl(MethodImplOptions.NoInlining)] static void P12() { var m = new MacroBase(1, 0, "abc"); var l = new List<MacroBase.MacroRecodrItem>(); MacroBase.parse_macro_data(new List<byte> { 3, 0, 1, 0, 2 }, ref l); }

	class Lift : ILifted { public string SensorParameterPath { get; set; } public byte DistanceRange => 3; public LiftedDistanceParam DistanceParam { get; set; } = new LiftedDistanceParam(); }
	class Cal : ISensorCalibrate { public string SensorParameterPath { get; set; } public int ParamLength => 3; public int SensorCalibritionSelectedId { get; set; } public byte DistanceRange => 3; public List<CalibrationParam> CalibrationParams { get; set; } = new List<CalibrationParam>(); }
	[MethodImpl(MethodImplOptions.NoInlining)] static void P13() { var l = new Lift { SensorParameterPath = "/tmp/probe-lift" }; l.DistanceParam.LandingDistance = 2; l.SaveSensorLiftedParameterToHarddisk(); var m = new Lift { SensorParameterPath = "/tmp/probe-lift" }; m.GetSensorLiftedParameterFromHarddisk(); if (m.DistanceParam.LandingDistance != 2) throw new Exception(); }
	[MethodImpl(MethodImplOptions.NoInlining)] static void P14() { System.IO.Directory.CreateDirectory("/tmp/probe-cal/s"); var c = new Cal { SensorParameterPath = "/tmp/probe-cal/s" }; c.GetSensorCalibrationParameterFromHarddisk(); if (c.CalibrationParams.Count != 5) throw new Exception(); }
	[MethodImpl(MethodImplOptions.NoInlining)] static void P15() { MacroPackage q = null; var r = MacroPackage.ByteToMacroPackage(new byte[5], ref q, null); if (r != 1) throw new Exception("r" + r); }
	[MethodImpl(MethodImplOptions.NoInlining)] static void P16() { MacroPackage q = null; var b = System.Text.Encoding.ASCII.GetBytes("TGMacro\0\0\0\0\0\0\0\0\0\0\0\0\0\0"); var r = MacroPackage.ByteToMacroPackage(b, ref q, null); if (r != 2) throw new Exception("r" + r); }
	[Fact]
	public void Methods()
	{
		Try("MacroPackage", P1); Try("parse", P2); Try("ASCall", P3); Try("DPI", P4); Try("CheckSum", P5); Try("Xml", P6); Try("Lang", P7);
		Try("TgTarget", P8); Try("TgSend", P9); Try("JmSet", P10); Try("VKCorr", P11); Try("parse static", P12); Try("Lift", P13); Try("Cal", P14); Try("PkgErr", P15); Try("PkgVer", P16);
		throw new Exception("show");
	}
}
