// Stand-in for the declaration center, a server that can't be had: HTTP send and receive, the SOAP
// service (Send, Receive), SMTP and POP3, module upgrades, and a licence answer that always refuses.
// Usage: Center <dataDir> <httpPort> <smtpPort> <pop3Port>; it listens on 127.0.0.1 only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;
using MimeKit;

public class Center
{
	private string strDataDir;
	private Dictionary<string, List<byte[]>> queues = new Dictionary<string, List<byte[]>>();
	private HttpListener http = new HttpListener();

	public static void Main(string[] args)
	{
		new Center(args[0]).start(int.Parse(args[1]), int.Parse(args[2]), int.Parse(args[3]));
		Console.WriteLine("center listening on 127.0.0.1: http " + args[1] + ", smtp " + args[2] + ", pop3 " + args[3]);
		Thread.Sleep(Timeout.Infinite);
	}

	public Center(string strDataDir)
	{
		this.strDataDir = strDataDir;
		Directory.CreateDirectory(Path.Combine(strDataDir, "in"));
	}

	static void run(ThreadStart work)
	{
		new Thread(work) { IsBackground = true }.Start();
	}

	public void start(int nHttpPort, int nSmtpPort, int nPop3Port)
	{
		http.Prefixes.Add("http://127.0.0.1:" + nHttpPort + "/");
		http.Start();
		run(delegate() { while (true) { HttpListenerContext context = http.GetContext(); run(delegate() { serveHttp(context); }); } });
		listen(nSmtpPort, serveSmtp);
		listen(nPop3Port, servePop3);
	}

	static void listen(int nPort, Action<TextReader, TextWriter> serve)
	{
		TcpListener listener = new TcpListener(IPAddress.Loopback, nPort);
		listener.Start();
		run(delegate()
		{
			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				run(delegate()
				{
					using (client)
					{
						Encoding latin1 = Encoding.GetEncoding(28591);
						NetworkStream stream = client.GetStream();
						serve(new StreamReader(stream, latin1), new StreamWriter(stream, latin1) { NewLine = "\r\n", AutoFlush = true });
					}
				});
			}
		});
	}

	/// <summary>The user's queue; a user's first fetch also queues each file in notices as a notice.</summary>
	List<byte[]> queue(string strUser)
	{
		List<byte[]> list;
		if (queues.TryGetValue(strUser, out list)) return list;
		queues[strUser] = list = new List<byte[]>();
		string strNotices = Path.Combine(strDataDir, "notices");
		if (!Directory.Exists(strNotices)) return list;
		string[] files = Directory.GetFiles(strNotices);
		Array.Sort(files, StringComparer.Ordinal);
		foreach (string strFile in files)
			list.Add(message("公告", strUser, Path.GetFileName(strFile), File.ReadAllBytes(strFile)));
		return list;
	}

	static byte[] message(string strSubject, string strReceiver, string strFileName, byte[] content)
	{
		MimeMessage msg = new MimeMessage();
		msg.Subject = strSubject;
		msg.Headers.Add("X-Sender", "CENTER");
		msg.Headers.Add("X-Receiver", strReceiver);
		msg.Headers.Add("X-MessageID", Guid.NewGuid().ToString("N"));
		BodyBuilder body = new BodyBuilder();
		body.Attachments.Add(strFileName, content);
		msg.Body = body.ToMessageBody();
		MemoryStream stream = new MemoryStream();
		msg.WriteTo(stream);
		return stream.ToArray();
	}

	/// <summary>Stores a declaration in dataDir/in and queues its receipt for its X-SenderUID.</summary>
	void declare(byte[] data)
	{
		MimeMessage msg = MimeMessage.Load(new MemoryStream(data));
		File.WriteAllBytes(Path.Combine(strDataDir, "in", Guid.NewGuid().ToString("N") + ".eml"), data);
		string strFileName = "", strSize = "0";
		foreach (MimePart part in msg.Attachments)
		{
			MemoryStream content = new MemoryStream();
			part.Content.DecodeTo(content);
			strFileName = part.FileName;
			strSize = content.Length.ToString();
		}
		string strReceipt = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<Receipt><MessageID>" + SecurityElement.Escape(msg.Headers["X-MessageID"])
			+ "</MessageID><FileName>" + SecurityElement.Escape(strFileName) + "</FileName><FileSize>" + strSize
			+ "</FileSize><RecvTime>" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "</RecvTime></Receipt>\r\n";
		lock (queues) queue(msg.Headers["X-SenderUID"] ?? "").Add(message("回执", msg.Headers["X-Sender"] ?? "", "receipt.xml", Encoding.UTF8.GetBytes(strReceipt)));
	}

	/// <summary>Takes the first message from the user's queue, null when none is left.</summary>
	byte[] fetch(string strUser)
	{
		lock (queues)
		{
			List<byte[]> list = queue(strUser ?? "");
			if (list.Count == 0) return null;
			byte[] data = list[0];
			list.RemoveAt(0);
			return data;
		}
	}

	void serveHttp(HttpListenerContext context)
	{
		HttpListenerRequest request = context.Request;
		HttpListenerResponse response = context.Response;
		byte[] body = null;
		try
		{
			MemoryStream input = new MemoryStream();
			request.InputStream.CopyTo(input);
			string strPath = request.Url.AbsolutePath;
			if (strPath == "/send") declare(input.ToArray());
			else if (strPath == "/receive") body = fetch(request.QueryString["user"]);
			else if (strPath == "/service") body = soap(input.ToArray(), response);
			else if (strPath == "/upgrade") body = upgrade(request.QueryString["module"], request.QueryString["version"], response);
			else response.StatusCode = strPath == "/license" ? 403 : 404;
			if (body == null && response.StatusCode == 200 && strPath != "/send") response.StatusCode = 204;
		}
		catch (Exception e)
		{
			response.StatusCode = 500;
			body = Encoding.UTF8.GetBytes(e.Message);
		}
		if (body != null) response.OutputStream.Write(body, 0, body.Length);
		response.Close();
	}

	/// <summary>The SOAP service: Send(strMessage) declares, Receive(strUser) fetches ("" when none is left).</summary>
	byte[] soap(byte[] data, HttpListenerResponse response)
	{
		XmlDocument doc = new XmlDocument();
		doc.Load(new MemoryStream(data));
		XmlElement call = (XmlElement) doc.GetElementsByTagName("Body", "http://schemas.xmlsoap.org/soap/envelope/")[0].FirstChild;
		string strResult = "";
		if (call.LocalName == "Send") declare(Encoding.UTF8.GetBytes(call.InnerText));
		else
		{
			byte[] msg = fetch(call.InnerText);
			if (msg != null) strResult = Encoding.UTF8.GetString(msg);
		}
		response.ContentType = "text/xml; charset=utf-8";
		return Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><"
			+ call.LocalName + "Response xmlns=\"http://telberix/center\"><" + call.LocalName + "Result>" + SecurityElement.Escape(strResult) + "</"
			+ call.LocalName + "Result></" + call.LocalName + "Response></soap:Body></soap:Envelope>");
	}

	static Version version(string strVersion)
	{
		return new Version(strVersion.Contains(".") ? strVersion : strVersion + ".0");
	}

	/// <summary>The newest modules/ID_VERSION.dll above the given version, its version in X-Version; null when none is newer.</summary>
	byte[] upgrade(string strModule, string strVersion, HttpListenerResponse response)
	{
		string strDir = Path.Combine(strDataDir, "modules"), strBest = null;
		if (Directory.Exists(strDir))
		{
			foreach (string strFile in Directory.GetFiles(strDir, strModule + "_*.dll"))
			{
				string strFound = Path.GetFileNameWithoutExtension(strFile).Substring(strModule.Length + 1);
				if (version(strFound) > version(strBest ?? strVersion)) strBest = strFound;
			}
		}
		if (strBest == null) return null;
		response.Headers["X-Version"] = strBest;
		return File.ReadAllBytes(Path.Combine(strDir, strModule + "_" + strBest + ".dll"));
	}

	void serveSmtp(TextReader reader, TextWriter writer)
	{
		writer.WriteLine("220 center");
		for (string strLine; (strLine = reader.ReadLine()) != null; )
		{
			string strCommand = strLine.ToUpper();
			if (strCommand.StartsWith("QUIT")) { writer.WriteLine("221 bye"); return; }
			// Every command but QUIT and DATA, EHLO, MAIL and RCPT included, gets a bare "250 ok"
			// with no checks on order or addresses. A standard SMTP server instead rejects
			// commands sent out of order.
			if (!strCommand.StartsWith("DATA")) { writer.WriteLine("250 ok"); continue; }
			writer.WriteLine("354 end with .");
			StringBuilder data = new StringBuilder();
			while ((strLine = reader.ReadLine()) != ".") data.Append(strLine.StartsWith(".") ? strLine.Substring(1) : strLine).Append("\r\n");
			declare(Encoding.GetEncoding(28591).GetBytes(data.ToString()));
			writer.WriteLine("250 queued");
		}
	}

	/// <summary>POP3 with any USER and PASS (a sign-in stand-in); DELE takes the message from the user's queue.</summary>
	void servePop3(TextReader reader, TextWriter writer)
	{
		writer.WriteLine("+OK center");
		string strUser = "";
		List<byte[]> box = new List<byte[]>();
		for (string strLine; (strLine = reader.ReadLine()) != null; )
		{
			string[] words = strLine.Split(' ');
			string strCommand = words[0].ToUpper();
			int n;
			byte[] msg = words.Length > 1 && int.TryParse(words[1], out n) && n >= 1 && n <= box.Count ? box[n - 1] : null;
			// Unlike a standard POP3 server, DELE here removes the message from the shared queue
			// at once rather than at QUIT. The session keeps its copied list, so message numbers
			// and STAT stay unchanged. LIST, which standard servers must answer, gets -ERR.
			if (strCommand == "USER") strUser = words.Length > 1 ? words[1] : "";
			else if (strCommand == "PASS") lock (queues) box = new List<byte[]>(queue(strUser));
			else if (strCommand == "STAT") { writer.WriteLine("+OK " + box.Count + " " + box.ConvertAll(m => m.Length).Sum()); continue; }
			else if (strCommand == "RETR" && msg != null)
			{
				writer.WriteLine("+OK");
				foreach (string strText in Encoding.GetEncoding(28591).GetString(msg).TrimEnd('\r', '\n').Replace("\r\n", "\n").Split('\n'))
					writer.WriteLine(strText.StartsWith(".") ? "." + strText : strText);
				writer.WriteLine(".");
				continue;
			}
			else if (strCommand == "DELE" && msg != null) lock (queues) queue(strUser).Remove(msg);
			else if (strCommand == "QUIT") { writer.WriteLine("+OK bye"); return; }
			else if (strCommand != "NOOP") { writer.WriteLine("-ERR"); continue; }
			writer.WriteLine("+OK");
		}
	}
}
