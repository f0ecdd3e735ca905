/*
 * Static helpers for the certificate module: an exit check over the loaded module list, and two
 * lookups that map a one-letter document kind to a table name and a certificate type.
 */
using System;
using System.Windows.Forms;
namespace telberix
{
	/// <summary>
	/// 证书模块函数包
	/// </summary>
	public class ClsFuncCert
	{
        /// <summary>
        /// 在退出数据申报系统时，检查当前是否允许退出
        /// </summary>
        /// <returns></returns>
        public static bool getCanClose() {
            java.util.Vector moduleArray = GlobalParam.getModuleList();
            int size = moduleArray.size();

            for (int index = 0; index < size; index++) {
                ModuleInfoStruct module_info = (ModuleInfoStruct) moduleArray.elementAt(index);

                String module_id = module_info.ModuleID;
                // Exit is refused as soon as module20, module21 or module22 has FrameStartup set;
                // other modules never block it.
                if (module_id.Equals("module20") || module_id.Equals("module21") || module_id.Equals("module22"))
                    if (module_info.FrameStartup)
                        return false;
            }
            return true;
        }

		/// <summary>
		/// 通过单证代码获取将要操作的表名
		/// </summary>
		/// <param name="strDocKind"></param>
		/// <returns></returns>
		public static String getTableName(String strDocKind)
		{
			String strTableName = "";
			// The match is case-sensitive, so "c" or any unlisted kind gives "", and a null
			// strDocKind throws.
			if(strDocKind.Equals("C"))
				strTableName = "Ori_CertCo";
			else if(strDocKind.Equals("G"))
				strTableName = "Ori_CertGsp";
			else if(strDocKind.Equals("B"))
				strTableName = "Ori_CertBk";
			else if(strDocKind.Equals("E"))
				strTableName = "Ori_CertFE";
			else if(strDocKind.Equals("P"))
				strTableName = "Ori_CertFP";
			else if(strDocKind.Equals("F"))
				strTableName = "Ori_CertFF";
			return strTableName;
		}
		/// <summary>
		/// 获取证书类型
		/// </summary>
		/// <param name="strDocKind"></param>
		/// <returns></returns>
		public static String getCertType(String strDocKind)
		{
			String strType = "";
			// Uses the same letters as getTableName, e.g. "G" gives "FORM_A" here and the table
			// "Ori_CertGsp" there.
			if(strDocKind.Equals("C"))
				strType = "CO";
			else if(strDocKind.Equals("G"))
				strType = "FORM_A";
			else if(strDocKind.Equals("B"))
				strType = "BK";
			else if(strDocKind.Equals("E"))
				strType = "FORM_E";
			else if(strDocKind.Equals("P"))
				strType = "FORM_P";
			else if(strDocKind.Equals("F"))
				strType = "FORM_F";
			return strType;
		}
	}

}
