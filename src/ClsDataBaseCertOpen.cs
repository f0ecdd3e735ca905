/*
 * Opens the shared database connection from registry settings, by default SQLite on Cert.db in the
 * program's folder, then runs the upgrade step. ExeSQLFile sends one script file's whole text as a
 * single update command over that connection, so openConn must have run first.
 */
using System;

namespace telberix
{
	public partial class ClsDataBaseCert
	{
		/// <summary>
		/// 按注册表设置打开数据库连接，然后执行升级脚本
		/// </summary>
		public static void openConn()
		{
			strDriver = GlobalFunc.getSetting("telberix", "Driver", "Mono.Data.Sqlite");
			strUrl = GlobalFunc.getSetting("telberix", "Url", "Data Source=" + GlobalParam.getCurrentDir() + "\\Cert.db");
			strUserPass = GlobalFunc.getSetting("telberix", "UserPass", "");
			strDirName = GlobalFunc.getSetting("telberix", "DirName", GlobalParam.getCurrentDir() + "\\upgrade");
			conn = new com.ms.wfc.data.Connection();
			// Credentials are joined only when set, after a semicolon, e.g. UserPass "A=1" gives
			// Url + ";A=1".
			conn.open(strDriver, strUserPass == "" ? strUrl : strUrl + ";" + strUserPass);
			UpgradeDB();
		}

		/// <summary>
		/// 执行脚本文件中的SQL语句
		/// </summary>
		static void ExeSQLFile(String strFileName)
		{
			com.ms.wfc.data.Command cmd = new com.ms.wfc.data.Command();
			cmd.setActiveConnection(conn);
			cmd.setCommandText(System.IO.File.ReadAllText(strFileName));
			cmd.executeUpdate();
		}
	}
}
