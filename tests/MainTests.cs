/*
 * Integration tests that run the POS helpers imported statically from PosMarket.Main against live
 * local resources. These include a fiscal processor on localhost port 8765, an NTP server on
 * localhost, a printer named POS that writes files under HOME/PDF, a test certificate in the user
 * store and the registry. Yes and No are the prefixes of the JSON envelope, and Decode undoes the
 * base64 of the encoded replies.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using Xunit;
using static PosMarket.Main;

public class MainTests
{
	private const string Pfr = "http://localhost:8765";
	private const string Yes = "{\"Success\": true";
	private const string No = "{\"Success\": false";

	private static string Decode(string xcText)
	{
		return Encoding.UTF8.GetString(Convert.FromBase64String(xcText));
	}

	[Fact]
	public void FiscalProcessor()
	{
		// PIN 0 must come back with code 2100, while 1234 is accepted.
		Assert.Contains("\"ErrCode\": \"2100\"", Pfr_Pin("L", Pfr, "0"));
		Assert.StartsWith(Yes, Pfr_Pin("L", Pfr, "1234"));
		string id = UuidV4();
		string invoice = Decode(Pfr_Fiskal("L", Pfr, id, "{\"items\": [{\"totalAmount\": 1.5}, {\"totalAmount\": 2}]}", "", "", ""));
		// The item amounts 1.5 and 2 must add up to 3.5 in the processor's reply.
		Assert.Contains("\"totalAmount\": 3.5", invoice);
		// Fetching by the same request id must return the identical invoice.
		Assert.Equal(invoice, Decode(Pfr_Racun("L", Pfr, id, "", "", "")));
		// An empty invoice fails with error 2800 on items, placed in ErrObj.
		Assert.EndsWith("\"ErrObj\": {\"modelState\": [{\"property\": \"items\", \"errors\": [\"2800\"]}]}}", Decode(Pfr_Fiskal("L", Pfr, id, "{}", "", "", "")));
		Assert.StartsWith(Yes, Pfr_Veza("L", Pfr, "", "", ""));
		Assert.Contains("{\"isPinRequired\"", Decode(Pfr_Status("L", Pfr, "", "", "")));
		Assert.Contains("{\"port\": 8765}", Decode(Pfr_Okruzenje("L", Pfr, "", "", "")));
		Assert.Contains("ConnectFailure", Decode(Pfr_Status("L", "http://localhost:1", "", "", "")));
		Assert.StartsWith(No, Decode(Pfr_Status("V", Pfr, "", "Nema", "")));
	}

	[Fact]
	public void TextAndIds()
	{
		// 100002887 passes because its check digit works out to 7, and changing that digit to 8
		// fails.
		Assert.Equal(1, PibCheck("100002887"));
		Assert.Equal(0, PibCheck("100002888"));
		Assert.Equal("Ljubav Džep", ConvToLatin("Љубав Џеп"));
		Assert.Equal("PIN nije ispravan", Greska("2100"));
		Assert.Contains("7777", Greska("7777"));
		// Index 14 is the version digit of a hyphenated GUID.
		Assert.Equal('4', UuidV4()[14]);
		Assert.Equal("https\r\na.rs\r\n81\r\n/v?a", Url_Info("https://a.rs:81/v?a"));
		Assert.Equal("/v/?vl=A+b c", Url_UnEscape("/v/?vl=A%2Bb%20c"));
	}

	[Fact]
	public void ClockAndNetwork()
	{
		// Expects the local NTP reply to agree with the system clock within one minute.
		Assert.StartsWith(Yes, DifTime(NetTime("localhost"), SysTime(), 1));
		Assert.Equal(No + ", \"Description\": \"120\"}", DifTime("2026-01-01 10:02:00", "2026-01-01 10:00:00", 1));
		Assert.Equal(DateTime.Parse("2026-01-01T10:00Z").ToString("yyyy-MM-dd HH:mm:ss"), DtsTime("2026-01-01T11:00+01:00"));
		Assert.Contains("127.0.0.1", GetNetInfo());
		Assert.StartsWith(Yes, GetNetPing("localhost"));
	}

	[Fact]
	public void QrCodesAndReceipts()
	{
		// Byte 19 is the low byte of the PNG width field, so the default module size 4 must give a
		// wider image than size 2.
		Assert.True(Convert.FromBase64String(Qr_String("abc"))[19] > Convert.FromBase64String(Qr_String("abc", "Png", "2"))[19]);
		Assert.Equal("", Qr_String(""));
		Assert.True(Qr_File("abc", "/tmp", "qr.gif", "Gif"));
		// A GIF file begins with the ASCII signature GIF.
		Assert.StartsWith("GIF", File.ReadAllText("/tmp/qr.gif"));
		Assert.False(Qr_File("", "/tmp", "qr.gif"));
		Assert.StartsWith(Yes, PosStatus("POS"));
		Assert.StartsWith(No, PosStatus("Nema"));
		string pdf = Environment.GetEnvironmentVariable("HOME") + "/PDF";
		int count = Directory.CreateDirectory(pdf).GetFiles().Length;
		PosSlip("POS", "Courier New, 8pt", 80, "RAČUN", "KRAJ", Qr_String("abc"));
		// Expects a new output file from the POS printer in HOME/PDF within 30 seconds.
		Assert.True(SpinWait.SpinUntil(() => Directory.GetFiles(pdf).Length > count, 30000));
	}

	[Fact]
	public void SystemInfo()
	{
		Assert.Contains("CN=Test Firma DOO", Cert_List());
		Assert.Contains("Test Firma", Cert_Info("Firma DOO"));
		Assert.Equal("", Cert_Info("Nema"));
		Assert.NotEqual("0", GetProc(System.Diagnostics.Process.GetCurrentProcess().ProcessName));
		// Writes an installation value first so GetPostgreInfo has a known line to return.
		Registry.LocalMachine.CreateSubKey(@"SOFTWARE\PostgreSQL\Installations\pg15").SetValue("Version", "15.4");
		Assert.Contains("pg15;Version=15.4", GetPostgreInfo());
	}
}
