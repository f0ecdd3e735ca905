/*
 * Carries messages over plain HTTP. InitComm reads the server URL and user ID and creates the
 * ClsCommInfo that SendData and ReceiveData hand their callbacks to, so it must run first. The
 * send callback posts one MIME message; the receive callback fetches one for this user, or returns
 * null on 204 No Content. The receive call's out count is kept for Get_strRspCount, and ClearComm
 * drops the ClsCommInfo, so another exchange needs InitComm again.
 */
using System;
using System.IO;
using System.Net;
using MimeKit;

namespace telberix.netLib
{
	/// <summary>
	/// 通讯接口的POST实现：报文POST到 ServerUrl + "send"，从 ServerUrl + "receive" 逐条取回
	/// </summary>
	public class CommPost : CommInterface
	{
		private DlgCommInfo DispForm;
		private ClsCommInfo commInfo;
		private String strServerUrl;
		private String strUserID;
		private int nRspCount = 0;

		public CommPost(DlgCommInfo DispForm)
		{
			this.DispForm = DispForm;
		}

		public int InitComm()
		{
			strServerUrl = GlobalFunc.getSetting("telberix", "ServerUrl", "");
			strUserID = GlobalFunc.getSetting("telberix", "UserID", "");
			commInfo = new ClsCommInfo();
			return ClsCommInfo.checkSettings(DispForm, "CommPost.InitComm", "ServerUrl", strServerUrl, "UserID", strUserID);
		}

		public int SendData()
		{
			return commInfo.sendData(DispForm, delegate(MimeMessage msg)
			{
				// ServerUrl is joined directly with "send", so it needs its trailing slash.
				WebRequest request = WebRequest.Create(strServerUrl + "send");
				request.Method = "POST";
				using (Stream stream = request.GetRequestStream()) msg.WriteTo(stream);
				request.GetResponse().Close();
			}, "CommPost.SendData");
		}

		public int ReceiveData()
		{
			return commInfo.receiveData(DispForm, delegate()
			{
				using (HttpWebResponse response = (HttpWebResponse) WebRequest.Create(strServerUrl + "receive?user=" + Uri.EscapeDataString(strUserID)).GetResponse())
				{
					return response.StatusCode == HttpStatusCode.NoContent ? null : MimeMessage.Load(response.GetResponseStream());
				}
			}, "CommPost.ReceiveData", out nRspCount);
		}

		public int ClearComm()
		{
			commInfo = null;
			return 0;
		}

		public String Get_strRspCount()
		{
			return nRspCount.ToString();
		}
	}
}
