/*
 * Covers local behaviour that needs no exchange run. It checks the upgrade scripts run when the
 * database opens, the document-kind tables and the guard against closing while a module frame
 * runs. It also checks the registration-number dialog and the split between the task log and the
 * error log. The upgrade helper points DirName at a scratch folder and opens the connection while
 * dialogs are closed automatically. It then calls setSettings, so later tests see the normal
 * upgrade folder again.
 */
using System;
using System.IO;
using System.Windows.Forms;
using telberix;
using Xunit;

public class LocalTests : TestBase
{
	/// <summary>Writes the scripts into the folder, names it in DirName and opens the database as the program does; gives what was thrown.</summary>
	static Exception upgrade(string strScripts, params string[] scripts)
	{
		Directory.CreateDirectory(strScripts);
		// Arguments come as name and content pairs, so the loop steps by two.
		for (int i = 0; i < scripts.Length; i += 2) File.WriteAllText(strScripts + "/" + scripts[i], scripts[i + 1]);
		Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\telberix").SetValue("DirName", strScripts);
		Exception error = null;
		withDialogsClosed(delegate
		{
			// Opening the connection runs the scripts; an exception is captured and returned, not
			// allowed to fail the test here.
			try { ClsDataBaseCert.openConn(); }
			catch (Exception e) { error = e; }
		});
		setSettings("user");
		return error;
	}

	[Fact]
	public void UpgradeDB_RunsScriptsInNameOrderAndDeletesThem()
	{
		// The scripts are listed out of order, and a.sql must run first because it creates the
		// table. The non-.sql file is neither run nor deleted, which is why readme.txt is the only
		// file left.
		Assert.Null(upgrade(strDir + "/ordered", "c.sql", "INSERT INTO Steps VALUES ('c');", "readme.txt", "",
			"b.sql", "INSERT INTO Steps VALUES ('b');", "a.sql", "CREATE TABLE Steps (s TEXT); INSERT INTO Steps VALUES ('a');"));
		Assert.Equal("a,b,c", query("SELECT group_concat(s) AS v FROM Steps"));
		Assert.Equal(new[] { "readme.txt" }, new java.io.File(strDir + "/ordered").list());
	}

	[Fact]
	public void UpgradeDB_StopsAtAFailingScriptAndKeepsTheRest()
	{
		// 1.sql succeeds and is deleted, 2.sql fails, and 3.sql is never reached, so the last two
		// stay.
		Assert.NotNull(upgrade(strDir + "/failing", "1.sql", "CREATE TABLE Half (s TEXT);", "2.sql", "NOT SQL;", "3.sql", "INSERT INTO Half VALUES ('3');"));
		// The wait form is not modal, so the timer in withDialogsClosed leaves it open; it is
		// closed here.
		foreach (Form form in Application.OpenForms) if (form is DlgWait) { form.Close(); break; }
		// Null means the table from 1.sql exists but has no rows, so 3.sql did not run.
		Assert.Null(query("SELECT s AS v FROM Half"));
		string[] kept = new java.io.File(strDir + "/failing").list();
		Array.Sort(kept);
		Assert.Equal(new[] { "2.sql", "3.sql" }, kept);
	}

	[Fact]
	public void CertFunctions_MapDocumentKinds_AndRefuseClosingWhileAFrameRuns()
	{
		// The unknown kind X maps to an empty table name and an empty type.
		string[] kinds = { "C", "G", "B", "E", "P", "F", "X" };
		string[] tables = { "Ori_CertCo", "Ori_CertGsp", "Ori_CertBk", "Ori_CertFE", "Ori_CertFP", "Ori_CertFF", "" };
		string[] types = { "CO", "FORM_A", "BK", "FORM_E", "FORM_P", "FORM_F", "" };
		for (int i = 0; i < kinds.Length; i++)
		{
			Assert.Equal(tables[i], ClsFuncCert.getTableName(kinds[i]));
			Assert.Equal(types[i], ClsFuncCert.getCertType(kinds[i]));
		}
		Assert.Equal(0, GlobalParam.openCommConn());
		Assert.True(ClsFuncCert.getCanClose());
		// The module list is filled by openCommConn, and its second entry is module21.
		ModuleInfoStruct module = (ModuleInfoStruct) GlobalParam.getModuleList().elementAt(1);
		Assert.Equal("module21", module.ModuleID);
		module.FrameStartup = true;
		Assert.False(ClsFuncCert.getCanClose());
		// The flag is reset because the module list is shared with later tests.
		module.FrameStartup = false;
	}

	static DlgModiRegNo editRegNo(string strInput, string strButton)
	{
		DlgModiRegNo dlg = new DlgModiRegNo("1234", 1);
		dlg.Show();
		find<TextBox>(dlg, "txtRegNo").Text = strInput;
		// The click runs inside withDialogsClosed so any message box it raises is closed and
		// recorded.
		withDialogsClosed(delegate { find<Button>(dlg, strButton).PerformClick(); });
		return dlg;
	}

	[Fact]
	public void ModiRegNo_KeepsEmptyOpen_ReportsOnlyAChange()
	{
		closedDialogs.Clear();
		// Whitespace-only input raises a message box, keeps the dialog open and leaves nResult at
		// 0.
		DlgModiRegNo dlg = editRegNo("   ", "btnOk");
		Assert.Equal("信息提示|", closedDialogs[0]);
		Assert.False(dlg.IsDisposed);
		Assert.Equal(0, dlg.nResult);
		dlg.Close();
		// Input that trims to the current number closes the dialog but reports no change.
		dlg = editRegNo(" 1234 ", "btnOk");
		Assert.True(dlg.IsDisposed);
		Assert.Equal(0, dlg.nResult);
		dlg = editRegNo(" 5678 ", "btnOk");
		Assert.Equal(1, dlg.nResult);
		Assert.Equal("5678", dlg.strRegNo);
		// Cancel reports no change and keeps the original number even after a new one was typed.
		dlg = editRegNo("5678", "btnCancel");
		Assert.Equal(0, dlg.nResult);
		Assert.Equal("1234", dlg.strRegNo);
	}

	[Fact]
	public void CommInfo_KeepsTaskAndErrorLogsApart()
	{
		using (DlgCommInfo dlg = new DlgCommInfo("交换", 1))
		{
			dlg.Show();
			TextBox txtInfo = find<TextBox>(dlg, "txtInfo");
			dlg.showMessage("a");
			dlg.showMessage("\r\n");
			// Errors go to a separate log: the task log gets " >> a\r\n", then the bare "\r\n",
			// then " >> b\r\n".
			dlg.showError(7, "坏", "here");
			dlg.showWarning("b");
			Assert.Equal(" >> a\r\n\r\n >> b\r\n", txtInfo.Text);
			// Position 1 shows the error log, which holds position, code and message lines.
			dlg.setShowPos(1);
			Assert.Equal("\r\n >> 错误位置：here\r\n >> 错误代码：7\r\n >> 错误信息：坏\r\n", txtInfo.Text);
			find<TabControl>(dlg, "tabControl").SelectedIndex = 0;
			Assert.Equal(" >> a\r\n\r\n >> b\r\n", txtInfo.Text);
			dlg.clearMessage();
			Assert.Equal("", txtInfo.Text);
		}
	}
}
