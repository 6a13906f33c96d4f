using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using PosMarket;
using Xunit;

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
	public void PfrFiscalizes()
	{
		Assert.Contains("\"ErrCode\": \"2100\"", Main.Pfr_Pin("L", Pfr, "0000"));
		Assert.StartsWith(Yes, Main.Pfr_Pin("L", Pfr, "1234"));
		string id = Main.UuidV4();
		string invoice = Decode(Main.Pfr_Fiskal("L", Pfr, id, "{\"items\": [{\"totalAmount\": 10.5}, {\"totalAmount\": 20}]}", "", "", ""));
		Assert.Contains("\"totalAmount\": 30.5", invoice);
		Assert.Equal(invoice, Decode(Main.Pfr_Racun("L", Pfr, id, "", "", "")));
		Assert.Contains("\"ErrObj\": {\"modelState\": [{\"property\": \"items\", \"errors\": [\"2800\"]", Decode(Main.Pfr_Fiskal("L", Pfr, id, "{}", "", "", "")));
	}

	[Fact]
	public void PfrAnswersAndErrors()
	{
		Assert.StartsWith(Yes, Main.Pfr_Veza("L", Pfr, "", "", ""));
		Assert.Contains("\"Message\": {\"isPinRequired\"", Decode(Main.Pfr_Status("L", Pfr, "", "", "")));
		Assert.Contains("\"Message\": {\"port\": 8765}", Decode(Main.Pfr_Okruzenje("L", Pfr, "", "", "")));
		Assert.Contains("ConnectFailure", Decode(Main.Pfr_Status("L", "http://localhost:1", "", "", "")));
		Assert.StartsWith(No, Decode(Main.Pfr_Status("V", Pfr, "", "Nepostojeca Firma", "")));
	}

	[Fact]
	public void TextAndIds()
	{
		Assert.Equal(1, Main.PibCheck("100002887"));
		Assert.Equal(0, Main.PibCheck("100002888"));
		Assert.Equal("Ljubav Džep", Main.ConvToLatin("Љубав Џеп"));
		Assert.Equal("PIN nije ispravan", Main.Greska("2100"));
		Assert.Contains("7777", Main.Greska("7777"));
		Assert.Equal('4', Main.UuidV4()[14]);
		Assert.Equal(Main.Hid(), Main.Hid());
		Assert.NotEqual(Main.Hid(), Main.HidApp("POS"));
		string token = Main.TokenGenerate("POS", "Firma", Main.Hid());
		Assert.Equal(Yes + ", \"Description\": \"POS;Firma\"}", Main.TokenCheck(Main.Hid(), token, 5));
		Assert.StartsWith(No, Main.TokenCheck(Main.HidApp("POS"), token, 5));
		Assert.Equal("https\r\nsuf.rs\r\n8443\r\n/v/?a=1", Main.Url_Info("https://suf.rs:8443/v/?a=1"));
		Assert.Equal("/v/?vl=A+b c", Main.Url_UnEscape("/v/?vl=A%2Bb%20c"));
	}

	[Fact]
	public void ClockAndNetwork()
	{
		Assert.StartsWith(Yes, Main.DifTime(Main.NetTime("localhost"), Main.SysTime(), 1));
		Assert.Equal(No + ", \"Description\": \"120\"}", Main.DifTime("2026-01-01 10:02:00", "2026-01-01 10:00:00", 1));
		Assert.Equal(new DateTime(2026, 12, 14, 10, 0, 0, DateTimeKind.Utc).ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"), Main.DtsTime("2026-12-14T11:00:00+01:00"));
		Assert.Contains("127.0.0.1", Main.GetNetInfo());
		Assert.StartsWith(Yes, Main.GetNetPing("localhost"));
	}

	[Fact]
	public void QrCodesAndReceipts()
	{
		string temp = Path.GetTempPath();
		Assert.True(Convert.FromBase64String(Main.Qr_String("abc"))[19] > Convert.FromBase64String(Main.Qr_String("abc", "Png", "2"))[19]);
		Assert.Equal("", Main.Qr_String(""));
		Assert.True(Main.Qr_File("abc", temp, "qr.gif", "Gif"));
		Assert.StartsWith("GIF", File.ReadAllText(temp + "qr.gif"));
		Assert.False(Main.Qr_File("", temp, "qr.gif"));
		Assert.StartsWith(Yes, Main.PosStatus("POS"));
		Assert.StartsWith(No, Main.PosStatus("Nepostojeci"));
		string pdf = Environment.GetEnvironmentVariable("HOME") + "/PDF";
		Directory.CreateDirectory(pdf);
		int count = Directory.GetFiles(pdf).Length;
		Main.PosSlip("POS", "Courier New, 8pt", 80, "FISKALNI RAČUN", "KRAJ", Main.Qr_String("abc"));
		for (int i = 0; i < 30 && Directory.GetFiles(pdf).Length == count; i++)
		{
			Thread.Sleep(1000);
		}
		Assert.Equal(count + 1, Directory.GetFiles(pdf).Length);
	}

	[Fact]
	public void SystemInfo()
	{
		Assert.Contains("CN=Test Firma DOO", Main.Cert_List());
		Assert.Contains("Test Firma", Main.Cert_Info("Firma DOO"));
		Assert.Equal("", Main.Cert_Info("Nepostojeca Firma"));
		Assert.NotEqual("0", Main.GetProc(Process.GetCurrentProcess().ProcessName));
		Registry.LocalMachine.CreateSubKey(@"SOFTWARE\PostgreSQL\Installations\postgresql-x64-15").SetValue("Version", "15.4");
		Assert.Contains("postgresql-x64-15;Version=15.4", Main.GetPostgreInfo());
	}
}
