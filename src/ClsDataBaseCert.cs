/*
 * Holds the shared static connection and applies pending .sql upgrade scripts found in strDirName.
 * UpgradeDB sorts the scripts by lower-cased name, passes each one to ExeSQLFile and deletes it
 * afterwards. While it runs, a wait dialog is shown.
 */
using System;
using Microsoft.Win32;

namespace telberix
{
	public partial class ClsDataBaseCert
	{
		static com.ms.wfc.data.Connection conn;
		static String strDriver;
		static String strUrl;
		static String strUserPass;
		static String strDirName;

		public static com.ms.wfc.data.Connection getConn()
		{
			return conn;

		}

		static void UpgradeDB()
		{
			String[] list = new java.io.File(strDirName).list();
			// list is null when strDirName cannot be listed, and then nothing runs.
			if(list == null)return;

			java.util.Vector vConverList = new java.util.Vector();            
            for (int nIndex = 0; nIndex < list.Length; nIndex++) {
                if (list[nIndex].ToLower().EndsWith(".sql")) {
                    String strName = list[nIndex].ToLower();
                    int nInsertAt = -1;
                    for (int nPos = 0; nPos < vConverList.size(); nPos++) {
                        // Names compare as text, so "10.sql" runs before "9.sql".
                        if (strName.CompareTo((String)vConverList.elementAt(nPos)) < 0) {
                            nInsertAt = nPos;
                            break;
                        }
                    }
                    if (nInsertAt == -1) vConverList.addElement(strName); else vConverList.insertElementAt(strName, nInsertAt);
                }
            }

			DlgWait dlgWait = new DlgWait();

			int nCount = vConverList.size();
			if(nCount>0)
			{
				dlgWait.Show();
				global::System.Windows.Forms.MessageBox.Show("iDecl电子申报系统将要更新数据库，在更新期间可能会引起iDecl长时间没有响应，\r\n 请不要关闭计算机，稍等几分钟即可完成更新工作！","提示",global::System.Windows.Forms.MessageBoxButtons.OK,global::System.Windows.Forms.MessageBoxIcon.Exclamation);
			}

			try
			{
				for(int j=0;j<nCount;j++)
				{
					String filename = (String) vConverList.elementAt(j);
					filename = strDirName + "\\" + filename;
					ExeSQLFile(filename);
					// A script is deleted only after ExeSQLFile returns. An exception stops the
					// loop and keeps that file and the ones after it, and finally still closes the
					// dialog.
					new java.io.File(filename).delete();
				}
			}
			finally
			{
				if(nCount>0)
					dlgWait.Close();
			}
		}
	}
}
