using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Microsoft.Win32;
using telberix;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One database, one center and the settings for all tests; the user's own settings come back at exit.
/// </summary>
public class TestBase
{
	protected static readonly string strDir = Path.Combine(Path.GetTempPath(), "security-tests-" + Guid.NewGuid().ToString("N"));
	protected static readonly List<string> closedDialogs = new List<string>();
	static int nHttpPort, nSmtpPort, nPop3Port;

	static int freePort()
	{
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int nPort = ((IPEndPoint) listener.LocalEndpoint).Port;
		listener.Stop();
		return nPort;
	}

	static TestBase()
	{
		RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\telberix");
		Dictionary<string, object> saved = key.GetValueNames().ToDictionary(n => n, n => key.GetValue(n));
		AppDomain.CurrentDomain.ProcessExit += delegate
		{
			Registry.CurrentUser.DeleteSubKeyTree("Software\\telberix", false);
			RegistryKey restored = Registry.CurrentUser.CreateSubKey("Software\\telberix");
			foreach (KeyValuePair<string, object> value in saved) restored.SetValue(value.Key, value.Value);
		};
		Directory.CreateDirectory(strDir + "/upgrade");
		File.Copy(GlobalParam.getCurrentDir() + "/upgrade/0001.sql", strDir + "/upgrade/0001.sql");
		Directory.CreateDirectory(strDir + "/center/notices");
		Directory.CreateDirectory(strDir + "/center/modules");
		new Center(strDir + "/center").start(nHttpPort = freePort(), nSmtpPort = freePort(), nPop3Port = freePort());
		setSettings("user");
		withDialogsClosed(delegate { Xunit.Assert.Equal(0, GlobalParam.openCommConn()); });
	}

	/// <summary>Points the settings at the test database and the center, for the given user.</summary>
	protected static void setSettings(string strUser)
	{
		RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\telberix");
		key.SetValue("Url", "Data Source=" + strDir + "/Cert.db");
		key.SetValue("DirName", strDir + "/upgrade");
		key.SetValue("ServerUrl", "http://127.0.0.1:" + nHttpPort + "/");
		key.SetValue("SmtpServer", "127.0.0.1:" + nSmtpPort);
		key.SetValue("Pop3Server", "127.0.0.1:" + nPop3Port);
		key.SetValue("UserID", strUser);
		key.SetValue("Password", "secret");
		key.SetValue("UUG_CTL", "0");
	}

	/// <summary>Runs the action while a timer closes each modal dialog and message box, noting its title and text.</summary>
	protected static void withDialogsClosed(Action action)
	{
		using (Timer timer = new Timer())
		{
			timer.Interval = 100;
			timer.Tick += delegate
			{
				foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal || f.GetType().Name == "MessageBoxForm").ToList())
				{
					closedDialogs.Add(form.Text + "|" + string.Join("", form.Controls.Find("txtInfo", true).Select(c => c.Text)));
					form.Close();
				}
			};
			timer.Start();
			action();
		}
	}

	/// <summary>Pumps the window messages until done() holds.</summary>
	protected static void waitFor(Func<bool> done)
	{
		for (int i = 0; i < 600 && !done(); i++)
		{
			Application.DoEvents();
			System.Threading.Thread.Sleep(50);
		}
		Xunit.Assert.True(done());
	}

	protected static T find<T>(Form form, string strName) where T : Control
	{
		return (T) form.Controls.Find(strName, true)[0];
	}

	/// <summary>Runs the SQL; a query gives the column v of its first row.</summary>
	protected static string query(string strSQL, params object[] values)
	{
		com.ms.wfc.data.Command cmd = new com.ms.wfc.data.Command();
		cmd.setActiveConnection(ClsDataBaseCert.getConn());
		cmd.setCommandText(strSQL);
		foreach (object value in values) cmd.addParameter(value);
		com.ms.wfc.data.Recordset rtst = cmd.execute();
		return rtst.getEOF() ? null : rtst.getString("v");
	}

	/// <summary>Empties CommInfo and adds one waiting record B1 whose file is decl.xml.</summary>
	protected static void addRecord()
	{
		File.WriteAllText(strDir + "/decl.xml", "<cert>CO</cert>");
		query("DELETE FROM CommInfo");
		query("INSERT INTO CommInfo (StatusFlag, BusinessID, SendContent, Subject, X_Sender, X_Receiver, X_SenderUID, X_Mailer) VALUES (0, ?, ?, ?, ?, ?, ?, ?)",
			"B1", strDir + "/decl.xml", "申报", "ENT01", "center@example.com", GlobalFunc.getSetting("telberix", "UserID", ""), "ent01@example.com");
	}
}
