/*
 * SendData and ReceiveData hand ClsCommInfo callbacks that call the CenterService proxy: each
 * outgoing message goes as one string, and each string received is parsed back, an empty one
 * meaning nothing is left. InitComm builds the proxy and the ClsCommInfo and must come first.
 * ClearComm disposes the proxy, so a later exchange needs InitComm again.
 */
using System;
using System.IO;
using System.Text;
using System.Web.Services;
using System.Web.Services.Protocols;
using MimeKit;

namespace telberix.webservice
{
	/// <summary>
	/// 通讯接口的WEBSERVICE实现：申报中心 ServerUrl + "service" 的 Send 与 Receive，报文为MIME文本
	/// </summary>
	public class CommWebService : CommInterface
	{
		private DlgCommInfo DispForm;
		private ClsCommInfo commInfo;
		private CenterService service;
		private String strUserID;
		private int nRspCount = 0;

		public CommWebService(DlgCommInfo DispForm)
		{
			this.DispForm = DispForm;
		}

		public int InitComm()
		{
			String strServerUrl = GlobalFunc.getSetting("telberix", "ServerUrl", "");
			strUserID = GlobalFunc.getSetting("telberix", "UserID", "");
			commInfo = new ClsCommInfo();
			service = new CenterService();
			// The URL is set before the settings check, so an empty ServerUrl still gives a proxy
			// for "service"; the caller sees only the check's result.
			service.Url = strServerUrl + "service";
			return ClsCommInfo.checkSettings(DispForm, "CommWebService.InitComm", "ServerUrl", strServerUrl, "UserID", strUserID);
		}

		public int SendData()
		{
			return commInfo.sendData(DispForm, delegate(MimeMessage msg) { service.Send(msg.ToString()); }, "CommWebService.SendData");
		}

		public int ReceiveData()
		{
			return commInfo.receiveData(DispForm, delegate()
			{
				String strMessage = service.Receive(strUserID);
				return strMessage == "" ? null : MimeMessage.Load(new MemoryStream(Encoding.UTF8.GetBytes(strMessage)));
			}, "CommWebService.ReceiveData", out nRspCount);
		}

		public int ClearComm()
		{
			service.Dispose();
			commInfo = null;
			return 0;
		}

		public String Get_strRspCount()
		{
			return nRspCount.ToString();
		}
	}

	/// <summary>
	/// 申报中心WEBSERVICE的代理
	/// </summary>
	[WebServiceBinding(Name = "CenterSoap", Namespace = "http://telberix/center")]
	public class CenterService : SoapHttpClientProtocol
	{
		[SoapDocumentMethod("http://telberix/center/Send")]
		public String Send(String strMessage)
		{
			// Invoke returns the reply's values with the return value first, so [0] is the
			// operation's string result.
			return (String) Invoke("Send", new Object[] { strMessage })[0];
		}

		[SoapDocumentMethod("http://telberix/center/Receive")]
		public String Receive(String strUser)
		{
			return (String) Invoke("Receive", new Object[] { strUser })[0];
		}
	}
}
