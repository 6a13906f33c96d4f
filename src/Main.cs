/*
 * Each public static method forwards its arguments to the matching PosMarketLib method and returns
 * that result unchanged. The Pfr_ methods also catch any exception and turn it into a JSON error
 * object with Success false and the exception message as Description. Pfr_Fiskal, Pfr_Racun,
 * Pfr_Status and Pfr_Okruzenje return that error object Base64-encoded from UTF-8, while Pfr_Pin
 * and Pfr_Veza return it as plain text. Every other method has no try/catch, so its exceptions
 * reach the caller. The class has no fields and keeps nothing between calls.
 */
using System;
using System.Net.NetworkInformation;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PosMarket
{
	public class Main
	{
		/// <summary>
		/// On any exception the reply is Base64 of {"Success": false, "Description":
		/// &lt;message&gt;, "Message": null, "ErrObj": null}, so the caller must decode it before
		/// parsing. What the success path returns is decided by PosMarketLib.Pfr_Fiskal.
		/// </summary>
		public static string Pfr_Fiskal(string xcPfr, string xcUrl, string xcReqId, string xcInvoice, string xcCertType, string xcCertName, string xcCertPass)
		{
			string result;
			try
			{
				result = PosMarketLib.Pfr_Fiskal(xcPfr, xcUrl, xcReqId, xcInvoice, xcCertType, xcCertName, xcCertPass);
			}
			catch (Exception ex)
			{
				// The JSON is built by concatenation, and QuoteDouble wraps each key and the
				// message, so the key order and separators here set the text the caller parses.
				result = "{";
				result = result + PosMarketLib.QuoteDouble("Success") + ": false, ";
				result = result + PosMarketLib.QuoteDouble("Description") + ": " + PosMarketLib.QuoteDouble(ex.Message) + ", ";
				result = result + PosMarketLib.QuoteDouble("Message") + ": null, ";
				result = result + PosMarketLib.QuoteDouble("ErrObj") + ": null";
				result += "}";
				// Encoding runs only after the closing brace is added, so the whole object, braces
				// included, is encoded.
				result = Convert.ToBase64String(Encoding.UTF8.GetBytes(result));
			}
			return result;
		}

		/// <summary>
		/// The error reply uses an ErrCode key in place of Message and ErrObj, and it is returned
		/// as plain JSON text with no Base64 step.
		/// </summary>
		public static string Pfr_Pin(string xcPfr, string xcUrl, string xcCertPass)
		{
			string result;
			try
			{
				result = PosMarketLib.Pfr_Pin(xcPfr, xcUrl, xcCertPass);
			}
			catch (Exception ex)
			{
				result = "{";
				result = result + PosMarketLib.QuoteDouble("Success") + ": false, ";
				result = result + PosMarketLib.QuoteDouble("Description") + ": " + PosMarketLib.QuoteDouble(ex.Message) + ", ";
				result = result + PosMarketLib.QuoteDouble("ErrCode") + ": null";
				result += "}";
			}
			return result;
		}

		/// <summary>
		/// Takes the same arguments as Pfr_Fiskal except the invoice, and builds the same four-key,
		/// Base64-encoded error reply.
		/// </summary>
		public static string Pfr_Racun(string xcPfr, string xcUrl, string xcReqId, string xcCertType, string xcCertName, string xcCertPass)
		{
			string result;
			try
			{
				result = PosMarketLib.Pfr_Racun(xcPfr, xcUrl, xcReqId, xcCertType, xcCertName, xcCertPass);
			}
			catch (Exception ex)
			{
				result = "{";
				result = result + PosMarketLib.QuoteDouble("Success") + ": false, ";
				result = result + PosMarketLib.QuoteDouble("Description") + ": " + PosMarketLib.QuoteDouble(ex.Message) + ", ";
				result = result + PosMarketLib.QuoteDouble("Message") + ": null, ";
				result = result + PosMarketLib.QuoteDouble("ErrObj") + ": null";
				result += "}";
				result = Convert.ToBase64String(Encoding.UTF8.GetBytes(result));
			}
			return result;
		}

		/// <summary>
		/// The error reply has only Success and Description and is not Base64-encoded.
		/// </summary>
		public static string Pfr_Veza(string xcPfr, string xcUrl, string xcCertType, string xcCertName, string xcCertPass)
		{
			string result;
			try
			{
				result = PosMarketLib.Pfr_Veza(xcPfr, xcUrl, xcCertType, xcCertName, xcCertPass);
			}
			catch (Exception ex)
			{
				result = "{";
				result = result + PosMarketLib.QuoteDouble("Success") + ": false, ";
				// No separator follows Description because it is the last key; a trailing ", "
				// here would make the object invalid JSON.
				result = result + PosMarketLib.QuoteDouble("Description") + ": " + PosMarketLib.QuoteDouble(ex.Message);
				result += "}";
			}
			return result;
		}

		/// <summary>
		/// Its error handling matches Pfr_Fiskal: four keys, then UTF-8 bytes encoded as Base64.
		/// </summary>
		public static string Pfr_Status(string xcPfr, string xcUrl, string xcCertType, string xcCertName, string xcCertPass)
		{
			string result;
			try
			{
				result = PosMarketLib.Pfr_Status(xcPfr, xcUrl, xcCertType, xcCertName, xcCertPass);
			}
			catch (Exception ex)
			{
				result = "{";
				result = result + PosMarketLib.QuoteDouble("Success") + ": false, ";
				result = result + PosMarketLib.QuoteDouble("Description") + ": " + PosMarketLib.QuoteDouble(ex.Message) + ", ";
				result = result + PosMarketLib.QuoteDouble("Message") + ": null, ";
				result = result + PosMarketLib.QuoteDouble("ErrObj") + ": null";
				result += "}";
				result = Convert.ToBase64String(Encoding.UTF8.GetBytes(result));
			}
			return result;
		}

		/// <summary>
		/// Its error handling also matches Pfr_Fiskal, so a caller can decode and parse all four
		/// encoded Pfr_ replies the same way.
		/// </summary>
		public static string Pfr_Okruzenje(string xcPfr, string xcUrl, string xcCertType, string xcCertName, string xcCertPass)
		{
			string result;
			try
			{
				result = PosMarketLib.Pfr_Okruzenje(xcPfr, xcUrl, xcCertType, xcCertName, xcCertPass);
			}
			catch (Exception ex)
			{
				result = "{";
				result = result + PosMarketLib.QuoteDouble("Success") + ": false, ";
				result = result + PosMarketLib.QuoteDouble("Description") + ": " + PosMarketLib.QuoteDouble(ex.Message) + ", ";
				result = result + PosMarketLib.QuoteDouble("Message") + ": null, ";
				result = result + PosMarketLib.QuoteDouble("ErrObj") + ": null";
				result += "}";
				result = Convert.ToBase64String(Encoding.UTF8.GetBytes(result));
			}
			return result;
		}

		/// <summary>
		/// From here on the methods only forward the call, so any exception from PosMarketLib
		/// reaches the caller.
		/// </summary>
		public static string Reader_List()
		{
			return PosMarketLib.ReaderList();
		}

		public static string Cert_List()
		{
			return PosMarketLib.CertList();
		}

		public static string Cert_Info(string xcName)
		{
			return PosMarketLib.CertInfo(xcName);
		}

		public static string GetProc(string xcProcess)
		{
			return PosMarketLib.GetProc(xcProcess);
		}

		public static string GetPostgreInfo()
		{
			return PosMarketLib.GetPostgreInfo();
		}

		public static string StopService(string xcServiceName, int xnMinute)
		{
			return PosMarketLib.StopService(xcServiceName, xnMinute);
		}

		public static string StartService(string xcServiceName, int xnMinute)
		{
			return PosMarketLib.StartService(xcServiceName, xnMinute);
		}

		/// <summary>
		/// Sends message 203 (EM_SETTABSTOPS) with a count of 1, so the single value sets the
		/// spacing for every tab stop. Tab stops are measured in dialog units, four to an average
		/// character width, so xnWidth = 8 gives 32 units, a tab every eight characters.
		/// </summary>
		public static void SetTabStopWidth(int xnHwnd, int xnWidth)
		{
			PosMarketLib.NativeMethods.SendMessage(new IntPtr(xnHwnd), 203U, 1, new int[]
			{
				xnWidth * 4
			});
		}

		/// <summary>
		/// A caller may leave out an [Optional] string parameter, and the value passed is then
		/// null.
		/// </summary>
		public static string Hid([Optional] string xcPib)
		{
			return PosMarketLib.Hid(xcPib);
		}

		public static string HidApp([Optional] string xcApp, [Optional] string xcPib)
		{
			return PosMarketLib.HidApp(xcApp, xcPib);
		}

		/// <summary>
		/// The bool result becomes 1 or 0 for callers that need an integer.
		/// </summary>
		public static int PibCheck([Optional] string xcPib)
		{
			return PosMarketLib.PibCheck(xcPib) ? 1 : 0;
		}

		public static string ConvToLatin(string xcString)
		{
			return PosMarketLib.ConvToLatin(xcString);
		}

		public static string Greska(string xcCode)
		{
			return PosMarketLib.Greska(xcCode);
		}

		public static string UuidV4()
		{
			return PosMarketLib.UuidV4();
		}

		public static string TokenGenerate(string xcApp, string xcFirma, string xcHid)
		{
			return PosMarketLib.TokenGenerate(xcApp, xcFirma, xcHid);
		}

		public static string TokenCheck(string xcHid, string xcCode, int xnSpan)
		{
			return PosMarketLib.TokenCheck(xcHid, xcCode, xnSpan);
		}

		public static string Qr_String([Optional] string xcString, [Optional] string xcFormat, [Optional] string xcModule)
		{
			return PosMarketLib.QrString(xcString, xcFormat, xcModule);
		}

		/// <summary>
		/// Returns the bool from PosMarketLib.QrFile unchanged. Each of the five parameters may be
		/// left out.
		/// </summary>
		public static bool Qr_File([Optional] string xcString, [Optional] string xcPath, [Optional] string xcFile, [Optional] string xcFormat, [Optional] string xcModule)
		{
			return PosMarketLib.QrFile(xcString, xcPath, xcFile, xcFormat, xcModule);
		}

		public static string SmartCard_Tip()
		{
			return PosMarketLib.SmartCardTip();
		}

		public static string SmartCard_Pin(string xcReader, string xcPin)
		{
			return PosMarketLib.SmartCardPin(xcReader, xcPin);
		}

		public static string SmartCard_Info()
		{
			return PosMarketLib.SmartCardInfo();
		}

		public static string SmartCardExport(string xcReader, string xcFile)
		{
			return PosMarketLib.SmartCardExport(xcReader, xcFile);
		}

		public static string Url_Info(string xcUrl)
		{
			return PosMarketLib.UrlInfo(xcUrl);
		}

		public static string Url_UnEscape(string xcUrl)
		{
			return PosMarketLib.UrlUnEscape(xcUrl);
		}

		public static string NetTime([Optional] string xcServer)
		{
			return PosMarketLib.NetTime(xcServer);
		}

		public static string SysTime()
		{
			return PosMarketLib.SysTime();
		}

		public static string DtsTime(string xcDT)
		{
			return PosMarketLib.DtsTime(xcDT);
		}

		/// <summary>
		/// If xnMin is left out, 0 is passed.
		/// </summary>
		public static string DifTime(string xcNtp, string xcSys, [Optional] int xnMin)
		{
			return PosMarketLib.DifTime(xcNtp, xcSys, xnMin);
		}

		/// <summary>
		/// Returns nothing, so failures show up only as exceptions from PosMarketLib.PosSlip.
		/// </summary>
		public static void PosSlip(string xcPrinter, string xcFont, int xnSirina, string xcBlk1, string xcBlk2, string xcQrc)
		{
			PosMarketLib.PosSlip(xcPrinter, xcFont, xnSirina, xcBlk1, xcBlk2, xcQrc);
		}

		public static void PosText(string xcPrinter, string xcFont, int xnSirina, string xcText)
		{
			PosMarketLib.PosText(xcPrinter, xcFont, xnSirina, xcText);
		}

		public static string PosStatus(string xcPrinter)
		{
			return PosMarketLib.PosStatus(xcPrinter);
		}

		public static string GetNetInfo()
		{
			return PosMarketLib.GetNetInfo();
		}

		/// <summary>
		/// Like the other plain forwarders, it passes xcHost through unchanged and returns the text
		/// from PosMarketLib.GetNetPing.
		/// </summary>
		public static string GetNetPing(string xcHost)
		{
			return PosMarketLib.GetNetPing(xcHost);
		}
	}
}
