/*
 * Carries messages by mail. InitComm reads both servers, the user and the password, and creates
 * the ClsCommInfo that SendData and ReceiveData hand their callbacks to. Sending takes the sender
 * and recipient addresses from the message's X-Mailer and X-Receiver headers and connects SMTP
 * only when not yet connected. Receiving signs in to POP3 on first use and returns messages one by
 * one, deleting each, until the mailbox count is reached. Both connections stay open across calls
 * until ClearComm disconnects them.
 */
using System;
using MailKit;
using MailKit.Net.Pop3;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;

namespace telberix.netLib
{
	/// <summary>
	/// 通讯接口的邮件实现：SMTP发往记录的接收方，POP3取回并删除回执与公告
	/// </summary>
	public class CommSmtpPop3 : CommInterface
	{
		private DlgCommInfo DispForm;
		private ClsCommInfo commInfo;
		private SmtpClient smtp = new SmtpClient();
		private Pop3Client pop3 = new Pop3Client();
		private String strSmtpServer;
		private String strPop3Server;
		private String strUserID;
		private String strPassword;
		private int nRspCount = 0;

		public CommSmtpPop3(DlgCommInfo DispForm)
		{
			this.DispForm = DispForm;
		}

		public int InitComm()
		{
			strSmtpServer = GlobalFunc.getSetting("telberix", "SmtpServer", "");
			strPop3Server = GlobalFunc.getSetting("telberix", "Pop3Server", "");
			strUserID = GlobalFunc.getSetting("telberix", "UserID", "");
			strPassword = GlobalFunc.getSetting("telberix", "Password", "");
			commInfo = new ClsCommInfo();
			return ClsCommInfo.checkSettings(DispForm, "CommSmtpPop3.InitComm", "SmtpServer", strSmtpServer,
				"Pop3Server", strPop3Server, "UserID", strUserID, "Password", strPassword);
		}

		/// <summary>
		/// 连接 "主机:端口" 形式的服务器
		/// </summary>
		static void connect(MailService client, String strServer, int nDefaultPort)
		{
			String[] hostPort = strServer.Split(':');
			// A server without a port uses the given default, e.g. "mail:587" connects on 587 and
			// "mail" on 25 or 110; a non-numeric port makes int.Parse throw. Auto leaves the TLS
			// choice to MailKit.
			client.Connect(hostPort[0], hostPort.Length > 1 ? int.Parse(hostPort[1]) : nDefaultPort, SecureSocketOptions.Auto);
		}

		public int SendData()
		{
			return commInfo.sendData(DispForm, delegate(MimeMessage msg)
			{
				msg.From.Add(MailboxAddress.Parse(msg.Headers["X-Mailer"]));
				msg.To.Add(MailboxAddress.Parse(msg.Headers["X-Receiver"]));
				if (!smtp.IsConnected) connect(smtp, strSmtpServer, 25);
				smtp.Send(msg);
			}, "CommSmtpPop3.SendData");
		}

		public int ReceiveData()
		{
			int nIndex = 0;
			return commInfo.receiveData(DispForm, delegate()
			{
				if (!pop3.IsConnected)
				{
					connect(pop3, strPop3Server, 110);
					pop3.Authenticate(strUserID, strPassword);
				}
				// nIndex lives for one ReceiveData call and starts at 0. In POP3 a deleted message
				// keeps its number until the session ends, so the counter steps past it instead of
				// reading index 0 again.
				if (nIndex >= pop3.Count) return null;
				MimeMessage msg = pop3.GetMessage(nIndex);
				pop3.DeleteMessage(nIndex++);
				return msg;
			}, "CommSmtpPop3.ReceiveData", out nRspCount);
		}

		public int ClearComm()
		{
			if (smtp.IsConnected) smtp.Disconnect(true);
			if (pop3.IsConnected) pop3.Disconnect(true);
			commInfo = null;
			return 0;
		}

		public String Get_strRspCount()
		{
			return nRspCount.ToString();
		}
	}
}
