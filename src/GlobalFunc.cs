/*
 * Reads named values from the current user's registry key for an application, returning the
 * default when the key or value is missing. getSwitchState compares "true" case-insensitively, so
 * "TRUE" is on while any other text, e.g. "yes", is off.
 */
using System;
using Microsoft.Win32;

namespace telberix
{
	/// <summary>
	/// 公用函数：读取注册表 HKEY_CURRENT_USER\Software\应用名 下的设置
	/// </summary>
	public class GlobalFunc
	{
		public static String getSetting(String strApp, String strName, String strDefault)
		{
			RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\" + strApp);
			Object value = key == null ? null : key.GetValue(strName);
			return value == null ? strDefault : value.ToString();
		}

		/// <summary>
		/// 开关设置："1" 或 "true" 为打开
		/// </summary>
		public static bool getSwitchState(String strApp, String strName, bool bDefault)
		{
			String strValue = getSetting(strApp, strName, null);
			if (strValue == null) return bDefault;
			return strValue == "1" || strValue.ToLower() == "true";
		}
	}
}
