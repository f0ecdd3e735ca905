using Microsoft.Win32;
using telberix.netLib;
using telberix.webservice;
namespace telberix
{
	/// <summary>
	/// Communication组件集成处理包： 通讯类工厂机制
	/// </summary>
	public class CommFactory
	{
		/// <summary>
		/// These static fields are not used by any method of this class.
		/// </summary>
		private static com.ms.wfc.data.Command stmt = null;
		private static com.ms.wfc.data.Recordset rtst = null;

		public CommFactory()
		{
		}
		/// <summary>
		/// 建立通讯接口，通过WEBSERVICE方式实现：包括数据包和文件包的发送与处理
		/// </summary>
		/// <param name="DispForm"></param>
		/// <returns></returns>
		public static CommWebService CreateWebServiceComm(DlgCommInfo DispForm)
		{
			return new CommWebService(DispForm);
		}
		/// <summary>
		/// 建立通讯接口，通过邮件方式发送：主要用于离线申报，只发送文件包
		/// </summary>
		/// <param name="DispForm"></param>
		/// <returns></returns>
		public static CommSmtpPop3 CreateCommSmtpPop3(DlgCommInfo DispForm)
		{
			return new CommSmtpPop3(DispForm);
		}
        /// <summary>
        /// 建立通讯接口，通过Post方式实现：包括数据包和文件包的发送与处理
        /// </summary>
        /// <param name="DispForm"></param>
        /// <returns></returns>
        public static CommPost CreatePostComm(DlgCommInfo DispForm) {
            return new CommPost(DispForm);
        }
        
		/// <summary>
		/// 建立通讯接口
		/// </summary>
		/// <param name="DispForm"></param>
		/// <returns></returns>
        public static CommInterface Create(DlgCommInfo DispForm)
		{
            // Every caller of Create gets the Post transport. The web service and mail transports
            // are only reached through their own factory methods.
            return CreatePostComm(DispForm);
		}
	}
}
