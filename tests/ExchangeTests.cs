/*
 * Drives the exchange dialog and its two transports against the local center started by TestBase,
 * then checks the CommInfo rows, files, module table and closed dialogs that result. All tests
 * share one database, one registry key and the static closedDialogs list. Each test therefore
 * first resets what it reads: addRecord leaves exactly one waiting record B1, and closedDialogs is
 * cleared before it is indexed.
 */
using System.IO;
using System.Windows.Forms;
using telberix;
using Xunit;

public class ExchangeTests : TestBase
{
	/// <summary>
	/// Starts the exchange dialog as the program does and waits until its worker has finished; each run here ends
	/// on the error tab, as InitComm fails or the center refuses the licence.
	/// </summary>
	static DlgCommInfo runExchange()
	{
		DlgCommInfo dlg = new DlgCommInfo("交换", 1);
		dlg.Show();
		TabControl tabControl = find<TabControl>(dlg, "tabControl");
		// The tab turns to the error page before the worker ends, so the Java thread count is also
		// awaited; otherwise asserts could race the worker's last database writes.
		waitFor(() => tabControl.SelectedIndex == 1 && java.lang.Thread.activeCount() == 0);
		return dlg;
	}

	[Fact]
	public void Exchange_SendsRecord_StoresReceipt_UpgradesModules_ShowsNotice()
	{
		// setSettings rewrites every value, so the dialog reads this user ID with the test
		// center's addresses.
		setSettings("notice-user");
		addRecord();
		File.WriteAllText(strDir + "/center/notices/n1.txt", "周六停机维护");
		// Two packages for module20 are offered; the asserts below expect the 1.2 one to be
		// installed.
		File.WriteAllText(strDir + "/center/modules/module20_1.1.dll", "v1.1");
		File.WriteAllText(strDir + "/center/modules/module20_1.2.dll", "v1.2");
		string strErrFile = GlobalParam.getCurrentDir() + "/NTDownload/errtemp.xml";
		Directory.CreateDirectory(GlobalParam.getCurrentDir() + "/NTDownload");
		// The file's content does not matter here; it only has to exist, and it must be gone once
		// the upgrade has run.
		File.WriteAllText(strErrFile, "<err/>");
		// Cleared so that closedDialogs[0] is the first dialog this exchange closes.
		closedDialogs.Clear();
		withDialogsClosed(delegate
		{
			DlgCommInfo dlg = runExchange();
			// B1 moves from waiting (0) to sent (1); the stored receipt is the row with flag 2,
			// whose file names decl.xml.
			Assert.Equal("1", query("SELECT StatusFlag AS v FROM CommInfo WHERE BusinessID = 'B1'"));
			Assert.Contains("decl.xml", File.ReadAllText(query("SELECT SendContent AS v FROM CommInfo WHERE StatusFlag = 2")));
			// Tab 0 switches txtInfo from the error log to the task log.
			find<TabControl>(dlg, "tabControl").SelectedIndex = 0;
			Assert.Contains("收到1条回执信息", find<TextBox>(dlg, "txtInfo").Text);
			// errtemp.xml made the modules upgrade: module20 to its newest package, the others stay
			Assert.Contains("模块升级|module20：已升级到 1.2\r\nmodule21：已是最新版本 1.0", closedDialogs[0]);
			Assert.Equal("v1.2", File.ReadAllText(GlobalParam.getCurrentDir() + "/module20.dll"));
			Assert.Equal("1.2", query("SELECT ModuleVersion AS v FROM ModuleInfo WHERE ModuleID = 'module20'"));
			Assert.False(File.Exists(strErrFile));
			// A notice is pending; it is shown only when the dialog closes, which the asserts
			// after the delegate check.
			Assert.True(dlg.bPublicInfo);
			// the update ran once: Continue exchanges again without the upgrade and licence steps
			find<Button>(dlg, "btnContinue").PerformClick();
			// Waits for btnClose as well, since it is disabled while the worker runs.
			waitFor(() => java.lang.Thread.activeCount() == 0 && find<Button>(dlg, "btnClose").Enabled);
			Assert.Equal(0, find<TabControl>(dlg, "tabControl").SelectedIndex);
			Assert.DoesNotContain("共收到", find<TextBox>(dlg, "txtInfo").Text);
			find<Button>(dlg, "btnClose").PerformClick();
			waitFor(() => dlg.IsDisposed);
		});
		Assert.Contains("公告信息|", closedDialogs[closedDialogs.Count - 1]);
		Assert.Contains("周六停机维护", closedDialogs[closedDialogs.Count - 1]);
		// The module was installed into the program directory, outside strDir, so it is removed
		// here.
		File.Delete(GlobalParam.getCurrentDir() + "/module20.dll");
	}

	[Fact]
	public void Exchange_WithoutServerUrl_ShowsErrorAndKeepsRecordWaiting()
	{
		addRecord();
		// Only ServerUrl is removed; setSettings at the end restores it for the following tests.
		Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\telberix").DeleteValue("ServerUrl");
		using (DlgCommInfo dlg = runExchange())
		{
			Assert.Equal(1, find<TabControl>(dlg, "tabControl").SelectedIndex);
			Assert.Contains("没有设置ServerUrl", find<TextBox>(dlg, "txtInfo").Text);
			Assert.True(find<Button>(dlg, "btnClose").Enabled);
		}
		// After a failed start the record is not sent and keeps flag 0.
		Assert.Equal("0", query("SELECT StatusFlag AS v FROM CommInfo WHERE BusinessID = 'B1'"));
		setSettings("user");
	}

	[Theory]
	[InlineData("webservice")]
	[InlineData("mail")]
	public void Transport_SendsRecordAndStoresItsReceipt(string strKind)
	{
		setSettings(strKind + "-user");
		addRecord();
		using (DlgCommInfo dlg = new DlgCommInfo("交换", 1))
		{
			// The cast gives both branches of the conditional the common type CommInterface.
			CommInterface comm = strKind == "mail" ? (CommInterface) CommFactory.CreateCommSmtpPop3(dlg) : CommFactory.CreateWebServiceComm(dlg);
			Assert.Equal(0, comm.InitComm());
			Assert.Equal(0, comm.SendData());
			Assert.Equal(0, comm.ReceiveData());
			comm.ClearComm();
			// One receipt was received for the single record sent.
			Assert.Equal("1", comm.Get_strRspCount());
		}
		Assert.Equal("1", query("SELECT StatusFlag AS v FROM CommInfo WHERE BusinessID = 'B1'"));
		Assert.Contains("decl.xml", File.ReadAllText(query("SELECT SendContent AS v FROM CommInfo WHERE StatusFlag = 2")));
	}

	[Fact]
	public void License_IsRefused_AndTheLicenceFileStaysAsItWas()
	{
		File.WriteAllText(GlobalParam.strLicenseFile, "L1");
		// A non-zero result means the center refused the licence, and the existing file still
		// holds L1.
		Assert.NotEqual(0, DlgUpgradeProc.downloadLicense());
		GlobalParam.loadLicense();
		Assert.Equal("L1", GlobalParam.strLicense);
		// a downloaded licence only takes the place of a missing one
		File.Delete(GlobalParam.strLicenseFile);
		File.WriteAllText(GlobalParam.getCurrentDir() + "/NTDownload/license.dat", "L2");
		GlobalParam.loadLicense();
		Assert.Equal("L2", GlobalParam.strLicense);
		File.Delete(GlobalParam.strLicenseFile);
	}
}
