using System;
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
			// Every string field starts as an empty string rather than null, so callers can
			// compare or concatenate them without a null check.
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
			// These null assignments are overwritten at once for stmt; rtst stays null until a
			// query fills it.
			stmt = null;
			rtst = null;
			// The command is bound to the shared static connection returned by
			// ClsDataBaseCert.getConn(), so the connection must already be set before a
			// ClsCommInfo is created, or the command gets no usable connection.
			stmt = new com.ms.wfc.data.Command();
			stmt.setActiveConnection(ClsDataBaseCert.getConn());
		}
	}
}
