/*
 * Moves rows of the CommInfo table to and from MIME mail messages. getSendList loads the rows with
 * StatusFlag 0. sendData builds a message from each row with getMessage, hands it to the caller's
 * send delegate, and then calls setSent. receiveData pulls messages from fetch, and saveMessage
 * writes their attachments to disk and inserts a new row. Every instance opens its own command on
 * the static connection from ClsDataBaseCert.getConn. Headers, columns and fields are matched by
 * name through reflection.
 */
using System;
using System.IO;
using MimeKit;
namespace telberix
{
	/// <summary>
	/// 通讯记录 信息对象
	/// </summary>
	public class ClsCommInfo
	{
		/// <summary>
		/// 封包标志
		/// </summary>
		public int nStatusFlag;
		/// <summary>
		/// 记录号
		/// </summary>
		public String strBusinessID;
		/// <summary>
		/// 发送内容文件名
		/// </summary>
		public String strSendContent;
		/// <summary>
		/// 主题
		/// </summary>
		public String strSubject;
		/// <summary>
		/// 发送时间
		/// </summary>
		public String strSendTime;
		/// <summary>
		/// 报文 发送方
		/// </summary>
		public String strX_Sender;
		/// <summary>
		/// 报文 接收方
		/// </summary>
		public String strX_Receiver;
		/// <summary>
		/// 报文 发送者的用户ID
		/// </summary>
		public String strX_SenderUID;
		/// <summary>
		/// 报文 被转发人私钥密文，使用发送人公钥加密
		/// </summary>
		public String strX_SNRF;
		/// <summary>
		/// 报文 发送人私钥加密被转发人公钥的HASH值
		/// </summary>
		public String strX_APRF;
		/// <summary>
		/// 报文 编码结果MD5加密报文数据
		/// </summary>
		public String strX_SVRF;
		/// <summary>
		/// 	报文 发送人私钥密文，使用被发送人公钥加密
		/// </summary>
		public String strX_SNRFR;
		/// <summary>
		/// 	报文 发送人公钥密文，使用密钥产生服务器的公钥加密
		/// </summary>
		public String strX_SUBAPRF;
		/// <summary>
		/// 	报文 接收人收到报文的时间
		/// </summary>
		public String strX_RecvTime;
		/// <summary>
		/// 	报文 发送/接收 人的ID
		/// </summary>
		public String strUser_log_id;
		/// <summary>
		/// 	报文 发送/接收 人的E-MAIL
		/// </summary>
		public String strX_Mailer;
		/// <summary>
		/// 	报文 邮件ID
		/// </summary>
		public String strX_MessageID;
		[com.ms.vjsharp.cor.JavaFlags(0)]
		public com.ms.wfc.data.Command stmt;
		[com.ms.vjsharp.cor.JavaFlags(0)]
		public com.ms.wfc.data.Recordset rtst;
		public ClsCommInfo()
		{
			nStatusFlag = 0;
			strBusinessID = "";
			strSendContent = "";
			strSubject = "";
			strSendTime = "";
			strX_Sender = "";
			strX_Receiver = "";
			strX_SenderUID = "";
			strX_SNRF = "";
			strX_APRF = "";
			strX_SVRF = "";
			strX_SNRFR = "";
			strX_SUBAPRF = "";
			strX_RecvTime = "";
			strUser_log_id = "";
			strX_Mailer = "";
			strX_MessageID = "";
			stmt = new com.ms.wfc.data.Command();
			// Each instance binds its command to the one shared connection, including the per-row
			// instances created in getSendList and saveMessage.
			stmt.setActiveConnection(ClsDataBaseCert.getConn());
		}

		/// <summary>
		/// 报文头，各对应同名字段（如 X-Sender 对应 strX_Sender）
		/// </summary>
		static readonly String[] HEADERS = { "X-Sender", "X-Receiver", "X-SenderUID", "X-SNRF", "X-APRF", "X-SVRF", "X-SNRFR", "X-SUBAPRF", "X-Mailer", "X-MessageID" };
		/// <summary>
		/// CommInfo表中除StatusFlag外的列，各对应 "str" + 列名 的字段
		/// </summary>
		static readonly String[] COLUMNS = { "BusinessID", "SendContent", "Subject", "SendTime", "X_Sender", "X_Receiver", "X_SenderUID", "X_SNRF", "X_APRF", "X_SVRF", "X_SNRFR", "X_SUBAPRF", "X_RecvTime", "User_log_id", "X_Mailer", "X_MessageID" };

		static System.Reflection.FieldInfo field(String strName)
		{
			// Maps a header or column name to its public field, e.g. "X-SNRF" becomes strX_SNRF
			// and "BusinessID" becomes strBusinessID; every entry of HEADERS and COLUMNS must
			// match an existing field.
			return typeof(ClsCommInfo).GetField("str" + strName.Replace('-', '_'));
		}

		/// <summary>
		/// 通讯设置不全时显示错误并返回-1；参数为 名称、值 成对排列
		/// </summary>
		public static int checkSettings(DlgCommInfo DispForm, String strPos, params String[] settings)
		{
			// Settings must come in name/value pairs, so an odd count would index past the end.
			// Only an empty string counts as missing, and the first missing value stops the check.
			for (int i = 0; i < settings.Length; i += 2)
			{
				if (settings[i + 1] == "")
				{
					DispForm.showError(-1, "没有设置" + settings[i], strPos);
					return -1;
				}
			}
			return 0;
		}

		/// <summary>
		/// 待发送（封包标志为0）的记录
		/// </summary>
		public java.util.Vector getSendList()
		{
			stmt.setCommandText("SELECT * FROM CommInfo WHERE StatusFlag = 0");
			rtst = stmt.execute();
			java.util.Vector list = new java.util.Vector();
			// StatusFlag is not in COLUMNS, so each new instance keeps its constructor value of 0,
			// which matches the rows selected.
			for (; !rtst.getEOF(); rtst.moveNext())
			{
				ClsCommInfo info = new ClsCommInfo();
				foreach (String strColumn in COLUMNS) field(strColumn).SetValue(info, rtst.getString(strColumn));
				list.addElement(info);
			}
			return list;
		}

		/// <summary>
		/// 本记录的报文：主题、报文头，发送内容文件作为附件
		/// </summary>
		public MimeMessage getMessage()
		{
			MimeMessage msg = new MimeMessage();
			msg.Subject = strSubject;
			foreach (String strHeader in HEADERS) msg.Headers.Add(strHeader, (String) field(strHeader).GetValue(this));
			BodyBuilder body = new BodyBuilder();
			// The attachment is read from the file path held in strSendContent, so that file must
			// exist when the message is built.
			body.Attachments.Add(strSendContent);
			msg.Body = body.ToMessageBody();
			return msg;
		}

		/// <summary>
		/// 标记本记录已发送
		/// </summary>
		public void setSent()
		{
			nStatusFlag = 1;
			strSendTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
			// The StatusFlag = 0 condition means a row that is already marked stays unchanged. The
			// parameters are added in the order of the ? placeholders: SendTime, then BusinessID.
			stmt.setCommandText("UPDATE CommInfo SET StatusFlag = 1, SendTime = ? WHERE BusinessID = ? AND StatusFlag = 0");
			stmt.addParameter(strSendTime);
			stmt.addParameter(strBusinessID);
			stmt.executeUpdate();
		}

		/// <summary>
		/// 保存收到的报文：附件存入NTDownload，记录存为回执或公告；返回其封包标志
		/// </summary>
		public int saveMessage(MimeMessage msg)
		{
			ClsCommInfo info = new ClsCommInfo();
			String strDir = GlobalParam.getCurrentDir() + "\\NTDownload";
			Directory.CreateDirectory(strDir);
			foreach (MimePart part in msg.Attachments)
			{
				// With several attachments each one overwrites strSendContent, so only the last
				// path is stored. File.Create replaces an existing file of the same name.
				info.strSendContent = strDir + "\\" + Path.GetFileName(part.FileName);
				using (Stream stream = File.Create(info.strSendContent)) part.Content.DecodeTo(stream);
			}
			// A header that is absent gives null and is stored as "". BusinessID, SendTime and
			// User_log_id are not headers, so they are inserted empty.
			foreach (String strHeader in HEADERS) field(strHeader).SetValue(info, msg.Headers[strHeader] ?? "");
			info.strSubject = msg.Subject ?? "";
			// Only the exact subject "公告" is stored as a notice; every other subject gets flag 2.
			info.nStatusFlag = info.strSubject == "公告" ? DlgPublicInfo.PUBLICINFO : 2;
			info.strX_RecvTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
			// With 16 columns, new String('?', 16) turns into 16 copies of ", ?". Together with
			// the leading "?", that gives 17 placeholders for StatusFlag plus the columns.
			stmt.setCommandText("INSERT INTO CommInfo (StatusFlag, " + String.Join(", ", COLUMNS) + ") VALUES (?" + new String('?', COLUMNS.Length).Replace("?", ", ?") + ")");
			stmt.addParameter(info.nStatusFlag);
			foreach (String strColumn in COLUMNS) stmt.addParameter(field(strColumn).GetValue(info));
			stmt.executeUpdate();
			return info.nStatusFlag;
		}

		/// <summary>
		/// 逐条发送待发送的记录并标记已发送；成功返回0
		/// </summary>
		public int sendData(DlgCommInfo DispForm, Action<MimeMessage> send, String strPos)
		{
			try
			{
				java.util.Vector list = getSendList();
				DispForm.setProgress(list.size());
				for (int i = 0; i < list.size(); i++)
				{
					ClsCommInfo info = (ClsCommInfo) list.elementAt(i);
					DispForm.showMessage("发送：" + info.strSubject);
					send(info.getMessage());
					// A row is marked only after send returns. If a send throws, that row stays at
					// 0 and the loop stops, while earlier rows remain marked.
					info.setSent();
					DispForm.showProgress(i + 1);
				}
				return 0;
			}
			catch (Exception e)
			{
				DispForm.showError(-2, e.Message, strPos);
				return -2;
			}
		}

		/// <summary>
		/// 逐条接收并保存报文，fetch返回null时结束；nCount为收到的回执数，收到公告时置bPublicInfo；成功返回0
		/// </summary>
		public int receiveData(DlgCommInfo DispForm, Func<MimeMessage> fetch, String strPos, out int nCount)
		{
			nCount = 0;
			try
			{
				// The loop ends when fetch returns null. After an exception, nCount still holds
				// the receipts counted before the failure.
				for (MimeMessage msg = fetch(); msg != null; msg = fetch())
				{
					DispForm.showMessage("接收：" + msg.Subject);
					// This method only ever sets bPublicInfo to true; it never resets it.
					if (saveMessage(msg) == DlgPublicInfo.PUBLICINFO) DispForm.bPublicInfo = true;
					else nCount++;
				}
				return 0;
			}
			catch (Exception e)
			{
				DispForm.showError(-3, e.Message, strPos);
				return -3;
			}
		}
	}
}
