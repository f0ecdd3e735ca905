using System;

namespace telberix
{
	/// <summary>
	/// 模块信息
	/// </summary>
	public class ModuleInfoStruct
	{
		public String ModuleID;
		public String ModuleVersion;
		/// <summary>
		/// 模块框架已启动
		/// </summary>
		public bool FrameStartup = false;
	}
}
