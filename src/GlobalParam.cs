/*
 * Keeps process-wide state in statics: the module list read from ModuleInfo, two upgrade flags and
 * the licence text. openCommConn rereads the module list on each call and shows an error box,
 * returning -1, on any failure. loadLicense moves a licence downloaded into NTDownload into place
 * when none exists yet, then reads it.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace telberix
{
	/// <summary>
	/// 全局参数
	/// </summary>
	public class GlobalParam
	{
		private static java.util.Vector moduleList = new java.util.Vector();
		private static bool bNeedUpgrade = true;
		private static bool bLicenseNeedUpgrade = false;
		/// <summary>
		/// Static initialisers run once, so this path is fixed to the program's folder when the
		/// class is first used.
		/// </summary>
		public static String strLicenseFile = getCurrentDir() + "\\license.dat";
		/// <summary>
		/// 许可文件的内容，没有许可文件时为空
		/// </summary>
		public static String strLicense = "";

		public static String getCurrentDir()
		{
			return Path.GetDirectoryName(typeof(GlobalParam).Assembly.Location);
		}

		/// <summary>
		/// 打开数据库连接（只打开一次）并读取模块列表，成功返回0
		/// </summary>
		public static int openCommConn()
		{
			try
			{
				if (ClsDataBaseCert.getConn() == null) ClsDataBaseCert.openConn();
				com.ms.wfc.data.Command stmt = new com.ms.wfc.data.Command();
				stmt.setActiveConnection(ClsDataBaseCert.getConn());
				stmt.setCommandText("SELECT ModuleID, ModuleVersion FROM ModuleInfo ORDER BY ModuleID");
				com.ms.wfc.data.Recordset rtst = stmt.execute();
				java.util.Vector list = new java.util.Vector();
				for (; !rtst.getEOF(); rtst.moveNext())
				{
					ModuleInfoStruct module = new ModuleInfoStruct();
					module.ModuleID = rtst.getString("ModuleID");
					module.ModuleVersion = rtst.getString("ModuleVersion");
					list.addElement(module);
				}
				// The new list replaces the old one only after every row is read, so a failed
				// query keeps the previous list.
				moduleList = list;
				return 0;
			}
			catch (Exception e)
			{
				MessageBox.Show("无法打开数据库：" + e.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return -1;
			}
		}

		public static java.util.Vector getModuleList()
		{
			return moduleList;
		}

		public static bool getNeedUpgrade()
		{
			return bNeedUpgrade;
		}

		public static void setNeedUpgrade(bool bNeedUpgrade)
		{
			GlobalParam.bNeedUpgrade = bNeedUpgrade;
		}

		public static bool getLicenseNeedUpgrade()
		{
			return bLicenseNeedUpgrade;
		}

		public static void setLicenseNeedUpgrade(bool bLicenseNeedUpgrade)
		{
			GlobalParam.bLicenseNeedUpgrade = bLicenseNeedUpgrade;
		}

		/// <summary>
		/// 下载的许可文件在原文件不存在时移入，然后读取许可文件
		/// </summary>
		public static void loadLicense()
		{
			String strDownload = getCurrentDir() + "\\NTDownload\\license.dat";
			// An existing licence is never overwritten; the download then stays in NTDownload.
			if (!File.Exists(strLicenseFile) && File.Exists(strDownload)) File.Move(strDownload, strLicenseFile);
			strLicense = File.Exists(strLicenseFile) ? File.ReadAllText(strLicenseFile) : "";
		}
	}
}
