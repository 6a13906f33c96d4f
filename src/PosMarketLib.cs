/*
 * Wraps the jobs of a point-of-sale client as static helpers that return plain strings or JSON
 * text. The fiscal processor calls (Pfr_*) go through Send, which makes one HTTP request to a path
 * under the given base URL and attaches a client certificate in mode "V". Answer then turns the
 * reply into a JSON envelope encoded as base64, while Pfr_Veza and Pfr_Pin return the envelope
 * unencoded. The other helpers cover PIB checks, Cyrillic to Latin conversion, clock comparison
 * against an NTP server, QR images, receipt printing, and queries of certificates, processes, the
 * registry and services.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using System.Text;
using Microsoft.Win32;
using QRCoder;

namespace PosMarket
{
	public class PosMarketLib
	{
		/// <summary>
		/// The colons are escaped so they stay literal under any culture's time separator. DifTime
		/// parses with this same pattern, so its inputs must come from NetTime, SysTime or DtsTime.
		/// </summary>
		private const string Format = @"yyyy-MM-dd HH\:mm\:ss";

		/// <summary>
		/// Backslashes are doubled before quotes are escaped; the other order would double the
		/// backslash just added before each quote. Example: a"b becomes "a\"b". Only these two
		/// characters are escaped.
		/// </summary>
		public static string QuoteDouble(string xcText)
		{
			return "\"" + xcText.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
		}

		/// <summary>
		/// xcMore is appended raw, so it must start with a comma and be valid JSON itself.
		/// </summary>
		private static string Json(bool xlSuccess, string xcDescription, string xcMore = "")
		{
			return "{\"Success\": " + (xlSuccess ? "true" : "false") + ", \"Description\": " + QuoteDouble(xcDescription) + xcMore + "}";
		}

		/// <summary>
		/// Mode "V" adds a client certificate: a PFX file opened with the password, or else the
		/// first current-user certificate whose subject contains xcCertName. First throws when no
		/// subject matches. A non-null body makes the request a POST; otherwise it stays a GET. Ok
		/// is true only for status 200.
		/// </summary>
		private static (bool Ok, string Status, string Body) Send(string xcPfr, string xcUrl, string xcReqId, string xcBody, string xcCertType, string xcCertName, string xcCertPass)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(xcUrl);
			request.ContentType = "application/json";
			if (xcPfr == "V")
			{
				request.ClientCertificates.Add(xcCertType == "PFX" ? new X509Certificate2(xcCertName, xcCertPass) : Certs().First(c => c.Subject.Contains(xcCertName)));
			}
			if (xcReqId != null)
			{
				request.Headers.Add("RequestId", xcReqId);
			}
			if (xcBody != null)
			{
				request.Method = "POST";
				using (StreamWriter writer = new StreamWriter(request.GetRequestStream()))
				{
					writer.Write(xcBody);
				}
			}
			HttpWebResponse response;
			try
			{
				response = (HttpWebResponse)request.GetResponse();
			}
			catch (WebException ex) when (ex.Response != null)
			{
				response = (HttpWebResponse)ex.Response;
			}
			using (StreamReader reader = new StreamReader(response.GetResponseStream()))
			{
				return (response.StatusCode == HttpStatusCode.OK, response.StatusDescription, reader.ReadToEnd());
			}
		}

		private static string Answer((bool Ok, string Status, string Body) xoAnswer)
		{
			// An empty body becomes the literal null so the envelope stays valid JSON.
			string body = xoAnswer.Body == "" ? "null" : xoAnswer.Body;
			// The body goes to Message on success and to ErrObj on failure. The other field is
			// null.
			string json = Json(xoAnswer.Ok, xoAnswer.Status, ", \"Message\": " + (xoAnswer.Ok ? body : "null") + ", \"ErrObj\": " + (xoAnswer.Ok ? "null" : body));
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(json));
		}

		public static string Pfr_Fiskal(string xcPfr, string xcUrl, string xcReqId, string xcInvoice, string xcCertType, string xcCertName, string xcCertPass)
		{
			// xcReqId is sent as the RequestId header with the invoice JSON. Pfr_Racun can later
			// fetch the result by the same id.
			return Answer(Send(xcPfr, xcUrl + "/api/v3/invoices", xcReqId, xcInvoice, xcCertType, xcCertName, xcCertPass));
		}

		public static string Pfr_Racun(string xcPfr, string xcUrl, string xcReqId, string xcCertType, string xcCertName, string xcCertPass)
		{
			return Answer(Send(xcPfr, xcUrl + "/api/v3/invoices/request/" + xcReqId, null, null, xcCertType, xcCertName, xcCertPass));
		}

		public static string Pfr_Status(string xcPfr, string xcUrl, string xcCertType, string xcCertName, string xcCertPass)
		{
			return Answer(Send(xcPfr, xcUrl + "/api/v3/status", null, null, xcCertType, xcCertName, xcCertPass));
		}

		public static string Pfr_Okruzenje(string xcPfr, string xcUrl, string xcCertType, string xcCertName, string xcCertPass)
		{
			return Answer(Send(xcPfr, xcUrl + "/api/v3/environment-parameters", null, null, xcCertType, xcCertName, xcCertPass));
		}

		public static string Pfr_Veza(string xcPfr, string xcUrl, string xcCertType, string xcCertName, string xcCertPass)
		{
			var answer = Send(xcPfr, xcUrl + "/api/v3/attention", null, null, xcCertType, xcCertName, xcCertPass);
			// Only the status counts here, so the reply is a plain JSON envelope without base64.
			return Json(answer.Ok, answer.Status);
		}

		public static string Pfr_Pin(string xcPfr, string xcUrl, string xcCertPass)
		{
			// The password is posted as a JSON string. The processor's reply code may come back
			// quoted, so whitespace and quotes are trimmed before comparing.
			string code = Send(xcPfr, xcUrl + "/api/v3/pin", null, QuoteDouble(xcCertPass), null, null, null).Body.Trim().Trim('"');
			// Only code 0100 counts as success. The code is also returned as ErrCode, next to its
			// text from Greska.
			return Json(code == "0100", Greska(code), ", \"ErrCode\": " + QuoteDouble(code));
		}

		public static bool PibCheck(string xcPib)
		{
			// Anything other than exactly nine ASCII digits, including null, is rejected before
			// the checksum.
			if (xcPib?.Length != 9 || xcPib.Any(c => c < '0' || c > '9'))
			{
				return false;
			}
			// Worked example for 100002887: after the eight digits p is 4, and (11 - 4) % 10 = 7
			// equals the last digit, so the PIB is valid.
			int p = 10;
			for (int i = 0; i < 8; i++)
			{
				int s = (xcPib[i] - '0' + p) % 10;
				// A zero sum is treated as 10 so the doubled value modulo 11 never collapses to
				// zero.
				p = (s == 0 ? 10 : s) * 2 % 11;
			}
			return (11 - p) % 10 == xcPib[8] - '0';
		}

		public static string ConvToLatin(string xcString)
		{
			// Each position matches the same position in the Cyrillic string below, so both lists
			// must stay in the same order with 30 entries each.
			string[] latin = "A B V G D Đ E Ž Z I J K L Lj M N Nj O P R S T Ć U F H C Č Dž Š".Split(' ');
			StringBuilder result = new StringBuilder();
			foreach (char c in xcString)
			{
				int i = "АБВГДЂЕЖЗИЈКЛЉМНЊОПРСТЋУФХЦЧЏШ".IndexOf(char.ToUpperInvariant(c));
				// Characters not in the table pass through unchanged. A capital digraph letter
				// keeps title case, so Љ gives Lj and љ gives lj.
				result.Append(i < 0 ? c.ToString() : char.IsLower(c) ? latin[i].ToLowerInvariant() : latin[i]);
			}
			return result.ToString();
		}

		public static string Greska(string xcCode)
		{
			foreach (string item in ("0000 Sve u redu|0100 PIN ispravan|0210 Internet dostupan|0220 Internet nedostupan|1100 Memorija 90% puna|1300 Nema bezbednosnog elementa"
				+ "|1400 Potrebna revizija|1500 Potreban PIN|1999 Nedefinisano upozorenje|2100 PIN nije ispravan|2110 Kartica zaključana|2210 Bezbednosni element zaključan"
				+ "|2220 Greška veze sa bezbednosnim elementom|2230 Neusklađen protokol|2310 Nevažeće poreske oznake|2400 PFR nije konfigurisan|2800 Obavezno polje"
				+ "|2801 Predugo polje|2802 Prekratko polje|2803 Pogrešna dužina|2804 Van opsega|2805 Pogrešna vrednost|2806 Pogrešan format|2807 Prekratka lista"
				+ "|2808 Preduga lista|2809 Bezbednosni element istekao").Split('|'))
			{
				// The trailing space makes a match need the whole four-digit code. Substring(5)
				// then skips the code and the space.
				if (item.StartsWith(xcCode + " "))
				{
					return item.Substring(5);
				}
			}
			return "Nepoznat kod: " + xcCode;
		}

		public static string UuidV4()
		{
			// NewGuid gives a random version 4 GUID in lowercase hyphenated form. Index 14 holds
			// the version digit 4.
			return Guid.NewGuid().ToString();
		}

		public static string HidApp(string xcApp, string xcPib)
		{
			throw new NotSupportedException();
		}

		public static string Hid(string xcPib)
		{
			throw new NotSupportedException();
		}

		public static string TokenGenerate(string xcApp, string xcFirma, string xcHid)
		{
			throw new NotSupportedException();
		}

		public static string TokenCheck(string xcHid, string xcCode, int xnSpan)
		{
			throw new NotSupportedException();
		}

		public static string UrlInfo(string xcUrl)
		{
			Uri uri = new Uri(xcUrl);
			return uri.Scheme + "\r\n" + uri.Host + "\r\n" + uri.Port + "\r\n" + uri.PathAndQuery;
		}

		public static string UrlUnEscape(string xcUrl)
		{
			return Uri.UnescapeDataString(xcUrl);
		}

		public static string NetTime(string xcServer)
		{
			byte[] data = new byte[48];
			// 0x1B sets NTP version 3 in client mode in the first byte of the 48-byte request.
			data[0] = 0x1B;
			UdpClient client = new UdpClient(xcServer ?? "pool.ntp.org", 123);
			client.Send(data, 48);
			IPEndPoint server = null;
			data = client.Receive(ref server);
			client.Close();
			// Bytes 40 to 43 are the big-endian whole seconds of the transmit timestamp, counted
			// from 1900 UTC. The fraction is dropped, so the result has one-second resolution.
			uint seconds = (uint)IPAddress.NetworkToHostOrder(BitConverter.ToInt32(data, 40));
			return new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(seconds).ToLocalTime().ToString(Format);
		}

		public static string SysTime()
		{
			return DateTime.Now.ToString(Format);
		}

		public static string DtsTime(string xcDT)
		{
			// The offset in the input is respected. 11:00+01:00 is 10:00 UTC, which is then shown
			// in local time.
			return DateTimeOffset.Parse(xcDT).LocalDateTime.ToString(Format);
		}

		public static string DifTime(string xcNtp, string xcSys, int xnMin)
		{
			// The difference is NTP minus system time, so a positive value means the local clock
			// is behind.
			double seconds = (DateTime.ParseExact(xcNtp, Format, null) - DateTime.ParseExact(xcSys, Format, null)).TotalSeconds;
			// Example: 10:02:00 against 10:00:00 with xnMin 1 gives 120 seconds, which is over 60,
			// so Success is false and Description is "120".
			return Json(Math.Abs(seconds) <= xnMin * 60, seconds.ToString());
		}

		public static string GetNetInfo()
		{
			// Gives one line per interface: name, hardware address as bare hex, operational
			// status, then all unicast addresses separated by spaces.
			return string.Join("\r\n", NetworkInterface.GetAllNetworkInterfaces().Select(n => n.Name + " " + n.GetPhysicalAddress() + " " + n.OperationalStatus + " " + string.Join(" ", n.GetIPProperties().UnicastAddresses.Select(a => a.Address))));
		}

		public static string GetNetPing(string xcHost)
		{
			PingReply reply = new Ping().Send(xcHost);
			return Json(reply.Status == IPStatus.Success, reply.Status + " " + reply.RoundtripTime + " ms");
		}

		public static string QrString(string xcString, string xcFormat, string xcModule)
		{
			if (string.IsNullOrEmpty(xcString))
			{
				return "";
			}
			MemoryStream stream = new MemoryStream();
			// The format name is looked up as a static ImageFormat property, such as Png or Gif. A
			// name with no matching property makes the lookup fail. xcModule is the pixel size of
			// one module and defaults to 4.
			new QRCode(new QRCodeGenerator().CreateQrCode(xcString, QRCodeGenerator.ECCLevel.M)).GetGraphic(int.Parse(xcModule ?? "4")).Save(stream, (ImageFormat)typeof(ImageFormat).GetProperty(xcFormat ?? "Png").GetValue(null));
			return Convert.ToBase64String(stream.ToArray());
		}

		public static bool QrFile(string xcString, string xcPath, string xcFile, string xcFormat, string xcModule)
		{
			string image = QrString(xcString, xcFormat, xcModule);
			// An empty string from QrString means there was no input, so no file is written and
			// the method returns false.
			if (image != "")
			{
				File.WriteAllBytes(Path.Combine(xcPath, xcFile), Convert.FromBase64String(image));
			}
			return image != "";
		}

		public static void PosSlip(string xcPrinter, string xcFont, int xnSirina, string xcBlk1, string xcBlk2, string xcQrc)
		{
			Font font = (Font)new FontConverter().ConvertFromString(xcFont);
			// The width in millimetres becomes hundredths of an inch, the default print page unit.
			// For example, 80 mm is about 315 units.
			float width = xnSirina / 0.254f;
			Image image = xcQrc == "" ? null : Image.FromStream(new MemoryStream(Convert.FromBase64String(xcQrc)));
			PrintDocument document = new PrintDocument();
			document.PrinterSettings.PrinterName = xcPrinter;
			document.PrintPage += (sender, e) =>
			{
				Graphics g = e.Graphics;
				// The first block's wrapped height sets where the QR image starts. The second
				// block follows below the image, or below the first block when there is no image.
				float y = g.MeasureString(xcBlk1, font, (int)width).Height;
				g.DrawString(xcBlk1, font, Brushes.Black, new RectangleF(0, 0, width, y));
				if (image != null)
				{
					// The image is centred horizontally using its pixel size as page units.
					g.DrawImage(image, (width - image.Width) / 2, y, image.Width, image.Height);
					y += image.Height;
				}
				g.DrawString(xcBlk2, font, Brushes.Black, new RectangleF(0, y, width, 9999));
			};
			document.Print();
		}

		public static void PosText(string xcPrinter, string xcFont, int xnSirina, string xcText)
		{
			// Prints the text as the first block, with no second block and no QR image.
			PosSlip(xcPrinter, xcFont, xnSirina, xcText, "", "");
		}

		public static string PosStatus(string xcPrinter)
		{
			// The printer name must exactly match an installed printer name.
			bool ok = PrinterSettings.InstalledPrinters.Cast<string>().Contains(xcPrinter);
			return Json(ok, xcPrinter + (ok ? " je instaliran" : " nije instaliran"));
		}

		private static X509Certificate2[] Certs()
		{
			// Opens the current user's personal store read-only. Certificate lookups in Send and
			// CertInfo use this store.
			X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
			store.Open(OpenFlags.ReadOnly);
			return store.Certificates.Cast<X509Certificate2>().ToArray();
		}

		public static string CertList()
		{
			return string.Join("\r\n", Certs().Select(c => c.Subject));
		}

		public static string CertInfo(string xcName)
		{
			// The name is matched as a substring of the subject. The first match wins, and ""
			// means none was found.
			X509Certificate2 cert = Certs().FirstOrDefault(c => c.Subject.Contains(xcName));
			return cert == null ? "" : cert.ToString(true);
		}

		public static string GetProc(string xcProcess)
		{
			// The process name is given without its extension.
			return Process.GetProcessesByName(xcProcess).Length.ToString();
		}

		public static string GetPostgreInfo()
		{
			RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\PostgreSQL\Installations");
			// Each value becomes a line "subkey;name=value". Returns "" when the installations key
			// is missing.
			return key == null ? "" : string.Join("\r\n", from i in key.GetSubKeyNames() let sub = key.OpenSubKey(i) from n in sub.GetValueNames() select i + ";" + n + "=" + sub.GetValue(n));
		}

		public static string StopService(string xcServiceName, int xnMinute)
		{
			ServiceController service = new ServiceController(xcServiceName);
			service.Stop();
			// WaitForStatus throws if the service is not stopped within xnMinute minutes.
			// Otherwise the final status name is returned.
			service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMinutes(xnMinute));
			return service.Status.ToString();
		}

		public static string StartService(string xcServiceName, int xnMinute)
		{
			ServiceController service = new ServiceController(xcServiceName);
			service.Start();
			// Same as StopService, but waits for Running.
			service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMinutes(xnMinute));
			return service.Status.ToString();
		}

		public static string ReaderList()
		{
			throw new NotSupportedException();
		}

		public static string SmartCardTip()
		{
			throw new NotSupportedException();
		}

		public static string SmartCardInfo()
		{
			throw new NotSupportedException();
		}

		public static string SmartCardPin(string xcReader, string xcPin)
		{
			throw new NotSupportedException();
		}

		public static string SmartCardExport(string xcReader, string xcFile)
		{
			throw new NotSupportedException();
		}

		public static class NativeMethods
		{
			[DllImport("user32.dll")]
			public static extern IntPtr SendMessage(IntPtr xnHwnd, uint xnMsg, int xnWParam, int[] xnLParam);
		}
	}
}
